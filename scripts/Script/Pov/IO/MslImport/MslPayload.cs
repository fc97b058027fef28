/*
 * Base for every decoded block payload: it keeps the stream byte range its body was read from and
 * a back-link to the one MslNode that holds it. SerializeNew records the start position, lets the
 * subclass read through SerializePayload, then records the end position. MslNode then compares
 * that range with the length in the block header.
 */
using JetBrains.Annotations;
using UnityEngine;
using ViSuSerializing;
 
using static RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
    public abstract class MslPayload
    {
        protected MslNode m_nodeMsl;

        /// <summary>
        /// Byte range of the payload body in the source stream, not counting the block header in
        /// front of it.
        /// </summary>
        protected RvUtil.LongRange m_rangePayload;
        /// <summary>
        /// Cached result of IsLight; it stays null until the first call made while a node is
        /// attached.
        /// </summary>
        protected bool? m_bLight;

        public MslPayload(long iStart, long iEnd)
        {
            m_rangePayload = new RvUtil.LongRange(iStart, iEnd);
        }

        public MslPayload() : this(0, 0)
        {
        }

        public MslPayload(RvUtil.LongRange rangePayload) : this(rangePayload.min(), rangePayload.max())
        {
        }

        public MslPayload(MslPayload pSrc) : this(pSrc.GetRangePayload())
        {
        }

        protected abstract MslPayload CloneSelf();

        public MslPayload GetClone()
        {
            return CloneSelf();
        }

        public bool SetNodeContainer(MslNode nodeContainer)
        {
            // Detaching from the old node keeps each payload owned by at most one node.
            if (m_nodeMsl != null && !ReferenceEquals(m_nodeMsl, nodeContainer))
                m_nodeMsl.DetachPayload();

            m_nodeMsl = nodeContainer;
            return true;
        }

        public MslNode GetNodeMsl()
        {
            return m_nodeMsl;
        }

        public bool HasNodeMsl()
        {
            return m_nodeMsl != null;
        }

        public MslNode GetNodeMslRoot()
        {
            return !HasNodeMsl() ? null : (MslNode)GetNodeMsl().GetRoot();
        }

        public string GetName()
        {
            return GetBlockType().ToString();
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}-{2} | {3}] ", GetBlockType().ToString(), GetRangePayload().min(),
                GetRangePayload().max(), GetRangePayload().size());
        }

        public long GetByteStartBlock()
        {
            // Steps back over the 6 header bytes in front of the body, 4 of which are the Int32
            // length; a payload starting at 106 belongs to a block starting at 100.
            return m_rangePayload.min() - 4 - 2;
        }

        public RvUtil.LongRange GetRangePayload()
        {
            return m_rangePayload;
        }

        public abstract BlockType GetBlockType();

        public bool IsLight()
        {
            if (!m_bLight.HasValue)
            {
                // Not cached while detached, so the check runs again once a node is attached.
                if (!HasNodeMsl())
                    return true;
                
                // Light means no ALLNODE_DATA ancestor; once cached, moving the node later does
                // not change the answer.
                m_bLight = GetNodeMsl().FindAncestor(BlockType.ALLNODE_DATA) == null;
            }

            return m_bLight.Value;
        }

        public virtual bool SerializeNew(BinaryReaderFromJava dis)
        {
            m_rangePayload.min(dis.Position);
            // A failed subclass read is only logged; the range is still closed and the method
            // returns true.
            if (!SerializePayload(dis)) Debug.LogError("Failed to serialize payload of: " + ToString());

            m_rangePayload.max(dis.Position);
            PostSerializePayload();
            return true;
        }

        protected void PostSerializePayload()
        {
        }

        protected virtual bool SerializePayload(BinaryReaderFromJava dis)
        {
            return true;
        }
    }
}
