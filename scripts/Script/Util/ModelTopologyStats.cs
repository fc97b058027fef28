/*
 * Marked serializable so Unity can store and show its public int fields. Counts only grow, through
 * one CheckForTopology call per item made by outside code, and nothing here resets them, so a
 * caller wanting fresh totals needs a new instance or must zero the fields itself. The ==, != and
 * bool operators all rest on reference identity, so they serve as null tests and never compare the
 * counter values.
 */
using Script._3DModelDisplay;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Script.Util
{
    /// <summary>
    /// Per-kind counters for model items, shown read-only in the inspector. Each CheckForTopology
    /// call adds one to at most one counter.
    /// </summary>
    [System.Serializable]
    public class ModelTopologyStats
    {
        /// <summary>
        /// NbOfGroups and NbOfItems are never changed by this class.
        /// </summary>
        [ReadOnly]
        public int NbOfGroups;

        /// <summary>
        /// Like NbOfGroups, this is filled from outside. Nothing keeps it equal to the sum of the
        /// per-type counters below, so the two can differ.
        /// </summary>
        [ReadOnly]
        public int NbOfItems;

        /// <summary>
        /// Each per-type counter is raised only by its own case in CheckForTopology. A new item
        /// type needs both a field here and a case there, or it goes uncounted.
        /// </summary>
        [ReadOnly]
        public int NbCircularTorusItem;
        [ReadOnly]
        public int NbClashElement;
        [ReadOnly]
        public int NbCoupleRailItem;
        [ReadOnly]
        public int NbAnnotation3DItem;
        [ReadOnly]
        public int NbDishItem;
        [ReadOnly]
        public int NbHoleItem;
        [ReadOnly]
        public int NbElementGcItem;
        [ReadOnly]
        public int NbGenericConeItem;
        [ReadOnly]
        public int NbPlatineAncrageItem;
        [ReadOnly]
        public int NbPhotoItem;
        [ReadOnly]
        public int NbPointCloudItem;
        [ReadOnly]
        public int NbPointCloudLineTopViewItem;
        [ReadOnly]
        public int NbPointCloudSphereItem;
        [ReadOnly]
        public int NbPointCloudTopViewItem;
        [ReadOnly]
        public int NbPointCloudBaseItem;
        [ReadOnly]
        public int NbPointItem;
        [ReadOnly]
        public int NbPortionSphereItem;
        [ReadOnly]
        public int NbPyramidItem;
        [ReadOnly]
        public int NbRectangularTorusItem;
        [ReadOnly]
        public int NbSnapshotItem;
        [ReadOnly]
        public int NbTextAreaItem;
        [ReadOnly]
        public int NbTrackTemplateItem;
        /// <summary>
        /// Increased by the RvDENotImplementedItem case, which the switch tests only after the tube
        /// and extruded-polygon cases.
        /// </summary>
        [ReadOnly]
        public int NbDeNotImplementedItem;
        [ReadOnly]
        public int NbGenericBoxItem;
        [ReadOnly]
        public int NbGenericCylinderItem;
        [ReadOnly]
        public int NbGenericExtrudedPolygonItem;
        [ReadOnly]
        public int NbGenericTubeItem;
        [ReadOnly]
        public int NbLineItem;
        [ReadOnly]
        public int NbMeshItem;
        [ReadOnly]
        public int NbRfItem;
        [ReadOnly]
        public int NbSphereItem;

        /// <summary>
        /// The switch takes the first case that matches. If one item type derives from another, the
        /// derived case must come before its base case, or it is counted under the base. Null and
        /// items of unlisted types change nothing.
        /// </summary>
        public void CheckForTopology(RvDEItem item)
        {
            // Each case is a type pattern with a discard, so it tests the runtime type without
            // binding a variable. An RvPhotoItem, for example, raises NbPhotoItem by one and
            // leaves every other field as it was. Type patterns never match null, which is why
            // null falls through.
            switch (item)
            {
                case RvCircularTorusItem _:
                    NbCircularTorusItem++;
                    break;
                case RvClashElement _:
                    NbClashElement++;
                    break;
                case RvCoupleRailItem _:
                    NbCoupleRailItem++;
                    break;
                case RvAnnotation3DItem _:
                    NbAnnotation3DItem++;
                    break;
                case RvDishItem _:
                    NbDishItem++;
                    break;
                case RvHoleItem _:
                    NbHoleItem++;
                    break;
                case RvPlatineAncrageItem _:
                    NbPlatineAncrageItem++;
                    break;
                case RvElementGCItem _:
                    NbElementGcItem++;
                    break;
                case RvGenericConeItem _:
                    NbGenericConeItem++;
                    break;
                case RvPhotoItem _:
                    NbPhotoItem++;
                    break;
                // The point-cloud cases are ordered with RvPointCloudBaseItem last. If any of the
                // four types above it derives from it, that order is what keeps those items out of
                // NbPointCloudBaseItem; moving that case up would change the counts.
                case RvPointCloudItem _:
                    NbPointCloudItem++;
                    break;
                case RvPointCloudLineTopViewItem _:
                    NbPointCloudLineTopViewItem++;
                    break;
                case RvPointCloudSphereItem _:
                    NbPointCloudSphereItem++;
                    break;
                case RvPointCloudTopViewItem _:
                    NbPointCloudTopViewItem++;
                    break;
                case RvPointCloudBaseItem _:
                    NbPointCloudBaseItem++;
                    break;
                case RvPointItem _:
                    NbPointItem++;
                    break;
                case RvPortionSphereItem _:
                    NbPortionSphereItem++;
                    break;
                case RvPyramidItem _:
                    NbPyramidItem++;
                    break;
                case RvRectangularTorusItem _:
                    NbRectangularTorusItem++;
                    break;
                case RvSnapshotItem _:
                    NbSnapshotItem++;
                    break;
                case RvTextAreaItem _:
                    NbTextAreaItem++;
                    break;
                case RvTrackTemplateItem _:
                    NbTrackTemplateItem++;
                    break;
                case RvGenericExtrudedPolygonItem _:
                    NbGenericExtrudedPolygonItem++;
                    break;
                case RvGenericTubeItem _:
                    NbGenericTubeItem++;
                    break;
                case RvDENotImplementedItem _:
                    NbDeNotImplementedItem++;
                    break;
                case RvGenericBoxItem _:
                    NbGenericBoxItem++;
                    break;
                case RvGenericCylinderItem _:
                    NbGenericCylinderItem++;
                    break;
                case RvLineItem _:
                    NbLineItem++;
                    break;
                case RvMeshItem _:
                    NbMeshItem++;
                    break;
                case RvRFItem _:
                    NbRfItem++;
                    break;
                case RvSphereItem _:
                    NbSphereItem++;
                    break;
            }
        }

        /// <summary>
        /// Equals is not overridden, so two instances compare equal only when they are the same
        /// object.
        /// </summary>
        public static bool operator ==(ModelTopologyStats class1, ModelTopologyStats class2)
        {
            // The "is null" test checks the reference directly, where == would call this operator
            // again and recurse.
            if (class1 is null)
                return class2 is null;

            // Here class1 is known to be non-null. The inherited Equals compares references, so a
            // null class2 gives false, and two separate instances with identical counts are still
            // unequal.
            return class1.Equals(class2);
        }
        
        public static bool operator !=(ModelTopologyStats class1, ModelTopologyStats class2) {
            // Defined as the negation of ==, so the two can never disagree, including when both
            // sides are null: that case gives false.
            return !(class1 == class2);
        }

        /// <summary>
        /// Lets "if (stats)" be written. This is true for any non-null instance, even when all
        /// counts are zero.
        /// </summary>
        public static implicit operator bool(ModelTopologyStats myClass)
        {
            // This uses the != defined above, which ends in the "is null" test, so converting to
            // bool triggers no further recursion. A null reference converts to false.
            return myClass != null;
        }
    }
}
