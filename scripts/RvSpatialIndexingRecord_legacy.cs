/*
 * Stores a point in the older fixed layout: coordinates, a packed color whose ALPHA channel holds
 * intensity, a public id and a flag distance. readBytesRaw decodes one 20-byte raw record into any
 * mutable record; the record is five big-endian 32-bit integers: three coordinates in millimetres,
 * a color and a station id. fromBytesRaw does the same decode into a new instance of this class.
 * recordSize gives a record's byte size for a file extension, and binaryFile2byteBuffer forwards
 * the raw file read. Flags, quality and normals are not stored, and their setters throw
 * NotSupportedException.
 */
using System;

public class RvSpatialIndexingRecord_legacy : SimpleMutableSpatialIndexingRecord
{
    private UnityEngine.Vector3 m_ptCoords;
    /// <summary>
    /// Public, so callers can read or write the id without setId; set and the constructors also
    /// write it directly.
    /// </summary>
    public int id;

    /// <summary>
    /// setColor stores the integer as given; intensity lives in its ALPHA channel, which
    /// getIntensityByte and setIntensityByte read and write.
    /// </summary>
    private int m_color;
    private float m_fFlagDist;

    public override void setCoord(float x, float y, float z)
    {
        m_ptCoords.x = x;
        m_ptCoords.y = y;
        m_ptCoords.z = z;
    }

    public override void setColor(int c)
    {
        m_color = c;
    }

    public override void setColor(int i, int r, int g, int b)
    {
        this.m_color = RvUtilImage.toARGBFast(i, r, g, b);
    }

    public override void setId(int id)
    {
        this.id = id;
    }

    public UnityEngine.Vector3 getPoint()
    {
        return new UnityEngine.Vector3(m_ptCoords.x, m_ptCoords.y, m_ptCoords.z);
    }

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

    public int getColorInt()
    {
        return this.m_color;
    }

    override public int getId()
    {
        return this.id;
    }

    public void set(float x, float y, float z, int c, int id)
    {
        this.setCoord(x, y, z);
        this.setColor(c);
        this.id = id;

    }
    public RvSpatialIndexingRecord_legacy() { }

    public RvSpatialIndexingRecord_legacy(float x, float y, float z, int c, int id)
    {
        this.setCoord(x, y, z);
        this.setColor(c);
        this.id = id;
    }

    /// <summary>
    /// Copies the fields one by one, so the new record shares no state with rec.
    /// </summary>
    public RvSpatialIndexingRecord_legacy(RvSpatialIndexingRecord_legacy rec)
    {
        this.m_ptCoords.Set(rec.m_ptCoords.x, rec.m_ptCoords.y, rec.m_ptCoords.z);
        this.m_color = rec.m_color;
        this.id = rec.id;
    }

    /// <summary>
    /// Matching is exact and case sensitive and includes the leading dot; an unrecognized extension
    /// gives 0, and a null format throws.
    /// </summary>
    public static int recordSize(String format)
    {
        if (format.Equals(".cubx"))
        {
            return 11;
        }
        else if (format.Equals(".cub"))
        {
            return 20;
        }
        else if (format.Equals(".oc"))
        {
            return 20;
        }
        else if (format.Equals(".pcx"))
        {
            return 9;
        }
        else if (format.Equals(".pc"))
        {
            return 16;
        }
        else if (format.Equals(".plx"))
        {
            return 7;
        
        }
        else if (format.Equals(".pl"))
        {
            return 13;
        }
        else
        {
            return 0;
        }
    }
    private static long[] EMPTY_LONGS = new long[0];
    
