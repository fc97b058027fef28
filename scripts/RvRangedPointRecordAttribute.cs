/*
 * Describes one attribute of a ranged point record: its semantic type, storage style, byte width,
 * value range, a flag ID, a name and integer-keyed labels. An instance is built in code through
 * constructors that all pass into init, or from a binary stream, where read takes the fields in a
 * fixed order: type, style, byte size, two range ints, flag ID, name, then labels. The byte size
 * then picks which primitive the reader helpers use. They either return one value now or return a
 * delegate that reads one value per call. Compiled hands the attribute to
 * RvSpatialIndexingRecordV1.Compile to build a per-record reader for an octree node.
 */
using ViSuSerializing;
using System;
using System.Collections.Generic;
using System.IO;

public class RvRangedPointRecordAttribute
{
    /// <summary>
    /// The numeric values are the 16-bit codes stored in the stream; codes between the listed ones,
    /// such as 7 to 19, have no member and become UNDEFINED in findAttributeStyle.
    /// </summary>
    public enum AttributeStyle  {
            UNDEFINED = 0,
            GENERIC = 1,
            UNSIGNED = 2,
            SIGNED = 3,
            FLOATING = 4,
            UNSIGNED_SCALED = 5,
            STRING = 6,
            XYZ_FLOAT_MOTOR = 20,
            XYZ_MM_SIGNED = 21,
            XYZ_MM_MOTOR = 22,
            XYZ_CENTERED_SIGNED = 23,
            XYZ_CENTERED_MOTOR = 24,
            XYZ_CENTERED_SIGNED_FLEX = 25,
            XYZ_CENTERED_MOTOR_FLEX = 26
    };

    /// <summary>
    /// Values are the 16-bit codes read from the stream; gaps such as 2 to 9 or 41 to 98 map to
    /// UNDEFINED through findAttributeType.
    /// </summary>
    public enum AttributeType  {
            UNDEFINED = 0,
            IGNORE = 1,
            COORD_X = 10,
            COORD_Y = 11,
            COORD_Z = 12,
            COORDS = 13,
            COLOR_I = 20,
            COLOR_R = 21,
            COLOR_G = 22,
            COLOR_B = 23,
            COLOR_IRGB = 24,
            COLOR_RGB = 25,
            COLOR_INTENSITY = 26,
            SOURCE_ID = 30,
            QUALITY = 31,
            NORMAL = 40,
            FLAG_DIST = 99,
            FLAG = 100
    };

    protected RvRangedPointRecordAttribute.AttributeType m_type;
    protected RvRangedPointRecordAttribute.AttributeStyle m_style;
    protected int m_iByteSize;
    /// <summary>
    /// 127 is the value setFlagID falls back to whenever the attribute is not a FLAG or the
    /// requested ID is negative.
    /// </summary>
    protected sbyte m_iFlagID = 127;
    protected string m_sName = "Untitled";
    /// <summary>
    /// init and setDictionary can replace this with null, so getLabels and getLabel may meet null;
    /// readLabels always leaves a dictionary, possibly empty.
    /// </summary>
    protected Dictionary<int, string> m_sLabels = new Dictionary<int, string>();
    /// <summary>
    /// init overwrites this with its argument, so the three-argument constructor leaves it null.
    /// </summary>
    private RvUtil.IntRange m_iRange = new RvUtil.IntRange();

    public static RvRangedPointRecordAttribute.AttributeType findAttributeType(int iID)
    {
        // The check stops a code such as 15 from being cast to an unnamed enum value; any code
        // without a member becomes UNDEFINED.
        if (!Enum.IsDefined(typeof(RvRangedPointRecordAttribute.AttributeType), iID))
        {
            return RvRangedPointRecordAttribute.AttributeType.UNDEFINED;
        }
        return (RvRangedPointRecordAttribute.AttributeType)Enum.ToObject(typeof(RvRangedPointRecordAttribute.AttributeType), iID);
    }

    public static RvRangedPointRecordAttribute.AttributeStyle findAttributeStyle(int iID)
    {
        if (!Enum.IsDefined(typeof(RvRangedPointRecordAttribute.AttributeStyle), iID))
        {
            return RvRangedPointRecordAttribute.AttributeStyle.UNDEFINED;
        }
        return (RvRangedPointRecordAttribute.AttributeStyle)Enum.ToObject(typeof(RvRangedPointRecordAttribute.AttributeStyle), iID);
    }

