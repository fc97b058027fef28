/*
 * Holds one decoded point (coordinates, a packed color whose ALPHA channel carries intensity,
 * station id, quality, normal, flags and flag distance) and decodes such points from a
 * BinaryReaderFromJava according to a format's attribute list. readRecord walks the attributes in
 * order, and readAttribute dispatches on each attribute type. Whenever a case reports that it did
 * not consume its bytes, readAttribute skips the attribute's byte size so the stream stays aligned
 * for the next attribute. Compile does the same dispatch once per attribute and returns a closure
 * that decodes that attribute from the captured reader on each call, so points can be read without
 * repeating the switch. Both paths decode coordinates through CompileCoordReader, whose styles
 * read floats, convert millimetres, scale integers across the octree node's bounding box, or
 * unpack a single packed value.
 */
using System;
using ViSuSerializing;

public partial class RvSpatialIndexingRecordV1 : SimpleMutableSpatialIndexingRecord
{
    /// <summary>
    /// Position as last written by setCoord; getCoords and getCoordsD both return copies of it.
    /// </summary>
    private UnityEngine.Vector3 m_ptCoords;
    /// <summary>
    /// Holds the value given to setId, which the SOURCE_ID attribute fills.
    /// </summary>
    private int m_iStationID;
    private DepthBufferPointQualityClass.DepthBufferPointQuality m_quality;

    /// <summary>
    /// Packed color; intensity has no field of its own and lives in the ALPHA channel, so
    /// setIntensity, setIntensityByte and the COLOR_I reader all overwrite that channel of this
    /// value.
    /// </summary>
    private int m_color;
    private UnityEngine.Vector3 m_normal;

    /// <summary>
    /// Null until setFlags supplies an array; setFlags keeps the caller's array itself, so later
    /// setFlag calls and changes made through getFlags are visible to anyone else holding it.
    /// </summary>
    private long[] m_flags;
    private float m_fFlagDist;

    public override float getX()
    {
        return this.m_ptCoords.x;
    }
    public override float getY()
    {
        return this.m_ptCoords.y;
    }
    public override float getZ()
    {
        return this.m_ptCoords.z;
    }
    public override float getIntensity()
    {
        // Maps the ALPHA byte to 0..1, e.g. 255 gives 1.0 and 51 gives 0.2.
        return this.getIntensityByte() / 255.0f;
    }
    public override int getIntensityByte()
    {
        return RvUtilImage.getChannel(this.m_color, RvUtilImage.CHANNEL.ALPHA);
    }
    public override int getColor()
    {
        return this.m_color;
    }
    public override int getId()
    {
        return this.m_iStationID;
    }
    public override DepthBufferPointQualityClass.DepthBufferPointQuality getQuality()
    {
        return this.m_quality;
    }
    public override void setNormal(UnityEngine.Vector3 normal)
    {
        this.m_normal = normal;
    } 
    public override UnityEngine.Vector3 getNormal()
    {
        return this.m_normal;
    }
    public override float GetFlagDist()
    {
        return this.m_fFlagDist;
    }
    public override void SetFlagDist(float value)
    {
        this.m_fFlagDist = value;
    }
    public override long getFlag(int id)
    {
        // Throws if setFlags has not supplied an array or id is outside it.
        return this.m_flags[id];
    }
    public override long[] getFlags()
    {
        return this.m_flags;
    }
    // ---- SETTERS ----
    public override void setCoord(float x, float y, float z)
    {
        this.m_ptCoords.Set(x, y, z);
    }
    public override void setColor(int c)
    {
        this.m_color = c;
    }
    public override void setColor(int i, int r, int g, int b)
    {
        this.m_color = RvUtilImage.toARGBFast(i, r, g, b);
    }
    public override void setId(int id)
    {
        this.m_iStationID = id;
    }
    public override void setQuality(DepthBufferPointQualityClass.DepthBufferPointQuality quality)
    {
        this.m_quality = quality;
    }
    public override void setIntensity(float value)
    {
        // Truncates rather than rounds, e.g. 0.5 becomes 127; no clamping happens here, so values
        // outside 0..1 pass whatever integer results on to setChannel.
        this.setIntensityByte((int)(value * 255.0f));
    }
    public override void setIntensityByte(int value)
    {
        this.m_color = RvUtilImage.setChannel(this.m_color, RvUtilImage.CHANNEL.ALPHA, value);
    }
    public override void setFlag(long val, int flagID)
    {
        this.m_flags[flagID] = val;
    }
    public override void setFlags(long[] flags)
    {
        this.m_flags = flags;
    }

