/*
 * Builds a point-cloud segmentation from an envelope's volume and reports when its display is
 * ready. Segmentation first checks that the envelope's colliders touch a non-root node of the main
 * octree context, then creates a segmentation scoring context and stores the envelope pose. Reload
 * instead recreates the context without adding it to scoring, then restores the stored pose. Both
 * paths go through StartCloudSegmentation, which requests a vignette and starts a coroutine that
 * waits for displayed children before invoking OnComplete. m_scoringContext is the state shared by
 * every method and is released by Destroy.
 */
using System.Collections;
using System.Linq;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.PointCloudDisplay;
using Script.PointCloudDisplay.Context;
using UnityEngine;

namespace Script.Segmentation
{
    /// <summary>
    /// Handles segmentation for <see cref="PointCloudPattern3D"/>
    /// </summary>
    public class CloudSegmenter : SegmentationStrategy
    {
        /// <summary>
        /// Fetched from GlobalManager in Awake, so every other method depends on Awake having run
        /// first.
        /// </summary>
        private PointCloudManager m_pointCloudManager;
        private VsDeSegmentationItem SegmentationItemData => m_segmentationItem.VsDeSegmentationItem;
        
        /// <summary>
        /// Holds a value only between a successful Segmentation or Reload and Destroy.
        /// </summary>
        private ScoringContext? m_scoringContext;
        public ScoringContext? ScoringContext => m_scoringContext;
        /// <summary>
        /// Tracks the running check so a new start can stop it and no two checks invoke OnComplete.
        /// </summary>
        private IEnumerator m_cloudCheckCoroutine;

        private void Awake()
        {
            var globalManager = GlobalManager.Instance;
            m_pointCloudManager = globalManager.PointcloudManager;
        }

        /// <summary>
        /// Restore last successful segmentation
        /// </summary>
        public override void Reload()
        {
            // OnStart fires unconditionally here, unlike Segmentation, which fires it only after
            // the collision test passes.
            OnStart?.Invoke(m_segmentationItem);

            var volume = GetVolume();
            // The context is labelled with the item name and is not added to scoring.
            m_scoringContext = m_pointCloudManager.CreateOctreeContextWithoutAddingToScoring(volume, Script.PointCloudDisplay.Context.ScoringContext.ScoringContextType.Segmentation, m_segmentationItem.Name);
            StartCloudSegmentation(true);
        }

        public override bool Segmentation()
        {
            // Without a main octree context there is nothing to collide with, so the attempt fails
            // before any callback fires.
            if(m_pointCloudManager.MainOctreeContext == null)
            {
                return false;
            }

            Transform mainRoot = m_pointCloudManager.MainOctreeContext.ScoringContext.Holder.Main;
            // The main root is forced active while the envelope's colliders are gathered, and its
            // previous state is kept so it can be restored afterwards.
            bool shouldDisable = !mainRoot.gameObject.activeInHierarchy;
            mainRoot.gameObject.SetActive(true);
            var (nodeColliders, colliderAmount) = m_envelope.GetColliders(SegmentationItem.SegmentationDataType.Cloud);
            bool nodesCollided = false;
            // Each non-null collider is mapped to its node context, kept only if it belongs to the
            // Main scoring context, and dropped if it is the root node. One surviving node is
            // enough. An envelope touching only the root's collider yields false.
            if (colliderAmount > 0)
            {
                //If a spatialization node is on the collider then its a valid segmentation
                nodesCollided = nodeColliders.Where(c => c != null)
                    .Select(c => c.GetComponent<VSOctreeNodeBehaviour>().NodeContext)
                    .Where(c => c.GetOctreeContext().ScoringContext.Type == Script.PointCloudDisplay.Context.ScoringContext.ScoringContextType.Main)
                    .Where(c => c.GetNode() != c.GetOctreeContext().GetRoot().GetNode()).ToArray().Length != 0;
            }

            // The restore happens before the early return, so a rejected attempt leaves the
            // hierarchy as it found it and fires neither OnStart nor OnComplete.
            if(shouldDisable)
            {
                mainRoot.gameObject.SetActive(false);
            }

            if(!nodesCollided)
            {
                return false;
            }

            OnStart?.Invoke(m_segmentationItem);

            var volume = GetVolume();
            m_scoringContext = m_pointCloudManager.CreateOctreeContext(volume, Script.PointCloudDisplay.Context.ScoringContext.ScoringContextType.Segmentation);
            SegmentationItemData.SegmentedPosition = transform.position;
            SegmentationItemData.SegmentedRotation = transform.rotation;
            // lossyScale is the representation's world scale, so parent scaling is included in the
            // stored value.
            SegmentationItemData.SegmentedScale = m_envelope.Representation.transform.lossyScale;
            SegmentationItemData.Segmented = 1; //Although unused will invalidate the need for segmentation next fetch

            StartCloudSegmentation(false);
            return true;
        }

