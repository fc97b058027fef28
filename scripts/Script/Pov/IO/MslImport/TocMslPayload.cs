using JetBrains.Annotations;
using UnityEngine;

namespace Script.Pov.IO.MslImport
{
    /// <summary>
    /// Contains header information about the cloud -> layers, resources, and descriptions.
    /// </summary>
    public class TocMslPayload : MslPayload
    {
        /// <summary>
        /// Both file positions default to zero, the same defaults the root payload uses.
        /// </summary>
        public TocMslPayload() : this(0L, 0L)
        {
        }

        /// <summary>
        /// an easier to read constructor with default construction options
        /// </summary>
        public TocMslPayload(long iMin, long iMax) : base(iMin, iMax)
        {
        }

        public TocMslPayload([CanBeNull] TocMslPayload pSrc) : base(pSrc)
        {
        }

        /// <summary>
        /// Returns a TocMslPayload, so the clone still reports the TOC block type.
        /// </summary>
        protected override MslPayload CloneSelf()
        {
            return new TocMslPayload(this);
        }

        public override RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType GetBlockType()
        {
            return RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.TOC;
        }
    }
}
