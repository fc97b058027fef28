/*
 * A list entry in the segmentation management menu for one segmentation group. It shows the
 * group's name and keeps an eye icon in step with the group's visibility. It forwards teleport,
 * visibility-toggle and delete requests to the group and to the menu. Initialize must run first,
 * because the other methods read the group and menu it casts from the base class's TargetObject
 * and m_menu. The entry listens to the segmentation item's OnVisibilityChange event and stops
 * listening on delete or destruction.
 */
using Script.AbstractClasses;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Segmentation
{
    public class SegmentationModelVignette : ViewportVignettes
    {
        [SerializeField] private Button m_teleportButton;
        [SerializeField] private Button m_deleteButton;
        [SerializeField] private Button m_eyeButton;

        [SerializeField] private GameObject m_eyeEnabledIcon;
        [SerializeField] private GameObject m_eyeDisabledIcon;

        [SerializeField] private Script.IHM.Scroll.ScrollDisabler m_scrollDisabler;
        
        private SegmentationGroupItemBehaviour m_segmentationModel;
        private SegmentationGestionMenuBehaviour m_segmentationGestionMenu;

        public void Initialize()
        {
            m_segmentationModel = (SegmentationGroupItemBehaviour)TargetObject;
            m_segmentationGestionMenu = (SegmentationGestionMenuBehaviour)m_menu;

            SetLabelName(m_segmentationModel.ImportItem.ItemGroupLinked.Name);
            // The instance held as RefInPool skips the subscription and the icon refresh; every
            // other vignette follows visibility changes.
            if (this != RefInPool)
            {
                m_segmentationModel.SegmentationItem.OnVisibilityChange += RefreshEyeIcons;
                RefreshEyeIcons();
            }
        }
        
        private void OnDestroy()
        {
            // Removing a handler that was never added, as for the pooled instance, leaves the
            // event unchanged.
            m_segmentationModel.SegmentationItem.OnVisibilityChange -= RefreshEyeIcons;
        }

        public override void ConfirmDeleteTarget()
        {
            // Unsubscribed before the manager deletes the vignette, so a later visibility change
            // doesn't call into it.
            m_segmentationModel.SegmentationItem.OnVisibilityChange -= RefreshEyeIcons;
            GlobalManager.Instance.VignetteGestionManager.DeleteSegmentationModelVignette(this);
        }

        public override void SetInteractableButtons(bool areInteractable)
        {
            base.SetInteractableButtons(areInteractable);
            // Unity's bool conversion is false for null or destroyed objects. The buttons are left
            // alone while no group is assigned, and a missing button is skipped.
            if ((bool)m_segmentationModel)
            {
                if ((bool)m_teleportButton)
                {
                    m_teleportButton.interactable = areInteractable;
                }

                if ((bool)m_deleteButton)
                {
                    m_deleteButton.interactable = areInteractable;
                }
                if ((bool)m_eyeButton)
                {
                    m_eyeButton.interactable = areInteractable;
                }
            }
        }

        /// <summary>
        /// Shows or hides the three buttons and adds each one to, or removes it from, the scroll
        /// disabler's list to match.
        /// </summary>
        public void ActivateButtons(bool activate)
        {
            if ((bool)m_teleportButton)
            {
                m_teleportButton.gameObject.SetActive(activate);
                if (activate)
                {
                    m_scrollDisabler.AddButtonToButtonList(m_teleportButton.gameObject);
                }
                else
                {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_teleportButton.gameObject);
                }
            }

            if ((bool)m_deleteButton)
            {
                m_deleteButton.gameObject.SetActive(activate);
                if (activate)
                {
                    m_scrollDisabler.AddButtonToButtonList(m_deleteButton.gameObject);
                }
                else
                {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_deleteButton.gameObject);
                }
            }

            if ((bool)m_eyeButton)
            {
                m_eyeButton.gameObject.SetActive(activate);
                if (activate)
                {
                    m_scrollDisabler.AddButtonToButtonList(m_eyeButton.gameObject);
                }
                else
                {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_eyeButton.gameObject);
                }
            }
        }

        private void RefreshEyeIcons()
        {
            // Unity's overloaded check is true once this component is destroyed while the C#
            // delegate still points at it; the handler then removes itself from the event and
            // stops.
            if (!this)
            {
                print("[Segmentation] Should not be " + this + ", " + m_segmentationModel.SegmentationItem);
                m_segmentationModel.SegmentationItem.OnVisibilityChange -= RefreshEyeIcons;
                return;
            }
            if ((bool)this && (bool)m_segmentationModel)
            {
                // The enabled icon shows when the group is displayed and the disabled icon
                // otherwise, so exactly one of the two is active.
                var visible = m_segmentationModel.GetDisplay();
                m_eyeEnabledIcon.SetActive(visible);
                m_eyeDisabledIcon.SetActive(!visible);
            }
        }
        
        public override void ButtonTeleportToTarget()
        {
            Bounds targetBounds = m_segmentationModel.GetBounds();
            m_segmentationGestionMenu.TeleportTo3dModel(targetBounds, m_segmentationModel.gameObject, m_segmentationModel.ImportItem.ItemGroupLinked.Name, m_segmentationModel.ImportItem.AppState);
        }

        public override void ButtonToggleTargetVisibility()
        {
            // Flips the group's display, then dispatches the change so every subscribed vignette,
            // this one included, refreshes its eye icons through RefreshEyeIcons.
            m_segmentationModel.Display(!m_segmentationModel.GetDisplay());
            m_segmentationModel.SegmentationItem.DispatchVisibilityChange();
        }

        public void RequestDeleteConfirmation()
        {
            m_segmentationGestionMenu.RequestConfirmationDelete(this, m_deleteLocaleID);
        }
    }
}