    /// <summary>
    /// Shared by every compilation in the process and never reset, so only the first unexpected
    /// coordinate byte size gets logged.
    /// </summary>
    private static bool HasLoggedError = false;

    /// <summary>
    /// Attribute order in the format's meta must match the byte order of the record on the stream,
    /// because each attribute reads straight from the current position of buffIn.
    /// </summary>
    public static void readRecord(BinaryReaderFromJava buffIn, IRvMutableSpatialIndexingRecord rec, IRvSpatialIndexingFormat format)
    {
        try
        {
            foreach (RvRangedPointRecordAttribute attribute in format.getMeta().getAttributes())
            {
                // Read the appropriate amount of bytes
                readAttribute(attribute, buffIn, rec, format);
            }
        }
        catch (Exception)
        {
            // A bare throw rethrows the same exception with its original stack trace.
            throw;
        }
    }
    public static void readAttribute(RvRangedPointRecordAttribute att, BinaryReaderFromJava buffIn, IRvMutableSpatialIndexingRecord rec, IRvSpatialIndexingFormat format)
    {
        // Cases that always consume their bytes leave this true; only a false result triggers the
        // skip below.
        bool handled = true;

        switch (att.getType())
        {
            case RvRangedPointRecordAttribute.AttributeType.COORDS:
                handled = readAttributeCoords(att, buffIn, rec, format);
                break;

            case RvRangedPointRecordAttribute.AttributeType.COLOR_IRGB:
                rec.setColor(buffIn.ReadInt32());
                break;
            case RvRangedPointRecordAttribute.AttributeType.COLOR_RGB:
                // C# evaluates arguments left to right, so the three bytes land in red, green and
                // blue in stream order, with intensity fixed at 255.
                rec.setColor(255, buffIn.ReadByte(), buffIn.ReadByte(), buffIn.ReadByte());
                break;
            
            case RvRangedPointRecordAttribute.AttributeType.COLOR_INTENSITY:
                // One byte is copied into all four channels, e.g. 80 gives intensity 80 and the
                // gray (80, 80, 80).
                int c = buffIn.ReadByte();
                rec.setColor(c, c, c, c);
                break;

            // component readers
            case RvRangedPointRecordAttribute.AttributeType.COLOR_I:
                // Each component reader replaces one channel and keeps the rest of the record's
                // current color, so a layout such as COLOR_R, COLOR_G, COLOR_B builds the color
                // across attributes, starting from whatever color the record already held.
                rec.setColor(RvUtilImage.setChannel(rec.getColor(), RvUtilImage.CHANNEL.ALPHA, buffIn.ReadByte()));
                break;
            case RvRangedPointRecordAttribute.AttributeType.COLOR_R:
                rec.setColor(RvUtilImage.setChannel(rec.getColor(), RvUtilImage.CHANNEL.RED, buffIn.ReadByte()));
                break;
            case RvRangedPointRecordAttribute.AttributeType.COLOR_G:
                rec.setColor(RvUtilImage.setChannel(rec.getColor(), RvUtilImage.CHANNEL.GREEN, buffIn.ReadByte()));
                break;
            case RvRangedPointRecordAttribute.AttributeType.COLOR_B:
                rec.setColor(RvUtilImage.setChannel(rec.getColor(), RvUtilImage.CHANNEL.BLUE, buffIn.ReadByte()));
                break;


            case RvRangedPointRecordAttribute.AttributeType.FLAG_DIST:
                rec.SetFlagDist(buffIn.ReadSingle());
                break;

            case RvRangedPointRecordAttribute.AttributeType.FLAG:
                // Stores into the record's flag array at the attribute's flag id, so the record
                // needs an array from setFlags that is long enough for that id.
                rec.setFlag(att.readIntType(buffIn), att.getFlagID());
                break;

            // legacy id
            case RvRangedPointRecordAttribute.AttributeType.SOURCE_ID:
                // The value from readIntType is narrowed to int, dropping any bits above the low
                // 32.
                rec.setId((int)att.readIntType(buffIn));
                break;
            case RvRangedPointRecordAttribute.AttributeType.QUALITY:
                // The quality byte is read and its value not used; every record read this way gets
                // STANDARD.
                handled = ReadAttributeQuality(buffIn, rec);
                break;
            case RvRangedPointRecordAttribute.AttributeType.NORMAL:
                // Only the GENERIC style is consumed here; other styles report false and fall
                // through to the byte-size skip.
                handled = readAttributeNormal(att, buffIn, rec, format);
                break;
            case RvRangedPointRecordAttribute.AttributeType.IGNORE:
            default:
                handled = false;
                break;
        }
        if(!handled)
        {
            // Keeps the stream aligned: an ignored or unknown attribute's bytes would otherwise be
            // read as the next attribute.
            buffIn.Skip(att.getByteSize());
        }
    }


