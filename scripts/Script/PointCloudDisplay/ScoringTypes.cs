/*
 * Inputs for scoring. ScoringFields bundles manager settings, the cubed octree grid size,
 * per-depth weights and scratch buffers. ScorableNodeData copies one octree node's centre, half
 * side, depth, granularity and point count, and adds sphere and bounding-box helpers.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Script.PointCloudDisplay.Context;
using Script.General.Managers;
using UnityEngine;

namespace Script.PointCloudDisplay
{
    public struct ScoringFields
    {
        internal int gridSize3D;
        internal PointCloudManager.Parameters settings;
        internal ProfileHelper prof;
        [NotNull]
        internal RvBox visitor;
        [NotNull]
        internal Vector3[] cornerBuffer;

        internal double[] depthMultiplier;

        public ScoringFields(PointCloudManager manager) : this(manager.Params, manager.MainOctreeContext)
        {
        }

        public ScoringFields(PointCloudManager.Parameters managerParams, VSOctreeContext octree)
        {
            settings = managerParams;
            var gridSize = octree.GetGridSize();
            // Cells per node: a grid size of 4 gives 64.
            gridSize3D = gridSize * gridSize * gridSize;

            var depth = settings.userParams.Depth;
            var staticLevels = settings.staticLevels;

            // Weight per octree level: 1 below staticLevels, and Depth^(level - staticLevels) from
            // there on. With Depth 2 and staticLevels 3, levels 0..3 get 1 and level 5 gets 4.
            depthMultiplier = Enumerable.Range(0, octree.DepthMax + 1).Select(
                     (depth2) => depth2 >= staticLevels
                         ? System.Math.Pow(depth, (depth2 - staticLevels))
                         : 1.0d)
                .ToArray();

            prof = new ProfileHelper("ScoringParams");
            // Scratch objects that callers fill in place, for example through ToBoundingBox.
            visitor = new RvBox();
            cornerBuffer = new Vector3[8];
        }
    }

    public struct ScorableNodeData
    {
        private static readonly float SQRT_3 = Mathf.Sqrt(3);

        public readonly Vector3 boundsCenter;
        internal int descendants;
        internal readonly float halfSide;
        internal readonly int depth;
        internal readonly int points;
        public readonly float granularity;
        public readonly float cellSize;
        /// <summary>
        /// Half of the cube's space diagonal, so this sphere encloses the node. A half side of 1
        /// gives about 1.732.
        /// </summary>
        internal float SphereRadius => halfSide * SQRT_3;

        public ScorableNodeData(VSOctreeContextNode n)
        {
            boundsCenter = MS2Unity(n.GetNode().getBoundingBoxCenter3f());
            depth = n.GetNode().GetDepth();
            halfSide = n.GetNode().GetNodeHalfSideLength();
            granularity = (float)n.GetNode().getNodeGranularity();
            cellSize = granularity * SQRT_3;
            descendants = 0;
            points = (int)n.GetNode().GetNbEigenPoints();
        }

        private static Vector3 MS2Unity(Vector3 pt)
        {
            return new Vector3(pt.x, pt.y, pt.z);
        }

        public bool SphereContains(Vector3 eye)
        {
            eye -= boundsCenter;
            // Strict comparison, so an eye exactly on the sphere counts as outside.
            return eye.sqrMagnitude < SphereRadius * SphereRadius;
        }

        public void ToBoundingBox(RvBox into)
        {
            var d = halfSide * Vector3.one;
            into.SetNoCheck(boundsCenter - d, boundsCenter + d);
        }
    }
}
