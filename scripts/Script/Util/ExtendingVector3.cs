/*
 * Component-wise comparison, NaN/infinity checks and conversions between UnityEngine.Vector3 and
 * System.Numerics.Vector3.
 */
using System;
using System.Numerics;

namespace Script.Util
{
    public static class ExtendingVector3
    {

        /// <summary>
        /// Returns true if at least one value of local is greater or equal to the other
        /// </summary>
        /// <param name="local"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool IsAtLeastOneValueGreaterOrEqual(this UnityEngine.Vector3 local, UnityEngine.Vector3 other) => 
            local.x >= other.x || local.y >= other.y || local.z >= other.z;

        /// <summary>
        /// Every component must pass, e.g. (1,2,3) against (1,0,3) gives true here, while
        /// IsLesserOrEqual gives false because 2 &gt; 0.
        /// </summary>
        public static bool IsGreaterOrEqual(this UnityEngine.Vector3 local, UnityEngine.Vector3 other) =>
            local.x >= other.x && local.y >= other.y && local.z >= other.z;


        public static bool IsLesserOrEqual(this UnityEngine.Vector3 local, UnityEngine.Vector3 other) =>
            local.x <= other.x && local.y <= other.y && local.z <= other.z;

        /// <summary>
        /// NaN is rejected by the IsNaN check; the strict bounds reject ±infinity.
        /// </summary>
        public static bool IsValid(this UnityEngine.Vector3 vec) => 
            !IsNaN(vec) &&
            vec.x > Single.NegativeInfinity && 
            vec.y > Single.NegativeInfinity && 
            vec.z > Single.NegativeInfinity && 
            vec.x < Single.PositiveInfinity && 
            vec.y < Single.PositiveInfinity && 
            vec.z < Single.PositiveInfinity;

        public static bool IsNaN(this UnityEngine.Vector3 vec) => float.IsNaN(vec.x) || float.IsNaN(vec.y) || float.IsNaN(vec.z);

        public static bool IsInfinity(this UnityEngine.Vector3 vec) => float.IsInfinity(vec.x) || float.IsInfinity(vec.y) || float.IsInfinity(vec.z);

        /// <summary>
        /// A null value returns false; a present value gives the same result as the non-nullable
        /// IsValid.
        /// </summary>
        public static bool IsValid(this UnityEngine.Vector3? vec) => vec.HasValue && !vec.Value.IsInfinity() && !vec.Value.IsNaN();

        public static UnityEngine.Vector3 ToUnity(this Vector3 sVector) => new(sVector.X, sVector.Y, sVector.Z);

        public static Vector3 ToSystem(this UnityEngine.Vector3 uVector) => new(uVector.x, uVector.y, uVector.z);
    }
}
