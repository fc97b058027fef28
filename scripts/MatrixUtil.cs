using UnityEngine;

/// <summary>
/// Helpers on 4x4 transformation matrices: identity, rotation about an axis, linear
/// combinations, validity, normalising the axes, applying a matrix to a Transform, and the
/// change from the z-up data system to the engine's y-up system.
/// </summary>
public static class MatrixUtil
{
    public static Matrix4x4 SpawnIdentity() => Matrix4x4.identity;

    /// <summary> The rotation part of a transformation matrix. </summary>
    public static Quaternion GetRotation(this Matrix4x4 matrix) => matrix.rotation;

    /// <summary> The rotation of angle degrees about the axis. </summary>
    public static Matrix4x4 Rotate(Vector3 axis, float angle) => Matrix4x4.Rotate(Quaternion.AngleAxis(angle, axis));

    /// <summary>
    /// a * A + b * B, term by term on the three upper rows; the bottom row stays (0, 0, 0, 1)
    /// so the result is still a transformation (I - R is applied with MultiplyPoint).
    /// </summary>
    public static Matrix4x4 Add(float a, Matrix4x4 A, float b, Matrix4x4 B)
    {
        var result = Matrix4x4.identity;
        for (int row = 0; row < 3; row++)
            for (int column = 0; column < 4; column++)
                result[row, column] = a * A[row, column] + b * B[row, column];
        return result;
    }

    /// <summary> False when a term is NaN or infinite. </summary>
    public static bool IsValid(Matrix4x4 matrix)
    {
        for (int i = 0; i < 16; i++)
        {
            if (float.IsNaN(matrix[i]) || float.IsInfinity(matrix[i]))
                return false;
        }

        return true;
    }

    /// <summary> The matrix with its three axis columns brought to unit length (scale removed)
    /// and, when orthogonalize is set, made perpendicular; the translation stays. </summary>
    public static Matrix4x4 UnitizeMatrix(Matrix4x4 matrix, bool normalize = true, bool orthogonalize = false)
    {
        Vector3 x = matrix.GetColumn(0), y = matrix.GetColumn(1), z = matrix.GetColumn(2);
        if (orthogonalize)
        {
            y -= Vector3.Project(y, x);
            z -= Vector3.Project(z, x) + Vector3.Project(z, y);
        }

        if (normalize)
        {
            x.Normalize();
            y.Normalize();
            z.Normalize();
        }

        matrix.SetColumn(0, new Vector4(x.x, x.y, x.z, 0f));
        matrix.SetColumn(1, new Vector4(y.x, y.y, y.z, 0f));
        matrix.SetColumn(2, new Vector4(z.x, z.y, z.z, 0f));
        return matrix;
    }

    /// <summary> Gives the Transform the world position and rotation the matrix holds, and its scale. </summary>
    public static void FromMatrix(Transform transform, Matrix4x4 matrix)
    {
        transform.position = matrix.GetPosition();
        transform.rotation = matrix.rotation;
        transform.localScale = matrix.lossyScale;
    }

    /// <summary> From the z-up data system to the engine's y-up one: y and z are swapped. </summary>
    public static Vector3 FromNormalToUnitySystem(Vector3 vector) => new Vector3(vector.x, vector.z, vector.y);
}
