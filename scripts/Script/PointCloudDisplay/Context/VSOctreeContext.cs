/*
 * Pairs a VSOctree with a name, scoring state and an optional region that limits which nodes are
 * visited. VSOctreeContextNode wraps each octree node together with this context, so traversal and
 * meshing can consult the region. Walk starts at the smallest node that embeds a volume region,
 * otherwise at the root.
 */
using System;
using Script.General.Managers;
using Nova;
using Object = System.Object;

namespace Script.PointCloudDisplay.Context
{
    public class VSOctreeContext
    {
        private readonly VSOctree m_octree;
        public string Name;
        public ScoringContext ScoringContext;

        public VSOctree GetOctree()
        {
            return m_octree;
        }

        /// <summary>
        /// Starts as the Everything region. After Clear it is null, HasRegion turns false and every
        /// node counts as included.
        /// </summary>
        private IRvRegion m_region = IRvRegion.Everything;
        public bool HasRegion => m_region != null;

        public IRvRegion GetRegion()
        {
            return m_region;
        }
        
        public void SetRegion(IRvRegion region)
        {
            m_region = region;
        }

        public VSOctreeContext(VSOctree octree)
        {
            m_octree = octree;
        }

        public int GetGridSize()
        {
            return m_octree.getGridSize();
        }

        public int DepthMax => m_octree.DepthMax;

        public VSOctreeContextNode GetRoot()
        {
            return new VSOctreeContextNode(this, m_octree.GetRoot());
        }

        public void SetVSPointCloudManager(PointCloudManager vSPointCloudManager)
        {
            m_octree.SetVSPointCloudManager(vSPointCloudManager);
        }

        public void ReleaseAllResources()
        {
            m_octree.ReleaseAllResources();
        }

        public void Walk(Func<VSOctreeContextNode, bool> func)
        {
            GetStartNode().Walk(func);
        }
        
        /// <summary>
        /// Nodes that only partly overlap the region count as included; only an Excluded result
        /// rejects a node.
        /// </summary>
        public bool IsNodeIncludedInMyRegion(VSOctreeNode node)
        {
            // Empty access, default to everything
            if (m_region == null || node == null) return true;
            // The node is included if we do not exclude it
            return m_region.Contains(node.GetBoundingBox()) != IntersectState.Excluded;
        }
        

        /// <summary>
        /// Drops the region entirely rather than restoring Everything, and resets the scoring state
        /// to its default.
        /// </summary>
        public void Clear()
        {
            m_region = null;
            ScoringContext = default;
        }

        private VSOctreeContextNode GetStartNode()
        {
            // For a volume, the walk skips the nodes between the root and the first node that
            // fully contains the volume's box; any other region type starts at the root.
            if (m_region is RvVolume vol)
            {
                return new VSOctreeContextNode(this, 
                    VSOctreeNode.GetSmallestEmbeddingNode(vol.GetBoundingBox(), m_octree.GetRoot()));
            }
            return GetRoot();
        }
    }
}
