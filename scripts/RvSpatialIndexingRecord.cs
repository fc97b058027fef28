using UnityEngine;
using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// This is the "Legacy" point record: xyz coordinates, a color and a station id.
/// </summary>
public class RvSpatialIndexingRecord {
    public Vector4 ptlum;
    public int id;

    /// <summary>
    /// Set the xyz record coordinates.
    /// </summary>
    /// <param name="x">the x coordinate</param>
    /// <param name="y">the y coordinate</param>
    /// <param name="z">the z coordinate</param>
    public void setCoord(float x, float y, float z) {
        ptlum.x = x;
        ptlum.y = y;
        ptlum.z = z;
    }

    /// <summary>
    /// Sets the RGB color of the point.
    /// </summary>
    /// <param name="c">the color as int ([31..24]=intensity alpha, [23..16], [15..8], [7..0]= rgb)</param>
    public void setColor(int c) {
        // The packed int is kept as a float in w, so values above 2^24 lose their low bits on the
        // way through.
        ptlum.w = c;
    }

    /// <summary>
    /// Sets the station ID.
    /// </summary>
    /// <param name="id">the new station ID</param>
    public void setId(int id) {
        this.id = id;
    }

    public Vector3 getPoint() {
        return new Vector3(ptlum.x, ptlum.y, ptlum.z);
    }

    /// <summary>
    /// Returns the x coordinate of the record.
    /// </summary>
    /// <returns>the x coordinate</returns>
    public float getX() {
        return ptlum.x;
    }

    /// <summary>
    /// Returns the y coordinate of the record.
    /// </summary>
    /// <returns>the y coordinate</returns>
    public float getY() {
        return ptlum.y;
    }

    /// <summary>
    /// Returns the z coordinate of the record.
    /// </summary>
    /// <returns>the z coordinate</returns>
    public float getZ() {
        return ptlum.z;
    }

    /// <summary>
    /// Returns the full 32bit color (or, for monochromatic points, the intensity
    /// value) defined as follows: {@code [31..24]=intensity [23..16]=r [15..8]=g [7..0]=b}
    /// For a version scaled 0-255, use {@link #getColorArrayRGBA255()},
    /// for scaled 0-1, use {@link #getColorArrayRGBA0_1()}.
    /// </summary>
    /// <returns>the color as int</returns>
    public int getColorInt() {
        // Intensity in bits 31..24 may be altered by the float round trip; readBytesRaw stores
        // only the lower 24 bits.
        return (int)ptlum.w;
    }

    /// <summary>
    /// Returns a 4-int array containing the rgb color of the point, scaled 0-255,
    /// with alpha 255.
    /// </summary>
    /// <returns>the 4-int rgba array</returns>
    public int[] getColorArrayRGBA255() {
        int c = (int)ptlum.w;
        // Example: 0x00FF8040 gives r 255, g 128, b 64.
        return new int[] { c >> 16 & 0xff, c >> 8 & 0xff, c & 0xff, 255 };
    }

    /// <summary>
    /// Returns a 4-float array containing the rgb color of the point, scaled 0-1,
    /// with alpha 1.
    /// </summary>
    /// <returns>the 4-float rgba array</returns>
    public float[] getColorArrayRGBA0_1() {
        int[] cArr = getColorArrayRGBA255();
        return new float[] { cArr[0] / 255f, cArr[1] / 255f, cArr[2] / 255f, 1f };
    }

    /// <summary>
    /// Returns the rgb color, scaled 0..1, with alpha 255, as UnityEngine.Color.
    /// </summary>
    /// <returns>the UnityEngine.Color representation</returns>
    public Color getColorUnity() {
        float[] c = getColorArrayRGBA0_1();
        // Alpha is 255 rather than 1, so it lies outside the usual 0..1 range of Color.
        return new Color() { r = c[0], g = c[1], b = c[2], a = 255f };
    }

    /// <summary>
    /// Returns the station database ID.
    /// </summary>
    /// <returns>the ID</returns>
    public int getId() {
        return id;
    }

    /// <summary>
    /// "Sets" record properties
    /// </summary>
    /// <param name="x">x coordinate</param>
    /// <param name="y">y coordinate</param>
    /// <param name="z">z coordinate</param>
    /// <param name="c">color</param>
    /// <param name="id">Station ID</param>
    public void set(float x, float y, float z, int c, int id) {
        setCoord(x, y, z);
        setColor(c);
        this.id = id;
    }

    /// <summary>
    /// Create an empty point record, with zero values
    /// </summary>
    public RvSpatialIndexingRecord() {
        // empty, only ptlum and id vars;
    }

    /// <summary>
    /// Create a new point record:
    /// </summary>
    /// <param name="ptlum">a vec3 xyz and int color point</param>
    /// <param name="id">a station id (integer-valued)</param>
    public RvSpatialIndexingRecord(Vector4 ptlum, int id) {
        this.ptlum.Set(ptlum.x, ptlum.y, ptlum.z, ptlum.w);
        this.id = id;
    }

    public RvSpatialIndexingRecord(float x, float y, float z, int c, int id) {
        setCoord(x, y, z);
        setColor(c);
        this.id = id;
    }

    public RvSpatialIndexingRecord(RvSpatialIndexingRecord rec) {
        ptlum.Set(rec.ptlum.x, rec.ptlum.y, rec.ptlum.z, rec.ptlum.w);
        id = rec.id;
    }

