/*
 * Drives one list tile for a segmentation item. Initialize binds the tile to the target and menu
 * supplied by the base vignette and subscribes to the item's visibility and display-type events.
 * RefreshInfo, RefreshIcons and RefreshEyeIcons then copy the item's name, data type, display type
 * and visibility onto the child icons. The button handlers pass edit, teleport and visibility
 * requests to the item or to the owning segmentation menu. Initialize must run before any button
 * or refresh call, because every handler reads the cached item and menu. Event subscriptions are
 * dropped on deletion, on destroy, or from inside a handler that finds the tile already destroyed.
 */
using Script.General.Managers;
using Script.IHM.Scroll;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Segmentation
{
    public class SegmentationItemVignette : Script.Vignettes.SelectableViewportVignette
    {
        [SerializeField]
        private Button m_teleportButton;

        [SerializeField]
        private Button m_deleteButton;

        [SerializeField]
        private Button m_editButton;

        [SerializeField]
        private Button m_eyeButton;

        [SerializeField]
        private GameObject m_eyeEnabledIcon;

        [SerializeField]
        private GameObject m_eyeDisabledIcon;

        /// <summary>
        /// Shown for any data type except None; whether it is active also decides where the
        /// display-type icon is placed.
        /// </summary>
        [SerializeField]
        private GameObject m_dataTypeIcon;

        [SerializeField]
        private GameObject m_cloudTypeIcon;

        [SerializeField]
        private GameObject m_model3dTypeIcon;

        [SerializeField]
        private GameObject m_bothTypeIcon;

        /// <summary>
        /// Shown for any display type except None; RefreshIcons moves it sideways depending on the
        /// data-type icon.
        /// </summary>
        [SerializeField]
        private GameObject m_displayTypeIcon;

        [SerializeField]
        private GameObject m_isolationTypeIcon;

        [SerializeField]
        private GameObject m_exclusionTypeIcon;

        /// <summary>
        /// Gets each button that ActivateButtons shows and loses it again when the button is
        /// hidden.
        /// </summary>
        [SerializeField]
        private ScrollDisabler m_scrollDisabler;

        /// <summary>
        /// Cached cast of TargetObject, set in Initialize; every handler depends on it.
        /// </summary>
        private SegmentationItemBehaviour m_segmentationItem;

        private SegmentationGestionMenuBehaviour m_segmentationGestionMenu;

        /// <summary>
        /// Re-reads the item each time the tile becomes active; before Initialize, RefreshInfo
        /// returns at once because no item is bound.
        /// </summary>
        private void OnEnable()
        {
            this.RefreshInfo();
        }

        public void Initialize()
        {
            // Both casts throw InvalidCastException if the base vignette holds a target or menu of
            // another type.
            m_segmentationItem = (SegmentationItemBehaviour) TargetObject;
            m_segmentationGestionMenu = (SegmentationGestionMenuBehaviour) m_menu;

            // The instance held as RefInPool is neither subscribed nor refreshed; every other tile
            // listens to its item, so its icons follow later changes.
            if (this != RefInPool)
            {
                m_segmentationItem.OnVisibilityChange += this.RefreshEyeIcons;
                m_segmentationItem.OnDisplayTypeChange += this.RefreshIcons;

                this.RefreshInfo();
            }
        }

        private void OnDestroy()
        {
            // Unity's null check skips unsubscribing when the item has already been destroyed.
            if (m_segmentationItem)
            {
                m_segmentationItem.OnVisibilityChange -= this.RefreshEyeIcons;
                m_segmentationItem.OnDisplayTypeChange -= this.RefreshIcons;
            }
        }

        #region ButtonFunctions

        public override void ConfirmDeleteTarget()
        {
            // The handlers are detached before the deletion request, so the item no longer calls
            // into this tile afterwards.
            m_segmentationItem.OnVisibilityChange -= this.RefreshEyeIcons;
            m_segmentationItem.OnDisplayTypeChange -= this.RefreshIcons;

            GlobalManager.Instance.VignetteGestionManager.DeleteSegmentationItemVignette(this);
        }

        #endregion

        public override void SetInteractableButtons(bool areInteractable)
        {
            // Base buttons are updated first; the teleport, delete and eye buttons follow only
            // once an item is bound, and the edit button is left unchanged.
            base.SetInteractableButtons(areInteractable);
            
            if (m_segmentationItem != null)
            {
                if (m_teleportButton != null)
                {
                    m_teleportButton.interactable = areInteractable;
                }

                if (m_deleteButton != null)
                {
                    m_deleteButton.interactable = areInteractable;
                }

                if (m_eyeButton != null)
                {
                    m_eyeButton.interactable = areInteractable;
                }
            }
        }

        /// <summary>
        /// Shows or hides the teleport, delete and eye buttons and keeps the scroll disabler's list
        /// in step: shown buttons are added to it and hidden ones removed. The edit button is not
        /// affected.
        /// </summary>
        public void ActivateButtons(bool activate)
        {
            if (m_teleportButton != null)
            {
                m_teleportButton.gameObject.SetActive(activate);

                if (activate)
                {
                    this.m_scrollDisabler.AddButtonToButtonList(m_teleportButton.gameObject);
                }
                else
                {
                    this.m_scrollDisabler.RemoveButtonFomButtonList(m_teleportButton.gameObject);
                }
            }

            if (m_deleteButton != null)
            {
                m_deleteButton.gameObject.SetActive(activate);

                if (activate)
                {
                    this.m_scrollDisabler.AddButtonToButtonList(m_deleteButton.gameObject);
                }
                else
                {
                    this.m_scrollDisabler.RemoveButtonFomButtonList(m_deleteButton.gameObject);
                }
            }

            if (m_eyeButton != null)
            {
                m_eyeButton.gameObject.SetActive(activate);

                if (activate)
                {
                    this.m_scrollDisabler.AddButtonToButtonList(m_eyeButton.gameObject);
                }
                else
                {
                    this.m_scrollDisabler.RemoveButtonFomButtonList(m_eyeButton.gameObject);
                }
            }
        }

        public void RefreshInfo()
        {
            if (!m_segmentationItem)
            {
                return;
            }

            this.SetLabelName(m_segmentationItem.Name);            
            this.RefreshIcons();
        }

        /// <summary>
        /// set active icons according to their segmentation
        /// </summary>
        private void RefreshIcons()
        {
            // A destroyed tile that is still reached through the item's events compares as false
            // in Unity; it then detaches both handlers from the item and returns before touching
            // its icons.
            if (!this)
            {
                print($"[Segmentation] Should not be {this}, {m_segmentationItem}");
                
                m_segmentationItem.OnVisibilityChange -= this.RefreshEyeIcons;
                m_segmentationItem.OnDisplayTypeChange -= this.RefreshIcons;
                
                return;
            }

            // Exactly one of the cloud, 3D model or both icons is active for those data types, and
            // none of them for None; the data icon itself is active for every type except None.
            m_cloudTypeIcon.SetActive(m_segmentationItem.DataType == SegmentationItemBehaviour.SegmentationDataType.Cloud);
            m_model3dTypeIcon.SetActive(m_segmentationItem.DataType == SegmentationItemBehaviour.SegmentationDataType.Model3D);
            m_bothTypeIcon.SetActive(m_segmentationItem.DataType == SegmentationItemBehaviour.SegmentationDataType.Both);
            m_dataTypeIcon.SetActive(m_segmentationItem.DataType != SegmentationItemBehaviour.SegmentationDataType.None);

            // Display type follows the same pattern, with isolation and exclusion icons under a
            // shared display icon.
            m_isolationTypeIcon.SetActive(m_segmentationItem.DisplayType == SegmentationItemBehaviour.SegmentationDisplayType.Isolation);
            m_exclusionTypeIcon.SetActive(m_segmentationItem.DisplayType == SegmentationItemBehaviour.SegmentationDisplayType.Exclusion);
            m_displayTypeIcon.SetActive(m_segmentationItem.DisplayType != SegmentationItemBehaviour.SegmentationDisplayType.None);

            // position du display en fonction du data
            if (m_displayTypeIcon.activeInHierarchy)
            {
                // activeInHierarchy also requires active parents, so nothing moves while the tile
                // is hidden. Example: data type Cloud puts the display icon at x = -115, while
                // data type None puts it at x = -95; y stays the same.
                RectTransform layout = m_displayTypeIcon.GetComponent<RectTransform>();
                layout.anchoredPosition = new Vector3(m_dataTypeIcon.activeInHierarchy ? -115 : -95, layout.anchoredPosition.y);
            }

            // Eye icons are refreshed on every icon refresh, so a single OnDisplayTypeChange
            // updates the whole tile.
            this.RefreshEyeIcons();
        }

        private void RefreshEyeIcons()
        {
            if (!this)
            {
                print($"[Segmentation] Should not be {this}, {this.m_segmentationItem}");
                
                m_segmentationItem.OnVisibilityChange -= this.RefreshEyeIcons;
                m_segmentationItem.OnDisplayTypeChange -= this.RefreshIcons;
                
                return;
            }

            // The two eye icons exclude each other: Visible true shows the enabled icon, false
            // shows the disabled one.
            if (this && m_segmentationItem)
            {
                m_eyeEnabledIcon.SetActive(m_segmentationItem.Visible);
                m_eyeDisabledIcon.SetActive(!m_segmentationItem.Visible);
                
            }

        }

        #region SDK

        public void ButtonEdit()
        {
            // The item is set on the edition menu before the tab switch that opens that menu.
            m_segmentationGestionMenu.EditionMenu.CurrentSegmentationItem = m_segmentationItem;
            m_segmentationGestionMenu.TabsMenu.Navigate(m_segmentationGestionMenu.EditionMenu.gameObject);
        }

        public override void ButtonTeleportToTarget()
        {
            // Bounds come from the Renderer on the item's current envelope, in world space, and
            // are passed to the menu's teleport together with the item's object, name and state.
            Bounds bounds = m_segmentationItem.CurrentEnvelope.GetComponent<Renderer>().bounds;
            m_segmentationGestionMenu.TeleportTo3dModel(bounds, m_segmentationItem.gameObject, m_segmentationItem.Name, m_segmentationItem.CurrentState);
        }

        public override void ButtonToggleTargetVisibility()
        {
            // Only the flag is flipped; the icons change through OnVisibilityChange when the item
            // raises it.
            m_segmentationItem.Visible = !m_segmentationItem.Visible;
        }

        public override bool EyeIconStatusIsDisplayed()
        {return m_eyeEnabledIcon.activeInHierarchy;}

        public override void ForceToggleTargetVisibility(bool b)
        {
            m_segmentationItem.Visible = b;
        }

        public bool IconIsDisplayedOfDisplayType(SegmentationItemBehaviour.SegmentationDisplayType displayType)
        {
            // Only Isolation and Exclusion have icons to query; None or any other value logs an
            // error and returns false.
            switch (displayType)
            {
                case SegmentationItemBehaviour.SegmentationDisplayType.Isolation:
                    return m_isolationTypeIcon.activeInHierarchy;
                case SegmentationItemBehaviour.SegmentationDisplayType.Exclusion:
                    return m_exclusionTypeIcon.activeInHierarchy;
                case SegmentationItemBehaviour.SegmentationDisplayType.None:
                default:
                    Debug.LogError($"[SegmentationItemVignette : IsolationIconIsDisplayed] displayType cannot be of type : {displayType}");
                    return false;
            }
        }

        #endregion
    }
}
