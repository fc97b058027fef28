/*
 * Groups the partial mesh pieces made from one source object and controls them together.
 * Initialize stores the envelope, its type and radius, and the owning segmentation item.
 * CreateSubItemForMesh then spawns one child per mesh, passes those stored values on and keeps the
 * child in a list. Display, GetDisplay and SetVisibilityMode act on every child in that list.
 * Display also reparents the group and asks the owning item to save, so Initialize must run before
 * children are created or shown.
 */
using System.Collections.Generic;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using Script.Interfaces;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Segmentation
{
    public class SegmentationGroupItemBehaviour : MonoBehaviour, IItemVignettable
    {
        private readonly List<SegmentationChildItemBehaviour> m_modelItems = new();
        private Color m_standardColor;
        private bool m_wasInitializedAsSingle = false;
        private SegmentationItemBehaviour.SegmentationEnvelopeType m_segmentationEnvelopeType;
        private float m_radius;
        private GameObject m_envelope;
        
        public GameObject m_subItemPrefab;
        public VsImportItem ImportItem { get; private set; }
        public SegmentationItemBehaviour SegmentationItem { get; private set; }

        public SegmentationModelVignette Vignette;

        public Bounds GetBounds()
        {
            // Needs at least one renderer beneath this object, because the first renderer's bounds
            // seed the union that the rest are added into.
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            Bounds bounds = renderers[0].bounds;

            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }
        
        
        public void Initialize(GameObject envelopeGo, SegmentationItemBehaviour.SegmentationEnvelopeType segmentationEnvelopeType, float radius, SegmentationItemBehaviour segmentationItemBehaviour)
        {
            SegmentationItem = segmentationItemBehaviour;
            m_envelope = envelopeGo;
            m_radius = radius;
            m_segmentationEnvelopeType = segmentationEnvelopeType;
        }

        public SegmentationChildItemBehaviour CreateSubItemForMesh(GameObject sourceObj, Mesh mesh, Material material, bool isFullyContained, Transform mainParent)
        {
            GameObject meshPart = Instantiate(m_subItemPrefab, sourceObj.transform.position, sourceObj.transform.rotation, transform);
            meshPart.name = sourceObj.name + "_partial";
            
            Vector3 childScale = sourceObj.transform.lossyScale;
            Vector3 parentScale = transform.lossyScale;
            // Divides the source's world scale by this group's world scale on each axis, so the
            // piece keeps the source's world size once it is parented here. For example, a source
            // x scale of 2 under a group x scale of 0.5 gives a local x of 4.
            meshPart.transform.localScale = new Vector3( childScale.x * (1/parentScale.x), childScale.y * (1/parentScale.y), childScale.z * (1/parentScale.z));
            
           
            var segChild = meshPart.GetComponent<SegmentationChildItemBehaviour>();
            
            
            // The child gets the envelope, type and radius that Initialize stored, so calling this
            // before Initialize passes default values.
            segChild.Initialize(mesh, material, isFullyContained, mainParent, m_envelope, m_segmentationEnvelopeType, m_radius);

            m_modelItems.Add(segChild);
            return segChild;
        }

        
        

        public void SetImportItem(VsImportItem importItem)
        {
            // Only the first import item assigned is kept, and later calls leave it unchanged.
            if (this.ImportItem != null) return;
            this.ImportItem = importItem;
        }

        public void Display(bool display)
        {
            transform.parent = display ? SegmentationItem.VisibleHolder : SegmentationItem.HiddenHolder;
            
            foreach (var modelItem in m_modelItems)
            {
                modelItem.Display(display);
            }

            var visibility = GlobalManager.Instance.UserManager.CurrentVisibility;
            
            // The current mode is applied again only for Both and HiddenOnly. Other modes keep
            // whatever state the children's Display calls left.
            if (visibility is UserManager.Visibility.Both or UserManager.Visibility.HiddenOnly)
            {
                SetVisibilityMode(visibility);
            }
            
            SegmentationItem.SaveChange();
        }


        public bool GetDisplay()
        {
            // Returns true as soon as any child reports that it is displayed, and false for a
            // group with no children.
            foreach (var modelItem in m_modelItems)
            {
                if (modelItem.GetDisplay())
                    return true;
            }

            return false;
        }

        public void SetVisibilityMode(UserManager.Visibility visibility)
        {
            foreach (var modelItem in m_modelItems)
            {
                modelItem.SetVisibilityMode(visibility);
            }
        }
    }
}