    /// <summary>
    /// Bytes per record for the given file extension.
    /// <p>
    /// The extension should be lower case. This method is case sensitive.
    /// </summary>
    /// <param name="format">the filename extension including the '.', ex: ".cub"</param>
    /// <returns>the number of bytes per record, or 0 if an unrecognized format extension</returns>
    public static int recordSize(String format) {
        // The match is exact and case sensitive, and the extension must include the dot. An
        // unknown extension gives 0, so callers that divide by the result must check for it.
        if (format.Equals(".cubx"))
            return 11;
        else if (format.Equals(".cub"))
            return 20;
        else if (format.Equals(".oc"))
            return 20;
        else if (format.Equals(".pcx"))
            return 9;
        else if (format.Equals(".pc"))
            return 16;
        else if (format.Equals(".plx"))
            return 7;
        else if (format.Equals(".pl"))
            return 13;
        else
            return 0;   // no valid extension
    }    

    /// <summary>
    /// Reads a binary file and returns the contents as a byte[] buffer.
    /// </summary>
    /// <param name="completeFN">the file to read</param>
    /// <param name="begin">the start location</param>
    /// <param name="length">the number of bytes to read</param>
    /// <param name="bIsCompressed">true if the file is gzip compressed and must be uncompressed</param>
    /// <returns>the bytes read, or null on an error</returns>
    public static byte[] binaryFile2byteBuffer(string completeFN, long begin, int length, bool bIsCompressed) {
        try {
            using (FileStream RVRawData = new System.IO.FileStream(completeFN, FileMode.Open, FileAccess.Read)) {
                Byte[] buffer = null;
                // The buffer has the requested size; any bytes past the end of the file remain
                // zero.
                buffer = new Byte[length];

                if (!bIsCompressed) {
                    try {
                        if (begin < 0) Console.Write("fdfd");
                        // This branch seeks directly, while the gzip branch below has to read up
                        // to the same offset instead.
                        RVRawData.Position = begin;
                        Script.Util.StreamUtil.ReadFully(RVRawData, buffer, length);
                        return buffer;

                    } catch (IOException e) {
                        Debug.LogError(e.ToString());
                    }
                } else {
                    using (GZipStream sr = new GZipStream(RVRawData, CompressionMode.Decompress)) {
                        // a gzip stream cannot seek, so skip to the start location by reading
                        byte[] skipBuffer = new byte[4096];
                        long toSkip = begin;
                        while (toSkip > 0) {
                            // The decompressed stream is skipped 4096 bytes at a time; skipping
                            // stops early if the data runs out.
                            int skipped = sr.Read(skipBuffer, 0, (int)Math.Min(skipBuffer.Length, toSkip));
                            if (skipped <= 0) break;
                            toSkip -= skipped;
                        }
                        // An early end of data leaves the rest of the buffer zero but still
                        // returns it instead of null.
                        Script.Util.StreamUtil.ReadFully(sr, buffer, length);
                        return buffer;
                    }
                }
            }
        } catch (System.IO.IOException e) {
            Debug.LogError(e.ToString());
        }
        return null;
    }

    public static RvSpatialIndexingRecord fromBytesRaw(Byte[] recordInBytes, int startByte) {
        return readBytesRaw(recordInBytes, startByte, new RvSpatialIndexingRecord());
    }

    public static RvSpatialIndexingRecord readBytesRaw(Byte[] recordInBytes, int startByte, RvSpatialIndexingRecord aRecord) {

        // The 20-byte big-endian layout:
        // Bytes  0..3   Int32  x * 1000
        // Bytes  4..7   Int32  y * 1000
        // Bytes  8..11  Int32  z * 1000
        // Bytes 12..15  Int32  color (lower 24 bits used)
        // Bytes 16..19  Int32  id

        Byte[] byteArray = new byte[4];

        float x, y, z;
        int c, id;

        for (int i = 0; i < 4; i++)
            byteArray[i] = recordInBytes[startByte + 0 + i];
        // Coordinates are stored as integer millimetres; 1234 becomes 1.234.
        x = fromByteArray(byteArray); x /= 1000;
        
        for (int i = 0; i < 4; i++)
            byteArray[i] = recordInBytes[startByte + 4 + i];
        y = fromByteArray(byteArray); y /= 1000;

        for (int i = 0; i < 4; i++)
            byteArray[i] = recordInBytes[startByte + 8 + i];
        z = fromByteArray(byteArray); z /= 1000;

        for (int i = 0; i < 4; i++)
            byteArray[i] = recordInBytes[startByte + 12 + i];
        c = fromByteArray(byteArray);
        // Masking out bits 31..24 drops the intensity byte and keeps only the 24 RGB bits.
        Int32 a = c & 0xff0000;
        Int32 b = c & 0xff00;
        Int32 d = c & 0xff;
        c = a | b | d;

        for (int i = 0; i < 4; i++)
            byteArray[i] = recordInBytes[startByte + 16 + i];
        id = fromByteArray(byteArray);

        // skip records at the origin; y and z are swapped on storing
        if (x != 0f || z != 0f || y != 0f) {
            // The y and z values are passed in swapped order, which converts the stored axes to
            // the viewer's axes.
            aRecord.setCoord(x, z, y);
            aRecord.setColor(c);
            aRecord.setId(id);
            return aRecord;
        }
        return null;
    }

    public static int fromByteArray(Byte[] bytes) {
        // Big-endian decoding: bytes 00 00 04 D2 give 1234. Masking the lower bytes stops sign
        // extension, and the top byte keeps the sign.
        return (bytes[0] << 24)
             | ((bytes[1] & 0xFF) << 16)
             | ((bytes[2] & 0xFF) << 8)
             |  (bytes[3] & 0xFF);
    }
}
