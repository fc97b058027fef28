/*
 * Payload for a POINTER block: the 32-bit byte address of another block, plus the block type
 * expected there. PointTo sets the address from a target node's payload. SerializePayload reads
 * the same pair from the stream, address first and then type.
 */
using JetBrains.Annotations;
using ViSuSerializing;
using static RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
    public class PointerMslPayload : MslPayload
    {
        private BlockType m_eBlock;
        private int m_iByteAddress;

        public PointerMslPayload(BlockType eBlock, int iByteAddress) : this(eBlock, iByteAddress, 0, 0)
        {
        }

        /// <summary>
        /// A default pointer has an UNDEFINED target and address -1.
        /// </summary>
        public PointerMslPayload() : this(BlockType.UNDEFINED)
        {
        }

        public PointerMslPayload(BlockType eBlock) : this(eBlock, -1)
        {
        }

        public PointerMslPayload(BlockType eBlock, int iByteAddress, long iMin, long iMax) : base(iMin, iMax)
        {
            this.m_eBlock = eBlock;
            this.m_iByteAddress = iByteAddress; // -1 means unknown address!
        }

        public PointerMslPayload([System.Diagnostics.CodeAnalysis.NotNull] PointerMslPayload pSrc) : base(pSrc)
        {
            m_eBlock = pSrc.m_eBlock;
            m_iByteAddress = pSrc.m_iByteAddress;
        }

        protected override MslPayload CloneSelf()
        {
            return new PointerMslPayload(this);
        }

        public override BlockType GetBlockType()
        {
            return BlockType.POINTER;
        }

        public int GetByteAddress()
        {
            return m_iByteAddress;
        }

        public void SetByteAddress(int iByteAddress)
        {
            m_iByteAddress = iByteAddress;
        }

        private bool PointTo([CanBeNull] MslPayload pl)
        {
            if (pl == null) return false;

            // Stores the target's block start, not its payload start: a payload at 106 gives
            // address 100. The long offset is narrowed to int to match the 32-bit field in the
            // stream.
            m_iByteAddress = (int)pl.GetByteStartBlock();
            return true;
        }

        public bool PointTo([CanBeNull] MslNode node)
        {
            if (node == null) return false;

            // A node without a payload passes null on, which yields false.
            return PointTo(node.GetPayload());
        }

        protected override bool SerializePayload(BinaryReaderFromJava dis)
        {
            if (!base.SerializePayload(dis)) return false;

            // The address comes before the type in the stream.
            m_iByteAddress = dis.ReadInt32();
            m_eBlock = ReadType(dis);
            return true;
        }

        public override string ToString()
        {
            return base.ToString() + " Target={" + m_eBlock + ", " + m_iByteAddress + "}";
        }
    }
}
