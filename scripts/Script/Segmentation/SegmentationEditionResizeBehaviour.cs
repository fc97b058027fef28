/*
 * Toggles a rescale gizmo on the envelope of the segmentation item currently selected in the
 * edition menu. Opening spawns the gizmo prefab at the envelope's pose and points it at the
 * envelope. It picks a scale mode from the envelope shape, gives the envelope the gizmo material
 * and disables its collider. It also removes the item's grab, selection and two-hand resize
 * components. Close reverses these steps and destroys the gizmo, and OnDisable calls Close.
 */
using Nova;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interaction.Tools;
using Script.Tools.InfobulleNova;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Segmentation
{
    public class  SegmentationEditionResizeBehaviour : MonoBehaviour
    {
        [SerializeField] GameObject m_chapeauPrefab;
        [SerializeField] SegmentationEditionMenuBehaviour m_menuEdition;
        
        /// <summary>
        /// Flipped by OpenCloseResizeTool; Close forces it to false even when nothing was open.
        /// </summary>
        private bool m_isResizeToolOpened; 
        private AdvancedObjectController m_chapeau;
        private Material m_gizmoMaterial;
        private Material m_originalMaterial;
        private SegmentationItemBehaviour m_segmentationItem;
        private GameObject m_target;

        private void Start()
        {
            // Must run before the first opening, since the envelope's material is swapped for this
            // field's value.
            m_gizmoMaterial = GlobalManager.Instance.GetResources().gizmoMaterial;
        }

        public void OpenCloseResizeTool()
        {
            m_isResizeToolOpened = !m_isResizeToolOpened;
            if (m_isResizeToolOpened)
            {
                m_segmentationItem = m_menuEdition.CurrentSegmentationItem;
                m_target = m_segmentationItem.CurrentEnvelope.gameObject;
                // Parented to this object's root rather than to the envelope, so the gizmo is not
                // a child of the object it rescales.
                m_chapeau = Instantiate(m_chapeauPrefab,m_target.transform.position,m_target.transform.rotation,transform.root)
                    .GetComponent<AdvancedObjectController>();
                m_chapeau.ObjectToScale = m_target.transform;

                // Sphere scales uniformly, cylinder by radius and cube freely; any other envelope
                // type keeps the prefab's mode.
                if (m_segmentationItem.EnvelopeType == SegmentationItemBehaviour.SegmentationEnvelopeType.Sphere)
                    m_chapeau.ForceUniformScale = ObjectController.ScaleType.Uniform;
                else if (m_segmentationItem.EnvelopeType == SegmentationItemBehaviour.SegmentationEnvelopeType.Cylinder)
                    m_chapeau.ForceUniformScale = ObjectController.ScaleType.Radius;
                else if (m_segmentationItem.EnvelopeType == SegmentationItemBehaviour.SegmentationEnvelopeType.Cube)
                    m_chapeau.ForceUniformScale = ObjectController.ScaleType.Free;
                
                m_chapeau.SwitchToRescaleMode();
                
                // Saved so Close can put it back.
                m_originalMaterial = m_target.GetComponent<Renderer>().material;
                m_target.GetComponent<Renderer>().material = m_gizmoMaterial;
                m_target.GetComponent<Collider>().enabled = false;
                
                VSThrowable throwable = m_segmentationItem.GetComponent<VSThrowable>();
                if (throwable)
                {
                    Destroy(throwable);
                }
                DefaultSelectionnable defaultSelectionnable = m_segmentationItem.GetComponent<DefaultSelectionnable>();
                if (defaultSelectionnable)
                {
                    Destroy(defaultSelectionnable);
                }
                ResizableWithUI resizable = m_segmentationItem.GetComponent<ResizableWithUI>();
                if (resizable)
                {
                    Destroy(resizable);
                }
            }
            else
            {
                Close();
            }
        }

        public void Close()
        {
            m_isResizeToolOpened = false;

            // If nothing was opened or the envelope is gone, only the flag is reset and no
            // components are restored.
            if (!m_chapeau || !m_target)
            {
                return;
            }
            m_target.GetComponent<Renderer>().material = m_originalMaterial;
            m_target.GetComponent<Collider>().enabled = true;
            
            if (!m_segmentationItem.GetComponent<DefaultSelectionnable>())
            {
                m_segmentationItem.gameObject.AddComponent<DefaultSelectionnable>();
            }

            VSThrowable throwable = m_segmentationItem.GetComponent<VSThrowable>();
            if (!throwable)
            {
                throwable = m_segmentationItem.gameObject.AddComponent<VSThrowable>();
            }
            if (!m_segmentationItem.GetComponent<ResizableWithUI>())
            {
                m_segmentationItem.gameObject.AddComponent<ResizableWithUI>();
            }
            // Clears the same flag as ResizableWithUI.Start, so the item stays held when the other
            // hand grabs it for two-hand resizing. The pick-up and detach events start out empty.
            throwable.attachmentFlags = throwable.attachmentFlags & (~Hand.AttachmentFlags.DetachFromOtherHand);
            throwable.onPickUp = new HandEvent();
            throwable.onDetachFromHand = new HandEvent();
            Destroy(m_chapeau.gameObject);
            m_chapeau = null;
        }

        private void OnDisable()
        {
            Close();
        }
    }
}
