using UnityEngine;

namespace Script
{
    /// <summary>
    /// Reads a transformation matrix back into its translation, rotation and scale.
    /// </summary>
    public static class MatrixExtensions
    {
        public static Vector3 ExtractPosition(this Matrix4x4 matrix) => matrix.GetPosition();

        public static Quaternion ExtractRotation(this Matrix4x4 matrix) => matrix.rotation;

        public static Vector3 ExtractScale(this Matrix4x4 matrix) => matrix.lossyScale;
    }
}