    public static byte[] binaryFile2byteBuffer(String completeFN, long begin, int length, bool bIsCompressed)
    {
        // The same read as the newer record's: a seek, or for a compressed file a read up to begin.
        return RvSpatialIndexingRecord.binaryFile2byteBuffer(completeFN, begin, length, bIsCompressed);
    }
    public static RvSpatialIndexingRecord_legacy fromBytesRaw(byte[] recordInBytes, int startByte)
    {
        RvSpatialIndexingRecord_legacy aRecord = new RvSpatialIndexingRecord_legacy();
        readBytesRaw(recordInBytes, startByte, aRecord);
        return aRecord;
    }
    /// <summary>
    /// Needs at least 20 bytes from startByte, otherwise an IndexOutOfRangeException is thrown.
    /// Returns null without touching aRecord when all three coordinates are zero, so a point
    /// exactly at the origin reads as no point.
    /// </summary>
    public static IRvMutableSpatialIndexingRecord readBytesRaw(byte[] recordInBytes, int startByte, IRvMutableSpatialIndexingRecord aRecord)
    {
        // One scratch buffer is refilled for each of the five 4-byte fields.
        byte[] buffer = new byte[4];
        for (int i = 0; i < 4; i++)
        {
            buffer[i] = recordInBytes[startByte + i];

        }
        // Millimetres to metres, e.g. a stored 1500 becomes 1.5.
        float m_fECoord = (fromByteArray(buffer) / 1000.0f);
        for (int i = 0; i < 4; i++)
        {
            buffer[i] = recordInBytes[startByte + 4 + i];

        }
        float n_fSCoord = (fromByteArray(buffer) / 1000.0f);
        for (int i = 0; i < 4; i++)
        {
            buffer[i] = recordInBytes[startByte + 8 + i];

        }
        float v_fZCoord = (fromByteArray(buffer) / 1000.0f);



        for (int i = 0; i < 4; i++)
        {
            buffer[i] = recordInBytes[startByte + 12 + i];

        }

        int m_iColor = fromByteArray(buffer);
        // Keeps the low 24 bits and drops the top byte read from the file.
        m_iColor &= 0xFFFFFF;


        for (int i = 0; i < 4; i++)
        {
            buffer[i] = recordInBytes[startByte + 16 + i];

        }

        int m_iStationID = fromByteArray(buffer);

        if (m_fECoord != 0 || v_fZCoord != 0 || n_fSCoord != 0)
        {
            // The second stored coordinate becomes z and the third becomes y, e.g. stored (1000,
            // 2000, 3000) gives x 1.0, y 3.0, z 2.0.
            aRecord.setCoord(m_fECoord, v_fZCoord, n_fSCoord);
            aRecord.setColor(m_iColor);
            aRecord.setId(m_iStationID);
            return aRecord;
        }
        //5*sizeof(int)
        else return null;
    }

    /// <summary>
    /// Big-endian, with byte 0 most significant and carrying the sign, e.g. {0x00, 0x00, 0x03,
    /// 0xE8} gives 1000 and {0xFF, 0xFF, 0xFF, 0xFF} gives -1.
    /// </summary>
    public static int fromByteArray(byte[] bytes)
    {
        return ((bytes[0] << 24) | ((bytes[1] & 0xff) << 16) | ((bytes[2] & 0xff) << 8) | (bytes[3] & 0xff));
    }

    public override float GetFlagDist()
    {
        return m_fFlagDist;
    }

    public override void SetFlagDist(float value)
    {
        m_fFlagDist = value;
    }
    public override void setFlags(long[] flags)
    {
        throw new NotSupportedException();
    }

    public override void setFlag(long fromByteArrayToLong, int flagID)
    {
        throw new NotSupportedException();
    }
    public override void setQuality(DepthBufferPointQualityClass.DepthBufferPointQuality quality)
    {
        throw new NotSupportedException();
    }

    public override void setNormal(UnityEngine.Vector3 normal)
    {
        throw new NotSupportedException();
    }

    public override void setIntensity(float value)
    {
        // Scales 0..1 to 0..255 with truncation, e.g. 0.5 gives 127, then writes the result into
        // the color's ALPHA channel.
        this.setIntensityByte((int)(((double)value) * 255));
    }

    public override float getIntensity()
    {
        throw new System.NotImplementedException();
    }

    public override int getColor()
    {
        throw new System.NotImplementedException();
    }


    public override DepthBufferPointQualityClass.DepthBufferPointQuality getQuality()
    {
        return DepthBufferPointQualityClass.DepthBufferPointQuality.STANDARD;
    }

    public override long[] getFlags()
    {
        throw new System.NotImplementedException();
    }

    public override long getFlag(int id)
    {
        throw new System.NotImplementedException();
    }

    public override UnityEngine.Vector3 getNormal()
    {
        // No normal is stored, so every record returns this same value.
        return UnityEngine.Vector3.negativeInfinity;
    }
    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override string ToString()
    {
        return base.ToString();
    }

    public override void setIntensityByte(int value)
    {
        this.m_color = RvUtilImage.setChannel(this.m_color, RvUtilImage.CHANNEL.ALPHA, value);
    }

    public override int getIntensityByte()
    {
        return RvUtilImage.getChannel(m_color, RvUtilImage.CHANNEL.ALPHA);
    }

    /// <summary>
    /// Returns a copy built from the stored coordinates; getCoordsD returns the same values.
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
