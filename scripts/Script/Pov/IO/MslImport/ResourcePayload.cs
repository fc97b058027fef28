/*
 * A raw file payload that can also hold the file's bytes in memory. Its block type is UNDEFINED,
 * so MslNode.GetBlockType also reports UNDEFINED for a node holding one.
 */
using JetBrains.Annotations;
using UnityEngine;
using static RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
    public class ResourcePayload : RawFilePayload
    {
        [CanBeNull] protected byte[] Res;
        [CanBeNull] public virtual byte[] GetResource()
        {
            return Res;
        }

        protected bool SetResource(byte[] res)
        {
            Res = res;
            return true;
        }

        public ResourcePayload([NotNull] ResourcePayload pSrc) : base(pSrc)
        {
            // A copy takes the ranges and file from the base copy but never the byte buffer.
            Res = null;
        }

        protected override MslPayload CloneSelf()
        {
            return new ResourcePayload(this);
        }

        public override BlockType GetBlockType()
        {
            return BlockType.UNDEFINED;
        }

        public ResourcePayload(System.IO.FileInfo file, long iStart, long iEnd) : base(file, iStart, iEnd)
        {
        }
    }
}
