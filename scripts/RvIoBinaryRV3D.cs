/*
 * Reads, writes and skips a 3D point as three floats stored in X, Z, Y order; the binary reader
 * and writer send every Vector3 through here, so both sides agree on that order.
 */
using System;
using System.Numerics;

public class RvIoBinaryRV3D
{
    public static Vector3 readCoordinatesBinary(ViSuSerializing.BinaryReaderFromJava dis, string versionId)
    {
        Vector3 v = new();
        try
        {
            v.X = dis.ReadSingle();
            v.Z = dis.ReadSingle();
            v.Y = dis.ReadSingle();
        }
        catch (Exception _)
        {
            // Any read failure, including a stream that ends partway through, gives a vector of
            // negative infinities instead of an exception, and that value is the only sign of
            // failure callers get.
            return new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
        }

        return v;
    }

    public static int writeCoordinatesBinary(ViSuSerializing.RvBinaryWriterToJava w, string version, Vector3 v)
    {
        return writeCoordinatesBinary(w, v);
    }

    public static int writeCoordinatesBinary(ViSuSerializing.RvBinaryWriterToJava w, Vector3 v)
    {
        return w.Write(v.X) + w.Write(v.Z) + w.Write(v.Y);
    }

    public static void skipCoordinatesBinary(ViSuSerializing.BinaryReaderFromJava dis, string versionId)
    {
        try
        {
            dis.ReadSingle();
            dis.ReadSingle();
            dis.ReadSingle();
        }
        catch (Exception _)
        {
        }
    }
}