        private void StartCloudSegmentation(bool reload)
        {
            // If no context is held, no vignette is requested and OnComplete never fires.
            if (!m_scoringContext.HasValue)
            {
                Debug.LogError("[Segmentation] m_scoringContext should not be null.");
                return;
            }
            
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(
                VignetteGestionManager.TypeVignette.SegmentationCloud, null,
                new SegmentationCloudItem(m_segmentationItem, m_scoringContext.Value));
            // Stops a still-running check from an earlier start, so only one coroutine can invoke
            // OnComplete.
            if (m_cloudCheckCoroutine != null)
            {
                StopCoroutine(m_cloudCheckCoroutine);
            }

            m_cloudCheckCoroutine = CheckCloudSegmentation(reload);
            StartCoroutine(m_cloudCheckCoroutine);
        }

        private IRvRegion GetVolume()
        {
            // Before returning the envelope volume, the first tooltip bound to this item, if any,
            // is deleted.
            var tooltips = FindObjectsOfType<SegmentationTooltip3D>().Where(t => t.SegmentationItem == m_segmentationItem).ToArray();
            if (tooltips.Length != 0)
            {
                tooltips.First().DeleteTooltip();
            }
            
            return m_envelope.GetVolume();
        }

        /// <summary>
        /// Check if the segmentation was successful and invoke OnComplete
        /// </summary>
        /// <returns></returns>
        private IEnumerator CheckCloudSegmentation(bool reload = false)
        {
            // A fresh segmentation, or a reload of a main context, waits until the display holder
            // has at least 2 children (needed = 1). A reload of a non-main context waits for at
            // least 1 child (needed = 0).
            int neededChildren = (!reload || (m_scoringContext.HasValue && m_scoringContext.Value.IsMain)) ? 1 : 0;
            // If Destroy clears the context while waiting, the loop ends and OnComplete still
            // fires.
            while (m_scoringContext.HasValue && m_scoringContext.Value.Holder.DisplayHolderTr.childCount <= neededChildren)
            {
                yield return null;
            }

            if (reload)
            {
                if(m_scoringContext.HasValue)
                {
                    // Main is briefly parented under this transform. Moving this transform to the
                    // stored Position and Rotation then carries the cloud along before Main is
                    // returned to holder.Root.
                    var holder = m_scoringContext.Value.Holder;
                    var mainTransform = holder.Main;
                    mainTransform.parent = transform;
                    transform.position = SegmentationItemData.Position;
                    transform.rotation = SegmentationItemData.Rotation;
                    mainTransform.parent = holder.Root;
                }
            }

            m_cloudCheckCoroutine = null;
            OnComplete?.Invoke(m_segmentationItem);
        }

        public override void Destroy()
        {
            if(m_scoringContext.HasValue)
            {
                m_pointCloudManager.DestroyScoringContext(m_scoringContext.Value);
                m_scoringContext = null;
                return;
            }

            // Reached when no context is held, for example on a second Destroy call.
            Debug.LogError("Already destroyed ?");
        }
    }
}
