/*
 * Finiteness checks for UnityEngine.Quaternion and conversions to and from
 * System.Numerics.Quaternion, which is what the unqualified Quaternion means here.
 */
using System;
using System.Numerics;

namespace Script.Util
{
    public static class ExtendingQuaternion
    {

        /// <summary>
        /// The strict comparisons reject ±infinity; NaN also fails, because every comparison with
        /// NaN is false.
        /// </summary>
        public static bool IsValid(this UnityEngine.Quaternion quat) =>
            quat.x > Single.NegativeInfinity &&
            quat.y > Single.NegativeInfinity &&
            quat.z > Single.NegativeInfinity &&
            quat.w > Single.NegativeInfinity &&

            quat.x < Single.PositiveInfinity &&
            quat.y < Single.PositiveInfinity &&
            quat.z < Single.PositiveInfinity &&
            quat.w < Single.PositiveInfinity;

        /// <summary>
        /// A null value returns false; otherwise the checks are the same as the non-nullable
        /// overload.
        /// </summary>
        public static bool IsValid(this UnityEngine.Quaternion? quat) =>
            quat.HasValue &&
            quat.Value.x > Single.NegativeInfinity &&
            quat.Value.y > Single.NegativeInfinity &&
            quat.Value.z > Single.NegativeInfinity &&
            quat.Value.w > Single.NegativeInfinity &&

            quat.Value.x < Single.PositiveInfinity &&
            quat.Value.y < Single.PositiveInfinity &&
            quat.Value.z < Single.PositiveInfinity &&
            quat.Value.w < Single.PositiveInfinity;

        /// <summary>
        /// The components are copied in the same x, y, z, w order in both directions.
        /// </summary>
        public static Quaternion ToSystem(this UnityEngine.Quaternion uQuaternion) =>
            new(uQuaternion.x, uQuaternion.y, uQuaternion.z, uQuaternion.w);

        public static UnityEngine.Quaternion ToUnity(this Quaternion sQuaternion) =>
            new(sQuaternion.X, sQuaternion.Y, sQuaternion.Z, sQuaternion.W);
    }
}
