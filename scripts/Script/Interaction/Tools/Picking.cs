using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Script.PointCloudDisplay;
using Script.PointCloudDisplay.Context;
using Script.Util;
using UnityEngine;

namespace Script.Interaction.Tools
{
    public class Picking
    {
        const bool PRINT_TIMINGS = false;
        
        /// <summary>
        /// Returns a point two units along the HMD forward axis, projected onto the pick ray, so
        /// the result always lies on the ray.
        /// </summary>
        public static async Task<Vector3> PickPoint3D_DUM(Vector3 origin, Vector3 direction, PickingMask pickMask, Transform hmdTransformDUM)
        {
            //pickRay uvector - octreeworld
            Vector3 pickedRayProjectedPoint3D = Vector3.Project(hmdTransformDUM.position + (hmdTransformDUM.forward * 2.0f) - origin, direction) + origin;
            // .... DEBUG ....
            if (pickMask.Mask == Int32.MaxValue || (pickMask.Mask & 2) == pickMask.Mask)
            {
                Debug.DrawLine(origin, pickedRayProjectedPoint3D, Color.yellow);
            }
            return pickedRayProjectedPoint3D;
        }
        
        /// <summary>
        /// Returns (point, normal, collider) for the nearest hit among point-cloud nodes and 3D
        /// models, or negative infinity vectors and a null collider when nothing is hit or an
        /// exception occurs.
        /// </summary>
        public static async Task<(Vector3 bottom, Vector3 normal, Collider collider)> GetPickedPoint(Vector3 origin, Vector3 direction, PickingMask pickMask, float maxDistance, 
            double pointCloudPickingPlanarDistanceThresholdAtOneMeter = 1.0f / 100.0f, double pickRayNodeTinySizeLimit = 1.0f / 5.0f, int pointCloudPickingGranularityFastSearch = 5)
        {
            var t0 = Time.realtimeSinceStartup;
            // RaycastAll returns hits in no guaranteed order, which is why both groups are sorted
            // by distance below.
            var raycasts = UnityEngine.Physics.RaycastAll(origin, direction, maxDistance, (int)pickMask.GetMasks());
            var t1 = Time.realtimeSinceStartup;
            try
            {
                //
                // Split Hits Per Types and Sorting Per Distance
                var t2 = Time.realtimeSinceStartup;
                // Any hit whose layer is not a 3D-model layer is treated as an octree node, so the
                // point-cloud path expects a VSOctreeNodeBehaviour on those colliders.
                var hasPointCloudHits = raycasts.ToLookup( HitIsOctreeNode
                );
                var hitsPointcloud = hasPointCloudHits[true].OrderBy(hit => hit.distance).ToList();
                var hits3D = hasPointCloudHits[false].OrderBy((hit) => hit.distance).ToList();
                var t3 = Time.realtimeSinceStartup;
                
                //
                // Procedural Sphere Picking in Octree
                var t4 = Time.realtimeSinceStartup;
                var (pickedRayProjectedPoint1, normalProjectedPoint1, pickedCollider2) = GetPickedPointFromPointCloud(hitsPointcloud, origin, direction, pickRayNodeTinySizeLimit);
                var t5 = Time.realtimeSinceStartup;


                //
                // Closest 3D Models Picking
                var t6 = Time.realtimeSinceStartup;
                var (pickedRayProjectedPoint2, normalProjectedPoint2, pickedCollider1) = GetPickedPointFrom3DModels(hits3D.ToList(), origin);
                var t7 = Time.realtimeSinceStartup;

                
                // An invalid result means that source found nothing; only when both are valid does
                // distance decide.
                if (!pickedRayProjectedPoint1.IsValid() && !pickedRayProjectedPoint2.IsValid())
                {
                    return (Vector3.negativeInfinity, Vector3.negativeInfinity, null);
                }
                
                if (pickedRayProjectedPoint1.IsValid() && !pickedRayProjectedPoint2.IsValid())
                {
                    return (pickedRayProjectedPoint1, normalProjectedPoint1, pickedCollider2);
                }

                if (!pickedRayProjectedPoint1.IsValid() && pickedRayProjectedPoint2.IsValid())
                {
                    return (pickedRayProjectedPoint2, normalProjectedPoint2, pickedCollider1);
                }
                
                var distance = Vector3.Distance(origin, pickedRayProjectedPoint2);
                var distance2 = Vector3.Distance(origin, pickedRayProjectedPoint1);
                // On equal distances the point-cloud result wins.
                if (distance < distance2)
                    return (pickedRayProjectedPoint2, normalProjectedPoint2, pickedCollider1);

               
                return (pickedRayProjectedPoint1, normalProjectedPoint1 ,pickedCollider2);
            }
            catch (Exception e)
            {
                Debug.LogError("PickingError:" + e);
            }

            return (Vector3.negativeInfinity, Vector3.negativeInfinity, null);
        }

