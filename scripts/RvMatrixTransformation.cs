using System;
using UnityEngine;
using ViSuSerializing;

/// <summary>
/// The 4x4 transformation of the survey files: sixteen doubles, row by row. A skipped matrix is
/// still read so that the stream stays aligned with the next field.
/// </summary>
public static class RvMatrixTransformation
{
    public static Matrix4x4 readBinary(BinaryReaderFromJava dis, string versionId, string format, bool bSkip)
    {
        Matrix4x4 matrix = new Matrix4x4();
        for (int row = 0; row < 4; row++)
            for (int column = 0; column < 4; column++)
                matrix[row, column] = (float)dis.ReadDouble();
        return bSkip ? Matrix4x4.identity : matrix;
    }

    public static int writeBinary(Matrix4x4 matrix, RvBinaryWriterToJava w, string version, string format)
    {
        int written = 0;
        for (int row = 0; row < 4; row++)
            for (int column = 0; column < 4; column++)
                written += w.Write((double)matrix[row, column]);
        return written;
    }

    /// <summary>
    /// A direction given as (longitude, latitude) in radians, on the unit sphere of the survey
    /// frame (Z up): longitude 0 and latitude 0 is +X, latitude π/2 is +Z.
    /// </summary>
    public static Vector3 sphericalCoordinatesToCartesianCordinatesOnUnitSphere(Vector2 longitudeLatitude)
    {
        double longitude = longitudeLatitude.x;
        double latitude = longitudeLatitude.y;
        return new Vector3((float)(Math.Cos(latitude) * Math.Cos(longitude)),
                           (float)(Math.Cos(latitude) * Math.Sin(longitude)),
                           (float)Math.Sin(latitude));
    }
}