    public AttributeType getType()
    {
        return this.m_type;
    }

    public RvRangedPointRecordAttribute.AttributeStyle getStyle()
    {
        return this.m_style;
    }

    public int getByteSize()
    {
        return this.m_iByteSize;
    }

    public sbyte getFlagID()
    {
        return this.m_iFlagID;
    }

    public Dictionary<int, string> getLabels()
    {
        return this.m_sLabels;
    }

    public string getLabel(int ind)
    {
        // Throws KeyNotFoundException for a key that has no label.
        return this.m_sLabels[ind];
    }

    public string getName()
    {
        // Constructors that take no name pass null, so the placeholder is returned here instead of
        // null.
        if (this.m_sName == null)
        {
            return "Untitled";
        }
        return this.m_sName;
    }

    public RvUtil.IntRange getRange()
    {
        return this.m_iRange;
    }

    public string toString()
    {
        return string.Format("Attribute '{0}': {1}-byte {2} {3} (FlagID={4}) with Depth range={5}", new object[] {
            this.getName(),
            this.getByteSize(),
            this.getStyle(),
            this.getType(),
            this.getFlagID(),
            this.getRange()
        });
    }

    /// <summary>
    /// An IOException from read is rethrown unchanged, so a half-read attribute is never returned
    /// to the caller.
    /// </summary>
    public RvRangedPointRecordAttribute(BinaryReaderFromJava dis)
    {
        try
        {
            this.read(dis);
        }
        catch (IOException)
        {
            throw;
        }
    }

    public RvRangedPointRecordAttribute(AttributeType type, int iBytes, RvRangedPointRecordAttribute.AttributeStyle sFormat, RvUtil.IntRange iRange, string sName)
    {
        // 127 is only a starting value; setFlagID keeps 127 for every non-FLAG type anyway.
        this.init(type, iBytes, sFormat, 127, iRange, sName);
    }

    public RvRangedPointRecordAttribute(AttributeType type, int iBytes, RvRangedPointRecordAttribute.AttributeStyle sFormat, RvUtil.IntRange iRange) 
    {
        this.init(type, iBytes, sFormat, 127, iRange, null);
    }

    public RvRangedPointRecordAttribute(AttributeType type, int iBytes, RvRangedPointRecordAttribute.AttributeStyle format)
    {
        this.init(type, iBytes, format, 127, null, null);
    }

    /// <summary>
    /// The type is forced to FLAG so that setFlagID keeps iFlagID when it is zero or more.
    /// </summary>
    public RvRangedPointRecordAttribute(sbyte iFlagID, int iBytes, RvRangedPointRecordAttribute.AttributeStyle format, RvUtil.IntRange iRange, string sName, Dictionary<int, string> sLabels) // CONSTRUCTOR Public, used for Flagging
    {
        init(RvRangedPointRecordAttribute.AttributeType.FLAG, iBytes, format, iFlagID, iRange, sName, sLabels);
    }

    private void init(RvRangedPointRecordAttribute.AttributeType type, int iBytes, RvRangedPointRecordAttribute.AttributeStyle format, sbyte iFlagID, RvUtil.IntRange iRange, string sName, Dictionary<int, string> sLabels = null)
    {
        // m_type must be assigned before setFlagID runs, because setFlagID reads getType() to
        // decide whether to keep the ID.
        this.m_type = type;
        this.m_iByteSize = iBytes;
        this.m_style = format;
        this.setFlagID(iFlagID);
        this.m_sName = sName;
        this.m_sLabels = sLabels;
        this.m_iRange = iRange;
    }

    /// <summary>
    /// Keeps the ID only for FLAG attributes and non-negative IDs. For example, COORD_X with ID 5
    /// stores 127 and returns false, and FLAG with ID 5 stores 5 and returns true.
    /// </summary>
    public bool setFlagID(sbyte flagID)
    {
        if (this.getType() == RvRangedPointRecordAttribute.AttributeType.FLAG && flagID >= 0)
        {
            this.m_iFlagID = flagID;
            return true;
        }
        this.m_iFlagID = 127;
        return false;
    }

    public void setDictionary(Dictionary<int, string> arrayNames)
    {
        this.m_sLabels = arrayNames;
    }

