/*
 * Drives the edition panel for one SegmentationItem. It mirrors the item's name, data type (3D
 * models, point cloud), display mode (isolation, exclusion) and envelope and content visibility
 * into the panel's controls, and writes user changes back to the item and its VsDeSegmentationItem
 * before saving. OnEnable attaches handlers to the item's events and to the two visibility
 * toggles, UpdateView refreshes every control without firing callbacks, and OnDisable removes the
 * same handlers. Segmentation launches cloud and/or model segmentation and counts the runs, so
 * OnStartSegmentation and OnCompleteSegmentation can lock and then unlock the panel around them.
 */
using Nova;
using Script.AbstractClasses;
using Script.General.Managers;
using Script.IHM;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Script.Segmentation
{
    public class SegmentationEditionMenu : MenuVignettable
    {
        [SerializeField] private TMPro.TMP_InputField m_renameInputField;
        [SerializeField] private VRButton m_renameBtn;
        [SerializeField] private Toggle m_models3DToggleBtn;
        [SerializeField] private Toggle m_cloudToggleBtn;
        [SerializeField] private Toggle m_isolationToggleBtn;
        [SerializeField] private Toggle m_exclusionToggleBtn;
        [SerializeField] private VRButton m_segmentationBtn;
        [SerializeField] private LocalizeStringEvent m_segmentationBtnText;
        [SerializeField] private string m_labelApplySegmentation;
        [SerializeField] private string m_labelCancelSegmentation;
        [SerializeField] private string m_labelCancelConfirmation;
        [SerializeField] private GameObject m_warningText;

        [SerializeField] private MenuWithTabsGenerator m_menuTabs;
        [SerializeField] private SwitchToggle m_shapeDisplaySwitchToggle;
        private Toggle m_shapeDisplayToggleBtn => m_shapeDisplaySwitchToggle.Toggle;

        [SerializeField] private SwitchToggle m_contentDisplaySwitchToggle;
        private Toggle m_contentDisplayToggleBtn => m_contentDisplaySwitchToggle.Toggle;

        /// <summary>
        /// Number of segmentation runs launched by Segmentation that have not yet raised
        /// OnCompleteItemSegmentation; it is reset to zero before each launch.
        /// </summary>
        private int m_segmentationsCount = 0;
        /// <summary>
        /// The item being edited. It has to be assigned before the panel is enabled and stay the
        /// same until it is disabled, since OnDisable removes handlers from whichever item is held
        /// at that moment.
        /// </summary>
        public SegmentationItem CurrentSegmentationItem;

        private void OnEnable()
        {
            m_renameInputField.text = CurrentSegmentationItem ? CurrentSegmentationItem.Name : "";
            // Handlers are attached only when an item is present, and OnDisable uses the same test
            // so that additions and removals pair up. OnBackToNormalFromIsolation is static, so
            // this panel receives it for any item.
            if (CurrentSegmentationItem)
            {
                CurrentSegmentationItem.OnVisibilityChange += OnVisibilityChanged;
                CurrentSegmentationItem.OnModelDestroyed += UpdateView;
                CurrentSegmentationItem.OnExclusion += OnDisplayTypeChanged;
                SegmentationItem.OnBackToNormalFromIsolation += OnResetDisplayType;
                m_shapeDisplayToggleBtn.onValueChanged.AddListener(OnShapeDisplayChange);
                m_contentDisplayToggleBtn.onValueChanged.AddListener(OnContentDisplayChange);
            }

            ShowIsolationAlert();
            UpdateView();
        }

        private void OnDisable()
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }

            CurrentSegmentationItem.OnVisibilityChange -= OnVisibilityChanged;
            CurrentSegmentationItem.OnModelDestroyed -= UpdateView;
            CurrentSegmentationItem.OnExclusion -= OnDisplayTypeChanged;
            SegmentationItem.OnBackToNormalFromIsolation -= OnResetDisplayType;

            m_shapeDisplayToggleBtn.onValueChanged.RemoveListener(OnShapeDisplayChange);
            m_contentDisplayToggleBtn.onValueChanged.RemoveListener(OnContentDisplayChange);
        }

        private void OnVisibilityChanged()
        {
            bool shapeVisibility = CurrentSegmentationItem.GetEnvelopeVisibility();
            // SetIsOnWithoutNotify keeps the item's own visibility change from re-entering
            // OnShapeDisplayChange and calling SetEnvelopeVisibility a second time.
            m_shapeDisplayToggleBtn.SetIsOnWithoutNotify(shapeVisibility);
            if (m_shapeDisplaySwitchToggle)
            {
                m_shapeDisplaySwitchToggle.OnSwitchToggle(shapeVisibility);
            }
            
            bool contentVisibility = CurrentSegmentationItem.GetContentVisibility();
            m_contentDisplayToggleBtn.SetIsOnWithoutNotify(contentVisibility);
            if (m_contentDisplaySwitchToggle)
            {
                m_contentDisplaySwitchToggle.OnSwitchToggle(contentVisibility);
            }
        }

        private void OnDisplayTypeChanged()
        {
            // Each toggle is on only for its own display type, so None turns both toggles off.
            m_isolationToggleBtn.SetIsOnWithoutNotify(CurrentSegmentationItem.DisplayType == SegmentationItem.SegmentationDisplayType.Isolation);
            m_exclusionToggleBtn.SetIsOnWithoutNotify(CurrentSegmentationItem.DisplayType ==
                                                      SegmentationItem.SegmentationDisplayType.Exclusion);
        }

        private void UpdateView()
        {
            if (CurrentSegmentationItem)
            {
                m_renameInputField.text = CurrentSegmentationItem.Name;

                OnVisibilityChanged();
                OnDisplayTypeChanged();
                // Both turns on the models toggle and the cloud toggle, and None turns both off.
                m_models3DToggleBtn.SetIsOnWithoutNotify(CurrentSegmentationItem.DataType == SegmentationItem.SegmentationDataType.Model3D ||
                                                   CurrentSegmentationItem.DataType == SegmentationItem.SegmentationDataType.Both);
                
                m_cloudToggleBtn.SetIsOnWithoutNotify(CurrentSegmentationItem.DataType == SegmentationItem.SegmentationDataType.Cloud ||
                                                   CurrentSegmentationItem.DataType == SegmentationItem.SegmentationDataType.Both);
                
                SetInteractivity(true);
            }
            else
            {
                // With no item, the controls show defaults (no data, no display mode, shape and
                // content visible) and are all made non-interactable.
                m_renameInputField.text = "";
                
                m_models3DToggleBtn.SetIsOnWithoutNotify(false);
                m_cloudToggleBtn.SetIsOnWithoutNotify(false);
                
                m_isolationToggleBtn.SetIsOnWithoutNotify(false);
                m_exclusionToggleBtn.SetIsOnWithoutNotify(false);
                
                m_shapeDisplayToggleBtn.SetIsOnWithoutNotify(true);
                m_contentDisplayToggleBtn.SetIsOnWithoutNotify(true);
                
                SetInteractivity(false);
            }
        }

        private void SetInteractivity(bool isInteractable)
        {
            // Once the item is segmented, its data type can no longer be changed and content
            // visibility becomes available.
            bool isSegmented = CurrentSegmentationItem && CurrentSegmentationItem.IsSegmented;

            m_renameInputField.interactable = isInteractable;
            // The rename button always starts disabled here; OnInputFieldChange enables it once
            // the typed text differs from the item name.
            m_renameBtn.interactable = false;
            m_models3DToggleBtn.interactable = isInteractable && !isSegmented;
            m_cloudToggleBtn.interactable = isInteractable && !isSegmented;
            m_isolationToggleBtn.interactable = isInteractable;
            m_exclusionToggleBtn.interactable = isInteractable;
            m_segmentationBtn.interactable = isInteractable;
            m_shapeDisplayToggleBtn.interactable = isInteractable && CurrentSegmentationItem;
            m_contentDisplayToggleBtn.interactable = isInteractable && isSegmented;

            // The button label switches between the apply and cancel entries of the
            // TabletteSegmentation table, depending on whether the item is segmented.
            m_segmentationBtnText.StringReference.SetReference("TabletteSegmentation",
                isSegmented ? m_labelCancelSegmentation : m_labelApplySegmentation);
            
            m_segmentationBtnText.StringReference.RefreshString();
        }

        public void Rename()
        {
            // Blank text is ignored. Otherwise the name is written to both the item and its
            // VsDeSegmentationItem before saving.
            if (!RvUtil.IsEmpty(m_renameInputField.text))
            {
                CurrentSegmentationItem.Name = m_renameInputField.text;
                CurrentSegmentationItem.VsDeSegmentationItem.Name = CurrentSegmentationItem.Name;
                Save();
            }
        }

        public void OnInputFieldChange()
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }

            m_renameBtn.interactable = m_renameInputField.text != CurrentSegmentationItem.Name;
        }

        public void OnDataTypeChange(bool save = true)
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }

            // Maps the two toggles onto the four data types; for example, models on and cloud off
            // gives Model3D.
            if (m_models3DToggleBtn.isOn && m_cloudToggleBtn.isOn)
            {
                CurrentSegmentationItem.DataType = SegmentationItem.SegmentationDataType.Both;
            }
            else if (!m_models3DToggleBtn.isOn && !m_cloudToggleBtn.isOn)
            {
                CurrentSegmentationItem.DataType = SegmentationItem.SegmentationDataType.None;
            }
            else if (m_models3DToggleBtn.isOn && !m_cloudToggleBtn.isOn)
            {
                CurrentSegmentationItem.DataType = SegmentationItem.SegmentationDataType.Model3D;
            }
            else if (!m_models3DToggleBtn.isOn && m_cloudToggleBtn.isOn)
            {
                CurrentSegmentationItem.DataType = SegmentationItem.SegmentationDataType.Cloud;
            }
            
            // The cast relies on both enums sharing the same underlying values. Segmentation
            // passes save as false when it clears a toggle after a failed run.
            CurrentSegmentationItem.VsDeSegmentationItem.DataType = (SegmentationItemBehaviour.SegmentationDataType)CurrentSegmentationItem.DataType;

            if (save)
            {
                Save();
            }
        }

        public void OnDisplayTypeChange()
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }

            // When both toggles are on, no branch matches and DisplayType keeps its previous
            // value, but the item is still saved.
            if (!m_isolationToggleBtn.isOn && !m_exclusionToggleBtn.isOn)
            {
                CurrentSegmentationItem.DisplayType = SegmentationItem.SegmentationDisplayType.None;
            } else if (!m_isolationToggleBtn.isOn && m_exclusionToggleBtn.isOn)
            {
                CurrentSegmentationItem.DisplayType = SegmentationItem.SegmentationDisplayType.Exclusion;
            }
            else if (m_isolationToggleBtn.isOn && !m_exclusionToggleBtn.isOn)
            {
                CurrentSegmentationItem.DisplayType = SegmentationItem.SegmentationDisplayType.Isolation;
            }

            Save();

            ShowIsolationAlert();
        }

        private void ShowIsolationAlert()
        {
            if (CurrentSegmentationItem != null)
            {
                // The warning is shown when isolation is active in the SegmentationManager while
                // this item is not the isolated one.
                m_warningText.SetActive(GlobalManager.Instance.SegmentationManager.IsIsolationActive &&
                                        CurrentSegmentationItem.DisplayType !=
                                        SegmentationItem.SegmentationDisplayType.Isolation);
            }
        }

        private void OnShapeDisplayChange(bool isOn)
        {
            CurrentSegmentationItem.SetEnvelopeVisibility(isOn, true, true);
        }

        private void OnContentDisplayChange(bool isOn)
        {
            // In exclusion mode, changing the content toggle turns exclusion off instead. It does
            // this through isOn, which notifies the exclusion toggle's listeners, and leaves
            // content visibility untouched.
            if (CurrentSegmentationItem.DisplayType == SegmentationItem.SegmentationDisplayType.Exclusion)
            {
                m_exclusionToggleBtn.isOn = false;
                return;
            }
            
            CurrentSegmentationItem.SetContentVisibility(isOn, true, true);
        }

        private void OnResetDisplayType()
        {
            OnDisplayTypeChanged();
            // After leaving isolation, the toggles are refreshed and the envelope is shown again
            // with both flags false, unlike the user-driven calls, which pass true, true.
            CurrentSegmentationItem.SetEnvelopeVisibility(true, false, false);
        }

        private void Save()
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }

            CurrentSegmentationItem.SaveChange();
        }

        public void Segmentation()
        {
            if (CurrentSegmentationItem != null)
            {
                // If the item is not yet segmented, segmentation is launched; if it is already
                // segmented, the user is asked for confirmation before CancelSegmentation runs.
                if (!CurrentSegmentationItem.IsSegmented)
                {
                    if (CurrentSegmentationItem.DataType == SegmentationItem.SegmentationDataType.None)
                    {
                        NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("TabletteSegmentation", "EditionSegmentationDataEmptyError"));
                        return;
                    }

                    // Handlers are attached before launching so they catch the start and
                    // completion events raised by the runs.
                    m_segmentationsCount = 0;
                    
                    CurrentSegmentationItem.OnStartItemSegmentation += OnStartSegmentation;
                    CurrentSegmentationItem.OnCompleteItemSegmentation += OnCompleteSegmentation;

                    if (CurrentSegmentationItem.DataType is SegmentationItem.SegmentationDataType.Cloud
                        or SegmentationItem.SegmentationDataType.Both)
                    {
                        // A failed cloud run clears the cloud toggle and recomputes DataType
                        // without saving. For example, Both becomes Model3D, so the model check
                        // below still runs, while Cloud becomes None and no model run is
                        // attempted.
                        if (CurrentSegmentationItem.CloudSegmentation())
                        {
                            m_segmentationsCount++;
                        }
                        else
                        {
                            m_cloudToggleBtn.SetIsOnWithoutNotify(false);
                            OnDataTypeChange(false);
                        }
                    }

                    if (CurrentSegmentationItem.DataType is SegmentationItem.SegmentationDataType.Model3D
                        or SegmentationItem.SegmentationDataType.Both)
                    {
                        if (CurrentSegmentationItem.Model3DSegmentation())
                        {
                            m_segmentationsCount++;
                        }
                        else
                        {
                            m_models3DToggleBtn.SetIsOnWithoutNotify(false);
                            OnDataTypeChange(false);
                        }
                    }

                    // A count of zero means no run started: the error is shown and the handlers
                    // are detached, since no completion event would ever remove them. Otherwise
                    // the item is saved.
                    if (m_segmentationsCount == 0)
                    {
                        NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("TabletteSegmentation", "EditionSegmentationNoDataFoundError"));
                        CurrentSegmentationItem.OnStartItemSegmentation -= OnStartSegmentation;
                        CurrentSegmentationItem.OnCompleteItemSegmentation -= OnCompleteSegmentation;
                    }
                    else
                    {
                        CurrentSegmentationItem.SaveChange();
                    }
                }
                else
                {
                    m_confirmationWindowBehaviour.gameObject.SetActive(true);
                    // Confirming runs CancelSegmentation and then CancelDelete; declining runs
                    // only CancelDelete.
                    m_confirmationWindowBehaviour.SetDialogBox(
                        LocalizationUtil.GetLocalizedString("TabletteSegmentation", m_labelCancelConfirmation),
                        () =>
                        {
                            CancelSegmentation();
                            CancelDelete();
                        },
                        CancelDelete);
                }
            }
            else
            {
                Debug.LogError("[SEGMENTATION] No segmentation item.");
            }
        }

        private void OnStartSegmentation(SegmentationItem item)
        {
            // Detaches itself so that only the first run to start locks the panel, even when both
            // cloud and models are segmented.
            CurrentSegmentationItem.OnStartItemSegmentation -= OnStartSegmentation;

            // An inactive item is activated so segmentation can proceed, but its envelope is
            // hidden.
            if (!item.gameObject.activeInHierarchy)
            {
                item.gameObject.SetActive(true);
                CurrentSegmentationItem.SetEnvelopeVisibility(false, true, true);
                Debug.Log("## [Segmentation] Segmentation Item should not be visible");
            }
            
            GlobalManager.Instance.SegmentationManager.OnStartSegmentation?.Invoke(false);
            
            m_segmentationBtn.interactable = false;
            CurrentSegmentationItem.Interactable = false;
            
            SetInteractivity(false);
        }

        private void OnCompleteSegmentation(SegmentationItem item)
        {
            // Waits for the last run. With Both and two successful launches, the count goes from 2
            // to 1 (return) and then to 0, and only then is the panel unlocked and the display
            // reset to None.
            if (--m_segmentationsCount > 0)
            {
                return;
            }

            CurrentSegmentationItem.OnCompleteItemSegmentation -= OnCompleteSegmentation;
            
            m_segmentationBtn.interactable = true;
            CurrentSegmentationItem.Interactable = true;

            SetInteractivity(true);
            CurrentSegmentationItem.UpdateDisplayState(SegmentationItem.SegmentationDisplayType.None);
            GlobalManager.Instance.SegmentationManager.OnCompleteSegmentation?.Invoke();
        }

        public void CancelSegmentation()
        {
            // Clears what lies in the envelope; UpdateView then refreshes the toggles and the
            // button label from the item's new state.
            CurrentSegmentationItem.DeleteAllInEnvelope();
            UpdateView();
        }
    }
}