    /// <summary>
    /// Each closure captures the reader rather than a position, so all closures share one stream
    /// cursor and must be invoked in the record's attribute order, once per point; a true result
    /// means the closure consumed its bytes.
    /// </summary>
    public static Func<IRvMutableSpatialIndexingRecord, bool> Compile(
        RvRangedPointRecordAttribute att, 
        BinaryReaderFromJava reader,
        VSOctreeNode node)
    {
        switch (att.getType())
        {
            case RvRangedPointRecordAttribute.AttributeType.COORDS:
                return CompileCoordReader(att, reader, node);

            case RvRangedPointRecordAttribute.AttributeType.COLOR_IRGB:
                return rec =>
                {
                    rec.setColor(reader.ReadInt32());
                    return true;
                };
            case RvRangedPointRecordAttribute.AttributeType.COLOR_RGB:
                return rec =>
                {
                    rec.setColor(255, reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                    return true;
                };
            
            case RvRangedPointRecordAttribute.AttributeType.COLOR_INTENSITY:
                return rec =>
                {
                    int c = reader.ReadByte();
                    rec.setColor(c, c, c, c);
                    return true;
                };

            // component readers
            case RvRangedPointRecordAttribute.AttributeType.COLOR_I:
                return rec =>
                {
                    rec.setColor(RvUtilImage.setChannel(rec.getColor(), RvUtilImage.CHANNEL.ALPHA, reader.ReadByte()));
                    return true;
                };
            case RvRangedPointRecordAttribute.AttributeType.COLOR_R:
                return rec =>
                {
                    rec.setColor(RvUtilImage.setChannel(rec.getColor(), RvUtilImage.CHANNEL.RED, reader.ReadByte()));
                    return true;
                };
            case RvRangedPointRecordAttribute.AttributeType.COLOR_G:
                return rec =>
                {
                    rec.setColor(RvUtilImage.setChannel(rec.getColor(), RvUtilImage.CHANNEL.GREEN, reader.ReadByte()));
                    return true;
                };
            case RvRangedPointRecordAttribute.AttributeType.COLOR_B:
                return rec =>
                {
                    rec.setColor(RvUtilImage.setChannel(rec.getColor(), RvUtilImage.CHANNEL.BLUE, reader.ReadByte()));
                    return true;
                };


            case RvRangedPointRecordAttribute.AttributeType.FLAG_DIST:
                return rec =>
                {
                    rec.SetFlagDist(reader.ReadSingle());
                    return true;
                };

            case RvRangedPointRecordAttribute.AttributeType.FLAG:
                return FlagReaderCompile(att, reader);

            // legacy id
            case RvRangedPointRecordAttribute.AttributeType.SOURCE_ID:
                return rec =>
                {
                    rec.setId((int)att.readIntType(reader));
                    return true;
                };
            case RvRangedPointRecordAttribute.AttributeType.QUALITY:
                return rec => ReadAttributeQuality(reader, rec);
            case RvRangedPointRecordAttribute.AttributeType.NORMAL:
                // The GENERIC style takes four bytes per point; any other style skips the
                // attribute's whole byte size and still reports true.
                if (att.getStyle() == RvRangedPointRecordAttribute.AttributeStyle.GENERIC)
                {
                    return rec => ReadAttributeNormalFast(reader, rec);
                }
                return rec =>
                {
                    reader.Skip(att.getByteSize());
                    return true;
                };

            default:
                // Reads nothing and returns false; the byte-size skip that readAttribute performs
                // does not happen here.
                return _ => false;
        }
    }

    /// <summary>
    /// Builds the integer reader and looks up the flag id once, so each call only reads and stores
    /// a value.
    /// </summary>
    private static Func<IRvMutableSpatialIndexingRecord, bool> FlagReaderCompile(RvRangedPointRecordAttribute att, BinaryReaderFromJava reader)
    {
        var intReader = att.IntReader(reader);
        var flagID = att.getFlagID();
        return rec =>
        {
            rec.setFlag(intReader(), flagID);
            return true;
        };
    }

    private static bool ReadAttributeQuality(BinaryReaderFromJava buffIn, IRvMutableSpatialIndexingRecord rec)
    {
        buffIn.ReadByte();
        rec.setQuality(DepthBufferPointQualityClass.DepthBufferPointQuality.STANDARD);
        return true;
    }
    /// <summary>
    /// Reads one point's coordinates, decoded as the compiled reader does within the format's node.
    /// </summary>
    private static bool readAttributeCoords(RvRangedPointRecordAttribute att, BinaryReaderFromJava buffIn, IRvMutableSpatialIndexingRecord rec, IRvSpatialIndexingFormat format)
    {
        return CompileCoordReader(att, buffIn, format.getNode())(rec);
    }
    private static bool readAttributeNormal(RvRangedPointRecordAttribute att, BinaryReaderFromJava buffIn, IRvMutableSpatialIndexingRecord rec, IRvSpatialIndexingFormat format)
    {
        // A GENERIC normal occupies one 32-bit value, which is read and not stored on the record.
        if (att.getStyle() == RvRangedPointRecordAttribute.AttributeStyle.GENERIC)
        {
            buffIn.ReadInt32();
        }
        else
        {
            return false;
        }
        return true;
    }
    private static bool ReadAttributeNormalFast(BinaryReaderFromJava buffIn, IRvMutableSpatialIndexingRecord rec)
    {
        // The compiled path skips 4 bytes for the GENERIC style, and never sets a normal on the
        // record.
        buffIn.Skip(4);
        return true;
    }

    /// <summary>
    /// Byte widths, the bounding box size and center, and the choice of decoder are settled once
    /// here; the returned closure reads and stores one point per call. The node's bounding box is
    /// queried for every style, so a null node throws even for styles that ignore it.
    /// </summary>
    private static Func<IRvMutableSpatialIndexingRecord, bool> CompileCoordReader(RvRangedPointRecordAttribute att, BinaryReaderFromJava reader, VSOctreeNode node)
    {
        // depth byte size of the attribute
        Func<long> intReader;
        
        // For example, a byte size of 6 gives depth 2, bitDepth 16 and range 65536; a byte size
        // below 3 gives depth 0.
        var depth = att.getByteSize() / 3; // number of bytes per coord component
        var bitDepth = (depth * 8); // number of bits per coord component
        var style = att.getStyle();

        if (depth > 0)
        {
            intReader = RvRangedPointRecordAttribute.IntReader(reader, depth);
        }
        else
        {
            // With depth 0 there is no per-component integer reader; only the FLEX style works
            // without one, because it reads the whole attribute as a single packed value.
            intReader = null;
            if(style != RvRangedPointRecordAttribute.AttributeStyle.XYZ_CENTERED_MOTOR_FLEX && !HasLoggedError)
            {
                HasLoggedError = true;
                UnityEngine.Debug.LogError("[CompileCoordReader] Unexpected byte size for attribute " + style + " : " + depth);
            }
        }

        // Number of distinct values a bitDepth-bit component can take; the centered style divides
        // the box width by it.
        long range = 1L << bitDepth;

        var boundingBox = node.GetBoundingBox();
        var width = (float)boundingBox.size();
        var center = node.getBoundingBoxCenter3f();

        // For example, a width of 10 with range 65536 gives about 0.000153 per step.
        var widthOverRange = width / range;

        Func<UnityEngine.Vector3> Read;
        // convert from millimeters to meters
        switch (style)
        {
            case RvRangedPointRecordAttribute.AttributeStyle.FLOATING:
                Read =  () => new UnityEngine.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                break;
            case RvRangedPointRecordAttribute.AttributeStyle.XYZ_FLOAT_MOTOR:
                // already in meters
                Read = () => new UnityEngine.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                break;
            case RvRangedPointRecordAttribute.AttributeStyle.XYZ_MM_SIGNED:
                Read = () =>
                {
                    // Components arrive in x, z, y order; x is negated and all three are divided
                    // by 1000, e.g. raw (1500, 2000, -300) becomes (-1.5, -0.3, 2.0).
                    float x = -intReader() / 1000.0f;
                    float z = intReader() / 1000.0f;
                    float y = intReader() / 1000.0f;
                    return new UnityEngine.Vector3(x, y, z);
                };
                break;
            case RvRangedPointRecordAttribute.AttributeStyle.XYZ_MM_MOTOR:
                // Arguments are evaluated left to right, so the three integers fill x, y and z in
                // stream order, e.g. 2500 becomes 2.5.
                Read = () => new UnityEngine.Vector3(intReader() / 1000.0f, intReader() / 1000.0f, intReader() / 1000.0f);
                break;
            case RvRangedPointRecordAttribute.AttributeStyle.XYZ_CENTERED_MOTOR:
                Read = () =>
                {
                    // Each raw step is worth width/range, and the result is offset by the box
                    // center, e.g. width 10, range 65536 and a raw 32768 give 5.0 plus the
                    // center's component.
                    var x = intReader() * widthOverRange;
                    var y = intReader() * widthOverRange;
                    var z = intReader() * widthOverRange;
                    return new UnityEngine.Vector3(x, y, z) + center;
                };
                break;
            case RvRangedPointRecordAttribute.AttributeStyle.XYZ_CENTERED_MOTOR_FLEX:
                Read = CenteredMotorFlexReader(att, reader, node);
                break;
            default:
                throw new NotImplementedException("no reader for coords of style " + att.getStyle());
        }

        // Read was chosen above, so this per-point closure only stores the decoded vector and
        // reports true; an unsupported style has already thrown at compile time.
        return rec => {
            rec.setCoord(Read());
            return true;
        };
    }

    /// <summary>
    /// All three components share one packed integer spanning the attribute's full byte size, and
    /// each is mapped into the unit cube centered on the origin before
    /// RvUtil.converterMysurveyToUnity is applied.
    /// </summary>
    private static Func<UnityEngine.Vector3> CenteredMotorFlexReader(
        RvRangedPointRecordAttribute att, BinaryReaderFromJava reader,
        VSOctreeNode node)
    {

        var depth = att.getByteSize();
        // Integer division leaves any remainder bits unused, e.g. 4 bytes give 32 bits and 10 bits
        // per component, so range is 1024 and the top 2 bits are ignored.
        var bitDepth = (depth * 8) / 3;
        var range = (1L << bitDepth);
        // Allocated once and reused by every call of the returned closure.
        var coords = new float[3];

        // 0.5 is added to get the center of the bucket.
        var widthOverRange = 1f / range;

        return () =>
        {
            long bits = RvUtil.fromByteArrayToLong(reader.ReadBytes(depth), depth);
            var mask = range - 1;
            // The lowest bitDepth bits hold z, the next hold y and the highest used bits hold x,
            // because the loop fills coords from index 2 down while shifting right.
            for (int i = 2; i >= 0; i--)
            {
                // Maps a bucket index v to (v + 0.5) / range - 0.5; with range 1024, v = 0 gives
                // about -0.4995, v = 512 about 0.0005 and v = 1023 about 0.4995.
                coords[i] = ((bits & mask) + 0.5f) * widthOverRange - 0.5f;
                bits >>= bitDepth;
            }

            return RvUtil.converterMysurveyToUnity(new UnityEngine.Vector3(coords[0], coords[1], coords[2]));
        };
    }

    /// <summary>
    /// Returns a fresh vector, so changes to it leave the record untouched; getCoordsD returns the
    /// same values.
    /// </summary>
    public override UnityEngine.Vector3 getCoords()
    {
        return new UnityEngine.Vector3(m_ptCoords.x, m_ptCoords.y, m_ptCoords.z);
    }

    public override UnityEngine.Vector3 getCoordsD()
    {
        return new UnityEngine.Vector3(m_ptCoords.x, m_ptCoords.y, m_ptCoords.z);
    }

    public override UnityEngine.Vector4 getPtLum()
    {
        throw new System.NotImplementedException();
    }

    public override UnityEngine.Vector4 getPtLumD()
    {
        throw new System.NotImplementedException();
    }

    public override UnityEngine.Vector4 getPtLumCopy()
    {
        throw new System.NotImplementedException();
    }
}
