using UnityEngine;

namespace Script.Util
{
    /// <summary>
    /// A mask contains layer n when bit n is set; for layer 3, mask | 8 equals mask.
    /// </summary>
    public static class LayerUtil
    {
        /// <summary>
        /// Returns true if the layer is included in the mask
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static bool Contains(this LayerMask mask, int layer) => mask == (mask | (1 << layer));
    }
}
