/*
 * Scroll-list vignette for one segmented point cloud, wiring teleport, delete and visibility
 * buttons to the segmentation item it wraps. Initialize must run after TargetObject and m_menu are
 * set, since it casts them. It then subscribes to the item's visibility event so the eye icons
 * track the cloud. The toggle flips the item's cloud visibility and dispatches the event, which
 * refreshes every subscribed vignette. Deletion and teleport go through the management menu and
 * GlobalManager's vignette manager.
 */
using Script.AbstractClasses;
using Script.General.Managers;
using Script.IHM.Scroll;
using UnityEngine;
using UnityEngine.UI;


namespace Script.Segmentation
{
    public class SegmentationCloudVignette : ViewportVignettes
    {
        [SerializeField] private Button          m_teleportButton;
        [SerializeField] private Button          m_deleteButton;
        [SerializeField] private Button          m_eyeButton;
        [SerializeField] private GameObject      m_eyeEnabledIcon;
        [SerializeField] private GameObject      m_eyeDisabledIcon;
        [SerializeField] private ScrollDisabler  m_scrollDisabler;

        private SegmentationCloudItem            m_segmentationCloud;
        private SegmentationGestionMenuBehaviour m_segmentationGestionMenu;

        public void Initialize()
        {
            // The casts throw if the target is not a SegmentationCloudItem or the menu is not a
            // SegmentationGestionMenuBehaviour. The wrapped item must carry a
            // SegmentationItemBehaviour, because its event and state are used directly.
            m_segmentationCloud = (SegmentationCloudItem) TargetObject;
            m_segmentationGestionMenu = (SegmentationGestionMenuBehaviour) m_menu;

            // don't do it on "RefInPool" prefab
            if (this != RefInPool) {
                // Any visibility change dispatched by the item now refreshes this vignette's
                // icons, and the icons are set once at once.
                m_segmentationCloud.SegmentationItem.OnVisibilityChange += RefreshEyeIcons;
                RefreshEyeIcons();
            }
        }

        private void OnDestroy() {
            m_segmentationCloud.SegmentationItem.OnVisibilityChange -= RefreshEyeIcons;
        }

        public override void ConfirmDeleteTarget() {
            // Unsubscribes before the manager deletes the vignette, so no later dispatch reaches
            // it.
            m_segmentationCloud.SegmentationItem.OnVisibilityChange -= RefreshEyeIcons;
            GlobalManager.Instance.VignetteGestionManager.DeleteSegmentationCloudVignette(this);
        }

        public override void SetInteractableButtons(bool areInteractable)
        {
            base.SetInteractableButtons(areInteractable);

            if (m_teleportButton != null) {
                m_teleportButton.interactable = areInteractable;
            }

            if (m_deleteButton != null) {
                m_deleteButton.interactable = areInteractable;
            }

            if (m_eyeButton != null) {
                m_eyeButton.interactable = areInteractable;
            }
        }

        /// <summary>
        /// Each present button is shown or hidden, and is added to or removed from the scroll
        /// disabler's list to match.
        /// </summary>
        public void ActivateButtons(bool activate)
        {
            if (m_teleportButton != null) {
                m_teleportButton.gameObject.SetActive(activate);
                
                if (activate) {
                     m_scrollDisabler.AddButtonToButtonList(m_teleportButton.gameObject);   
                }
                else {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_teleportButton.gameObject);
                }
            }

            if (m_deleteButton != null) {
                m_deleteButton.gameObject.SetActive(activate);
                
                if (activate) {
                    m_scrollDisabler.AddButtonToButtonList(m_deleteButton.gameObject);   
                }
                else {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_deleteButton.gameObject);
                }
            }

            if (m_eyeButton != null) {
                m_eyeButton.gameObject.SetActive(activate);       
                if (activate) {
                    m_scrollDisabler.AddButtonToButtonList(m_eyeButton.gameObject);   
                }
                else {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_eyeButton.gameObject);
                }
            }
        }
        
        private void RefreshEyeIcons() {
            // Unity's overloaded equality makes a destroyed vignette compare equal to null; the
            // handler then removes itself from the item's event.
            if (this == null) {
                // This shouldn't happen
                print("[Segmentation] Should not be " + this + ", " + m_segmentationCloud.SegmentationItem);
                m_segmentationCloud.SegmentationItem.OnVisibilityChange -= RefreshEyeIcons;
                return;
            }

            // The eye icons follow whether the cloud holder's main transform is active in the
            // hierarchy. If that transform is missing, the icons keep their last state.
            Transform cloudTransform = m_segmentationCloud.CloudContext.Holder.Main;
            if (cloudTransform) {
                bool isEnabled = cloudTransform.gameObject.activeInHierarchy;
                m_eyeEnabledIcon.SetActive(isEnabled);
                m_eyeDisabledIcon.SetActive(!isEnabled);
            }
        }

        public override void ButtonTeleportToTarget()
        {
            // The teleport target is the world bounds of the current envelope's Renderer, so the
            // envelope needs a Renderer component.
            Bounds envelopeBounds = m_segmentationCloud.SegmentationItem.CurrentEnvelope.GetComponent<Renderer>().bounds;
            m_segmentationGestionMenu.TeleportTo3dModel(envelopeBounds, m_segmentationCloud.SegmentationItem.gameObject, "Cloud", m_segmentationCloud.SegmentationItem.CurrentState);
        }

        public override void ButtonToggleTargetVisibility()
        {
            // Reads and inverts the visibility, then dispatches the change so every vignette
            // subscribed to this item refreshes its icons, this one included.
            bool isVisible = m_segmentationCloud.SegmentationItem.GetCloudVisibility();
            m_segmentationCloud.SegmentationItem.SetCloudVisibility(!isVisible);
            m_segmentationCloud.SegmentationItem.DispatchVisibilityChange();
        }

        public void RequestDeleteConfirmation()
        {
            m_segmentationGestionMenu.RequestConfirmationDelete(this, m_deleteLocaleID);
        }
    }
}