    private void read(BinaryReaderFromJava dis)
    {
        // The stream order is fixed: two 16-bit codes, a 32-bit byte size, two 32-bit range
        // bounds, one signed byte, a UTF-16 name, then the label table.
        this.m_type = RvRangedPointRecordAttribute.findAttributeType(dis.ReadInt16());
        this.m_style = RvRangedPointRecordAttribute.findAttributeStyle(dis.ReadInt16());
        this.m_iByteSize = dis.ReadInt32();
        this.m_iRange = new RvUtil.IntRange(dis.ReadInt32(), dis.ReadInt32());
        // Assigned directly, not through setFlagID, so a non-FLAG attribute keeps whatever ID the
        // stream holds.
        this.m_iFlagID = dis.ReadSByte();
        this.m_sName = dis.ReadUTF_16();
        this.readLabels(dis);
    }

    public static string readString(BinaryReaderFromJava dis)
    {
        return dis.ReadUTF_16();
    }

    private void readLabels(BinaryReaderFromJava dis)
    {
        this.m_sLabels = null;
        // The count is 16-bit; zero or a negative count leaves an empty dictionary. Each entry is
        // a 16-bit key followed by a UTF-16 string, and a repeated key makes Dictionary.Add throw.
        short labelCount = dis.ReadInt16();
        this.m_sLabels = new Dictionary<int, string>();
        if (labelCount <= 0)
        {
            return;
        }
        for (int i = 0; i < labelCount; i++)
        {
            int key = dis.ReadInt16();
            this.m_sLabels.Add(key, dis.ReadUTF_16());
        }
    }

    public static long readIntType(BinaryReaderFromJava buffIn, int byteSize)
    {
        // Only widths of 1, 2, 4 and 8 bytes are accepted, each read as signed and widened to
        // long; a width of 3, for example, throws IOException.
        switch (byteSize)
        {
            case 1:
                return buffIn.ReadSByte();
            case 2:
                return buffIn.ReadInt16();
            case 4:
                return buffIn.ReadInt32();
            case 8:
                return buffIn.ReadInt64();
            default:
                throw new IOException("Unsupported bitdepth for reading integer type " + byteSize.ToString());
        }
    }

    public long readIntType(BinaryReaderFromJava buffIn)
    {
        return RvRangedPointRecordAttribute.readIntType(buffIn, this.getByteSize());
    }

    /// <summary>
    /// The width is checked once, when the delegate is built, so repeated calls skip the switch,
    /// and an unsupported width fails before any value is read.
    /// </summary>
    public Func<long> IntReader(BinaryReaderFromJava buffIn)
    {
        int byteSize = this.getByteSize();
        return RvRangedPointRecordAttribute.IntReader(buffIn, byteSize);
    }

    public static Func<long> IntReader(BinaryReaderFromJava buffIn, int byteSize)
    {
        switch (byteSize)
        {
            case 1:
                // Each lambda captures buffIn, so every call reads the next value from the same
                // stream position.
                return () => buffIn.ReadSByte();
            case 2:
                return () => buffIn.ReadInt16();
            case 4:
                return () => buffIn.ReadInt32();
            case 8:
                return buffIn.ReadInt64;
            default:
                throw new IOException("Unsupported bitdepth for reading integer type " + byteSize.ToString());
        }
    }

    /// <summary>
    /// A 4-byte width reads a single and widens it to double; an 8-byte width reads a double
    /// directly; any other width throws.
    /// </summary>
    public Func<double> FloatReader(BinaryReaderFromJava buffIn)
    {
        switch (this.getByteSize())
        {
            case 4:
                return () => (double)buffIn.ReadSingle();
            case 8:
                return buffIn.ReadDouble;
            default:
                throw new IOException("Unsupported bitdepth for reading float type " + this.getByteSize().ToString());
        }
    }

    public static double readFloatType(BinaryReaderFromJava buffIn, int byteSize)
    {
        try
        {
            switch (byteSize)
            {
                case 4:
                    return (double)buffIn.ReadSingle();
                case 8:
                    return buffIn.ReadDouble();
                default:
                    throw new IOException("Unsupported bitdepth for reading float type " + byteSize.ToString());
            }
        }
        catch (IOException)
        {
            throw;
        }
    }

    /// <summary>
    /// The returned function is built by RvSpatialIndexingRecordV1.Compile from this attribute, the
    /// reader and the node.
    /// </summary>
    public Func<IRvMutableSpatialIndexingRecord, bool> Compiled(BinaryReaderFromJava reader, VSOctreeNode node)
    {
        return RvSpatialIndexingRecordV1.Compile(this, reader, node);
    }
}
