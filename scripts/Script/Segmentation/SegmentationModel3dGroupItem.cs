/*
 * Groups the partial meshes cut out of one imported model by a segmentation envelope under a
 * single object. CreateSubItemForMesh spawns one child per mesh under this transform and records
 * it in m_modelItems. Display, GetDisplay and SetVisibilityMode then fan out over that list.
 * Initialize has to run before CreateSubItemForMesh and Display, since they read the stored
 * envelope and the SegmentationItem's holders.
 */
using System.Collections.Generic;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using UnityEngine;
using Script.Interfaces;


namespace Script.Segmentation
{
    public class SegmentationModel3dGroupItem : MonoBehaviour, IItemVignettable
    {
        public VsImportItem ImportItem { get; private set; } 
        public SegmentationItem SegmentationItem { get; private set; }
        
        public SegmentationModelVignette Vignette;
        
        private readonly List<SegmentationModel3dChildItem> m_modelItems = new ();
        
        private Color m_standardColor;
        private bool m_wasInitializedAsSingle;
        private SegmentationEnvelope m_envelope;

        /// Prefabs
        public GameObject m_subItemPrefab;
        
        /// <summary>
        /// Builds one world-space box by starting from the first child Renderer's bounds and
        /// growing it to take in every other child Renderer, so at least one Renderer must exist
        /// under this object.
        /// </summary>
        public Bounds GetBounds()
        {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();

            var bounds = renderers[0].bounds;

            for (var i = 1; i < renderers.Length; i++)
                bounds.Encapsulate(renderers[i].bounds);

            return bounds;
        }

        public void Initialize(SegmentationEnvelope envelope, SegmentationItem segmentationItem)
        {
            SegmentationItem = segmentationItem;
            m_envelope = envelope;
        }

        public SegmentationModel3dChildItem CreateSubItemForMesh(GameObject sourceObj, Mesh mesh, Material material, bool isFullyContained, Transform mainParent)
        {
            var subModelItem = Instantiate(m_subItemPrefab, sourceObj.transform.position,
                sourceObj.transform.rotation, transform);

            subModelItem.name = sourceObj.name + "_partial";
            Vector3 childLossyScale = sourceObj.transform.lossyScale;
            Vector3 parentLossyScale = transform.lossyScale;

            // Divides the source's world scale by this group's world scale on each axis so the
            // child keeps the source's world size; for example, a source scale of 2 under a parent
            // scale of 4 gives a local scale of 0.5.
            subModelItem.transform.localScale = new Vector3(
                childLossyScale.x * (1 / parentLossyScale.x), 
                childLossyScale.y * (1 / parentLossyScale.y), 
                childLossyScale.z * (1 / parentLossyScale.z));
            
            var subMesh = subModelItem.GetComponent<SegmentationModel3dChildItem>();
            subMesh.Initialize(mesh, material, isFullyContained, mainParent, m_envelope);
            m_modelItems.Add(subMesh);
            return subMesh;
        }
        
        /// <summary>
        /// Only the first import item is kept; later calls leave it unchanged.
        /// </summary>
        public void SetImportItem(VsImportItem importItem)
        {
            if (ImportItem != null) return;
            ImportItem = importItem;
        }
        
        public void Display(bool display, bool saveChanges = true)
        {
            // Reparenting moves the whole group between the SegmentationItem's visible and hidden
            // holders before each child's own display state is set.
            transform.parent = display ? SegmentationItem.VisibleHolder : SegmentationItem.HiddenHolder;
            
            // Display mesh
            foreach (var modelChildItem in m_modelItems)
                modelChildItem.Display(display);
            
            // Set visibility mode
            var visibilityMode = GlobalManager.Instance.UserManager.CurrentVisibility;
            // Only the Both and HiddenOnly modes are pushed down to the children here; any other
            // mode leaves them as Display just set them.
            if(visibilityMode == UserManager.Visibility.Both || visibilityMode == UserManager.Visibility.HiddenOnly)
                SetVisibilityMode(visibilityMode);

            if (saveChanges) SegmentationItem.SaveChange();
        }

        /// <summary>
        /// Reports the group as shown as soon as any one child is shown, and returns false when
        /// there are no children.
        /// </summary>
        public bool GetDisplay()
        {
            foreach (var modelChildItem in m_modelItems)
            {
                if (modelChildItem.GetDisplay())
                    return true;
            }

            return false;
        }
        
        public void SetVisibilityMode(UserManager.Visibility visibility)
        {
            foreach (var modelChildItem in m_modelItems)
            {
                modelChildItem.SetVisibilityMode(visibility);
            }
        }
        
        
    }
}
