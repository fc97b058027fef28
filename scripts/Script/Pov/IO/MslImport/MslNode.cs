/*
 * Wraps payloads decoded from an MSL block stream in tree nodes and searches that tree by block
 * type. SerializeNew reads a block header (a type, then an Int32 byte length), builds the matching
 * payload through CreateBlank, attaches it to this node and lets it read its own bytes, then
 * checks the byte count against the header. Node and payload point at each other: SetPayload calls
 * SetNodeContainer, so a payload belongs to at most one node at a time. MslSource uses
 * FindRawImagesUnderFirstHeavyNode to collect the embedded image leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using ViSuSerializing;
using static RvSpatialIndexingPointGroupFormat.RvBlockType;
using Object = UnityEngine.Object;

namespace Script.Pov.IO.MslImport
{
    public class MslNode : MslTreeNode<MslPayload>
    {
        public MslNode([CanBeNull] MslNode parent, [CanBeNull] MslPayload payload) : base(parent)
        {
            SetPayload(payload);
        }

        public MslNode(MslNode parent) : this(parent, null)
        {
        }

        public MslNode() : this(null, null)
        {
        }

        public BlockType GetBlockType()
        {
            // A node without a payload reports UNDEFINED, so block-type searches pass over it
            // instead of throwing.
            if (!HasPayload()) return BlockType.UNDEFINED;

            return GetPayload().GetBlockType();
        }

        public bool HasPayload()
        {
            return GetPayload() != null;
        }

        public sealed override bool SetPayload([CanBeNull] MslPayload payload)
        {
            // Returns false for a null payload even after the base call accepted it; a non-null
            // payload is detached by SetNodeContainer from any previous node and linked to this
            // one.
            if (!base.SetPayload(payload)) return false;

            return payload != null && payload.SetNodeContainer(this);
        }

        public override MslPayload GetRootPayload()
        {
            // The cast throws InvalidCastException if the root holds any other payload type.
            return (RootMslPayload)base.GetRootPayload();
        }

        public override IMslTreeNode<MslPayload> GetParent()
        {
            return (MslNode)base.GetParent();
        }

        [CanBeNull]
        public MslNode FindAncestor(BlockType eBlock)
        {
            // Starts at the parent, so this node's own block type is never matched; the climb
            // stops at the root, whose parent is null.
            for (var p = (MslNode)GetParent(); p != null; p = (MslNode)p.GetParent())
                if (p.GetBlockType() == eBlock)
                    return p;

            return null;
        }

        public MslNode FindFirst(BlockType eBlock, SearchStyle eWalk, IMslTreeNode<MslPayload> currentNode)
        {
            // The search starts at currentNode, not at this node, and a match there is returned
            // before any child is checked; with DFS each child's subtree is searched fully, in
            // list order, before the next child.
            if (currentNode == null) return null;

            if (((MslNode)currentNode).GetBlockType() == eBlock) return (MslNode)currentNode;

            foreach (var child in currentNode.ChildrenStream())
                if (eWalk == SearchStyle.DFS)
                {
                    var found = FindFirst(eBlock, eWalk, child);
                    if (found != null) return found;
                }

            return null;
        }

        public List<IMslTreeNode<MslPayload>> FindAll(BlockType eBlock, bool bRecursive)
        {
            return FindAll(node => ((MslNode)node).GetBlockType() == eBlock, bRecursive);
        }

        /// <summary>
        /// Two breadth-first passes: the outer queue walks from root to the first ALLNODE_DATA
        /// node, and only that node's subtree is searched. Inside it, RAW_IMAGE nodes without
        /// children are collected and every other node is expanded. Example: root with children TOC
        /// and ALLNODE_DATA, whose children are RAW_IMAGE a and a VIEW holding RAW_IMAGE b, gives
        /// [a, b]. When no ALLNODE_DATA node exists the result is null, not an empty list.
        /// </summary>
        public static List<IMslTreeNode<MslPayload>> FindRawImagesUnderFirstHeavyNode(MslNode root)
        {
            var queue = new Queue<IMslTreeNode<MslPayload>>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();

                if (((MslNode)current).GetBlockType() == BlockType.ALLNODE_DATA)
                {
                    var result = new List<IMslTreeNode<MslPayload>>();

                    var innerQueue = new Queue<IMslTreeNode<MslPayload>>();
                    innerQueue.Enqueue(current);

                    while (innerQueue.Count > 0)
                    {
                        var node = innerQueue.Dequeue();

                        if (((MslNode)node).GetBlockType() == BlockType.RAW_IMAGE && !node.HasChildren())
                            result.Add(node);
                        else
                            foreach (var child in node.ChildrenStream().ToList())
                                innerQueue.Enqueue(child);
                    }

                    return result;
                }

                foreach (var child in current.ChildrenStream().ToList())
                    queue.Enqueue(child);
            }

            return null;
        }

        public MslPayload CreateBlank(BlockType eType)
        {
            var pl = GetPayload();

            switch (eType)
            {
                case BlockType.ROOT:
                    // The new root payload is built from the tree's current root payload, so
                    // GetRootPayload must succeed here.
                    return new RootMslPayload((RootMslPayload)GetRootPayload());

                case BlockType.TOC:
                    return new TocMslPayload();

                case BlockType.META_DATA:
                    return new MetaDataMslPayload();


                case BlockType.LOCATOR:
                    // LOCATOR blocks get a fresh PackMslPayload each time, because GetOrCreatePack
                    // never reuses one.
                    return GetOrCreatePack();

                case BlockType.ALLNODE_DATA:
                    return new HeavyMslPayload();

                case BlockType.RAW_FILE:
                    // With no file and start 0 the range is 0-0; SerializeNew sets the real range
                    // later.
                    return new RawFilePayload(null, 0);

                case BlockType.RAW_IMAGE:
                    return new ImageResourcePayload();

                case BlockType.POINTER:
                    return new PointerMslPayload();

                case BlockType.VERSION:
                case BlockType.VERSION_SOFTWARE:
                case BlockType.NAME:
                case BlockType.LOC_TYPE:
                case BlockType.LOC_SOURCE:
                case BlockType.PRODUCER_NAME:
                    return new ProviderMslPayload<string>.StringMslPayload(eType, 0, 0);

                case BlockType.DATE_CREATED:
                case BlockType.DATE_SURVEY:
                case BlockType.DATE_MODIFIED:
                    return new ProviderMslPayload<long>.DateMslPayload(eType, 0, 0);

                case BlockType.VIEW:
                    return new PanoViewMslPayload();

                // Unknown types yield null, which SerializeNew treats as a block it cannot build.
                default:
                    Debug.LogError("Cannot convert block " + eType + " to property.");
                    return null;
            }
        }

        [NotNull]
        public MslPayload GetOrCreatePack()
        {
            return new PackMslPayload(0, 0);
        }

        protected override IMslTreeNode<MslPayload> CreateFrom(MslPayload payload)
        {
            // A payload that already sits in a node is returned with that node, so it never ends
            // up in two nodes; otherwise a new blank node of this class takes it.
            if (payload == null) return null;

            var n = payload.GetNodeMsl();
            if (n != null) return n;

            n = (MslNode)CloneBlank();
            n.SetPayload(payload);
            return n;
        }

        public static MslNode CreateBlank()
        {
            return new MslNode();
        }

        protected override MslTreeNode<MslPayload> CloneBlank()
        {
            return CreateBlank();
        }

        protected override MslPayload SerializeNew(BinaryReaderFromJava dis)
        {
            // Block header layout: the type comes first, then the Int32 byte length of the payload
            // that follows.
            var eNewBlock = ReadType(dis);
            var iLength = dis.ReadInt32();
            // Type value 0 is not a block this code can build, so its bytes are skipped to keep
            // the stream aligned for the next block.
            if (eNewBlock == 0)
            {
                dis.Skip(iLength);
                Debug.LogError("Could not skip unrecognized block ID with byte length of " + iLength);
                return null;
            }

            var pl = CreateBlank(eNewBlock);
            if (pl == null)
            {
                Debug.LogError("Could not instantiate block ID");
                return null;
            }

            // The payload is attached before it reads because reads such as RawFilePayload's call
            // IsLight, which looks at this node's ancestors; a detached payload always counts as
            // light.
            SetPayload(pl);
            pl.SerializeNew(dis);
            // The payload range runs from the stream position before the read to the one after it,
            // so it must match the header length exactly; for example, length 12 read from 100 to
            // 112 passes, but stopping at 110 throws.
            if (pl.GetRangePayload().size() != iLength)
                throw new IOException(string.Format("Block {0} read {1} bytes but was expected to read {2} bytes!",
                    eNewBlock, pl.GetRangePayload().size(), iLength));

            return pl;
        }

        public override RvUtil.Result AddChild(MslPayload pEntry, int index)
        {
            // Uses the payload's own node when it has one, otherwise wraps the payload through
            // CreateFrom, then adds that node at index.
            var n = pEntry.GetNodeMsl();
            if (n == null)
                n = (MslNode)CreateFrom(pEntry);
            return AddChild(n, index);
        }
    }
}