        /// <summary>
        /// Uses the same layer set as s_layerMaskValueOf3DModels; adding a model layer there moves
        /// its hits out of the point-cloud path.
        /// </summary>
        private static bool HitIsOctreeNode(RaycastHit hit)
        {
            return !LayerIs3D(hit.collider.gameObject.layer);
        }
        
        private static int s_layerMaskValueOf3DModels = LayerMask.GetMask("3D_Models_Keyplan", "3D_Models_World", "WhiteRoom", "Measures", "Behavior_hovered", "Annotations", "3D_Models_Api");
        
        private static bool LayerIs3D(int hitLayer)
        {
            // Layers : <see cref="LayerIndexes"/> class.
            return (1 << hitLayer & s_layerMaskValueOf3DModels) != 0;
        }

        /// <summary>
        /// Expects hits sorted by ascending distance, so the first entry is the closest model hit.
        /// </summary>
        public static (Vector3, Vector3, Collider) GetPickedPointFrom3DModels(List<RaycastHit> hits, Vector3 origin)
        {
            if (hits.Count == 0)
            {
                return (Vector3.negativeInfinity, Vector3.negativeInfinity, null);
            }

            var hit = hits.First();
            // Returning hit.point (and not ray.getPoint(hit.distance)) is necessary because 3D models can have Skinned Meshes
            return  (hit.point, hit.normal, hit.collider);
        }

        /// <summary>
        /// One depth-indexed array per thread, reused between calls to avoid allocating on every
        /// pick.
        /// </summary>
        private static ThreadLocal<List<(RaycastHit, VSOctreeNodeBehaviour)>[]> s_hashProvider = null;
        private static int s_hashSize = 0;

        /// <summary>
        /// Store raycast hit and VSOctreeNodeBehaviour in a max sized 2D list containing as much containers as Octree depth.
        /// Using list index as their depth
        /// </summary>
        /// <param name="octreeDepth">octree depth, is the max container list size</param>
        /// <returns>raycast hit and VSOctreeNodeBehaviour max sized 2D list containing as much containers as Octree depth</returns>
        private static List<(RaycastHit, VSOctreeNodeBehaviour)>[] ThreadSafeContainer(int octreeDepth)
        {
            // Grows to depth + 1 slots so that index octreeDepth is valid; asking for depth 50
            // gives 51 slots.
            if (s_hashProvider == null || s_hashSize <= octreeDepth)
            {
                s_hashSize = octreeDepth + 1;
                // Replacing the ThreadLocal drops the arrays other threads already hold, and they
                // get new ones at the new size on next access.
                s_hashProvider = new ThreadLocal<List<(RaycastHit, VSOctreeNodeBehaviour)>[]>(() => new List<(RaycastHit, VSOctreeNodeBehaviour)>[s_hashSize]);
            }

            var hash = s_hashProvider.Value;
            foreach (var list in hash)
            {
                // Inner lists are created lazily and may still be null; they are emptied rather
                // than reallocated.
                list?.Clear();
            }

            return hash;
        }

