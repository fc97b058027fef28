/*
 * A value-type handle that pairs one octree node with the context it is seen through, so the same
 * node can be walked, meshed and counted under different regions. Walk and ReduceChildren recurse
 * through the non-null children and build new handles on the fly. FillMesh clips against the
 * context's region before delegating to the node. Equality and hashing cover both the node and the
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Nova;
using UnityEngine;

namespace Script.PointCloudDisplay.Context
{
    public readonly struct VSOctreeContextNode : IEquatable<VSOctreeContextNode>
    {
        private readonly VSOctreeNode m_octreeNode;
        private readonly VSOctreeContext m_octreeContext;

        public VSOctreeContext GetOctreeContext()
        {
            return m_octreeContext;
        }

        public PointCloudScoring Scoring => m_octreeContext.ScoringContext.Scoring;

        public VSOctreeNode GetNode()
        {
            return m_octreeNode;
        }

        /// <summary>
        /// A default(VSOctreeContextNode) has both fields null and reports IsNull; the constructor
        /// never produces such a value because it throws instead.
        /// </summary>
        public bool IsNull => m_octreeContext == null || m_octreeNode == null;

        public RvBox GetBoundingBox()
        {
            return m_octreeNode?.GetBoundingBox();
        }

        public VSOctreeContextNode([NotNull] VSOctreeContext octree, [NotNull] VSOctreeNode node)
        {
            if (octree == null || node == null)
            {
                // Logs before throwing so that the failure also shows in the Unity console.
                Debug.LogError("## Cannot create with a node null");
                throw new ArgumentNullException("Error when constructing node context");
            }

            m_octreeNode = node;
            m_octreeContext = octree;
        }

        /// <summary>
        /// Pre-order depth-first: the region test comes first, then the callback, and a false
        /// return from func prunes this node's whole subtree while its siblings are still visited.
        /// </summary>
        public void Walk(Func<VSOctreeContextNode, bool> func)
        {
            // Node not in the region of interest
            if (!m_octreeContext.IsNodeIncludedInMyRegion(m_octreeNode)) return;
            // We stop walking
            if (!func(this)) return;

            foreach (var child in GetChildren())
            {
                child.Walk(func);
            }
        }
        /// <summary>
        /// Evaluated lazily, building fresh handles on each enumeration. The context is copied into
        /// a local because a lambda inside a struct cannot capture this.
        /// </summary>
        private IEnumerable<VSOctreeContextNode> GetChildren()
        {
            var octreeContext = m_octreeContext;
            return m_octreeNode.GetNonNullChildren().Select(node => new VSOctreeContextNode(octreeContext, node));
        }
        
        public static bool operator ==(VSOctreeContextNode left, VSOctreeContextNode right) => left.Equals(right);
        public static bool operator !=(VSOctreeContextNode left, VSOctreeContextNode right) => !(left == right);

        /// <summary>
        /// Without a region, or inside it, the whole node is meshed unfiltered. An excluded node
        /// returns startIndex unchanged. A partial overlap is filled with the region as point
        /// filter. The reference node defaults to this node.
        /// </summary>
        internal int FillMesh(NodeCreationData d, int startIndex, VSOctreeContextNode? reference, out IntersectState state)
        {
            // When reference is null, the node itself serves as the reference passed to the octree
            // node's FillMesh.
            var referenceNode = reference?.m_octreeNode ?? m_octreeNode;
            // Without a region, state stays Included and no predicate is set, so every point is
            // kept.
            state = IntersectState.Included;
            Predicate<IRvSpatialIndexingRecord> predicate = null;
            if (m_octreeContext.HasRegion)
            {
                var region = m_octreeContext.GetRegion();
                state = region.Contains(GetBoundingBox());
                switch (state)
                {
                    case IntersectState.Excluded:
                        return startIndex;
                    case IntersectState.Partially:
                        predicate = region.AsPredicate();
                        break;
                }
            }

            return m_octreeNode.FillMesh(d, startIndex, referenceNode, predicate);
        }

        /// <summary>
        /// A node rejected by filterFunc returns -1, so in its parent's sum (-1 + 1) it adds
        /// nothing, and its subtree is not visited. Example: a node with two accepted leaf children
        /// and one rejected child gets (0+1)+(0+1)+(-1+1) = 2, the count of accepted descendants.
        /// reduceFunc runs after the children, in bottom-up order. Unlike Walk, this does not apply
        /// the region.
        /// </summary>
        public int ReduceChildren(Func<VSOctreeContextNode, bool> filterFunc, Action<VSOctreeContextNode, int> reduceFunc)
        {
            if (!filterFunc(this))
            {
                return -1;
            }

            var sum = 0;
            foreach (var child in GetChildren())
            {
                sum += child.ReduceChildren(filterFunc, reduceFunc) + 1;
            }
            reduceFunc(this, sum);
            return sum;
        }

        public long GetNbNodePoints()
        {
            // A default handle returns 0 instead of dereferencing a null node.
            if (IsNull) return 0;
            return m_octreeNode.GetNbEigenPoints();
        }

        public override string ToString()
        {
            if (IsNull)
            {
                return "empty context node";
            }

            return $"node '{m_octreeNode.getNodeStringGlobalId()}' in context '{m_octreeContext.Name}'";
        }

        public bool Equals(VSOctreeContextNode other)
        {
            // Applies the types' == operators to both fields, so the same node seen through two
            // contexts gives two unequal handles.
            return m_octreeNode == other.m_octreeNode && m_octreeContext == other.m_octreeContext;
        }

        public override bool Equals(object obj)
        {
            return obj is VSOctreeContextNode other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal handles always share a
            // hash code.
            return HashCode.Combine(m_octreeNode, m_octreeContext);
        }
    }
}
