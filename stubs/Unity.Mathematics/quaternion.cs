// Stand-in for Unity.Mathematics.quaternion (Unity's math library): a rotation quaternion, as working math.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct quaternion
    {
        /// <summary>
        /// Unity.Mathematics keeps the four components in a single float4 field named value, not in
        /// x, y, z and w fields as here.
        /// </summary>
        public float x, y, z, w;

        public quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
}