        /// <summary>
        /// Find the 3D position by iterating through the displayed nodes of the cloud.
        /// </summary>
        /// <param name="NodeList">list of raycast hits from point cloud only</param>
        /// <param name="origin">ray origin</param>
        /// <param name="direction">ray direction</param>
        /// <param name="pickRayNodeTinySizeLimit">hit node point granularity (or size) limitation</param>
        /// <returns>tuple of hit point, hit normal and nearest collider</returns>
        public static (Vector3, Vector3, Collider) GetPickedPointFromPointCloud(IEnumerable<RaycastHit> NodeList, Vector3 origin, Vector3 direction, double pickRayNodeTinySizeLimit = 1.0f / 5.0f)
        { 
            // Nodes come back grouped by octree depth, shallowest first, each group in
            // ray-distance order.
            var raycastedNodesByDepth = getRaycastDisplayedNodes(NodeList, pickRayNodeTinySizeLimit);
            (Vector3, Vector3, Collider) nearestPickedPointOnPointCloud = (Vector3.negativeInfinity, Vector3.negativeInfinity, null);
                    
            if (raycastedNodesByDepth == null)
            {
                return nearestPickedPointOnPointCloud;
            }
            
            // Holds the distance of the best point so far; every later search is bounded by it.
            var currentNearestResultInScene = double.PositiveInfinity;
            
            foreach (var allHitsRelativeToItsDepth in raycastedNodesByDepth)
            {
                if (allHitsRelativeToItsDepth != null && allHitsRelativeToItsDepth.Count != 0)
                {
                    foreach (var hit in allHitsRelativeToItsDepth)
                    {
                        var (raycastHit, nodeBhv) = hit;
                        var node = nodeBhv.NodeContext;
                        var cutOff = node.GetNode().getNodeGranularity();
                        
                        // Within a depth the hits are sorted by distance, so once a node starts
                        // beyond the current best plus its granularity, no later node at that
                        // depth can do better.
                        if (raycastHit.distance - cutOff > currentNearestResultInScene)
                            break;
                        var nextResult = nodeBhv.GetHoveredPoint(origin, direction, 
                                currentNearestResultInScene, cutOff, 1);
                        if ( nextResult.IsValid() ) {
                            // Point-cloud picks carry no normal, so negative infinity stands in
                            // for it.
                            nearestPickedPointOnPointCloud = (nextResult, Vector3.negativeInfinity, nodeBhv.Collider);
                            currentNearestResultInScene = Vector3.Distance(origin, nextResult);
                            // Only the first valid point per depth is kept; deeper levels may
                            // still replace it with a closer one.
                            break;
                        }
                    }
                }
            }

            return nearestPickedPointOnPointCloud;
        }

        /// <summary>
        /// Get hit node abd sort them per depth ; n-dim list of n items, n = list index & values = (raycast hit, node)
        /// </summary>
        /// <param name="hits">list of hits to be sorted</param>
        /// <returns>n-dim list of n items, n = list index & values = (raycast hit, node)</returns>
        private static List<(RaycastHit, VSOctreeNodeBehaviour)>[] getRaycastDisplayedNodes(IEnumerable<RaycastHit> hits, double nodeGranularityLimit)
        {
            // Depth 50 is the largest depth index this container can hold; a deeper node would
            // index past the end.
            var raycastResult =
                ThreadSafeContainer(50);
            foreach (var hit in hits)
            {
                var raycastedNodeBeh = hit.collider.GetComponent<VSOctreeNodeBehaviour>();
                var raycastedNode = raycastedNodeBeh.NodeContext;
                // Ignore hits that cannot be helpful at all
                if (raycastedNode.GetNode().getNodeGranularity() > nodeGranularityLimit)
                {
                    continue;
                }

                var nodeDepth = raycastedNode.GetNode().GetDepth();
                if (raycastResult[nodeDepth] == default)
                {
                    raycastResult[nodeDepth] = new List<(RaycastHit, VSOctreeNodeBehaviour)>();
                }
                raycastResult[nodeDepth].Add((hit, raycastedNodeBeh));
            }

            return raycastResult;
        }
        
        
    }
}
