// Stand-in for Unity.Mathematics.float3 (Unity's math library): a vector of three floats, as working math.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float3(half3 v) : this(v.x, v.y, v.z) { }

        public static float3 operator *(float s, float3 v) => new float3(s * v.x, s * v.y, s * v.z);
        public static float3 operator *(float3 v, float s) => new float3(v.x * s, v.y * s, v.z * s);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);

        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }
}
