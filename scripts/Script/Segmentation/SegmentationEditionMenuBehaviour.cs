/*
 * Edits the single segmentation item held in CurrentSegmentationItem: its name, which data sources
 * it takes (3D models, point cloud), its display mode (isolation or exclusion), the visibility of
 * its envelope and content, and applying or undoing its segmentation. OnEnable copies the item's
 * state into the controls without firing their callbacks and subscribes to the item's visibility
 * events. OnDisable detaches those subscriptions again. UI callbacks write changes back to the
 * item and to its VsDeSegmentationItem record, then persist them through Save, which sends a
 * CHANGE to the SessionManager. Segmentation launches one or two segmentation runs and counts
 * them, and the menu stays locked until the last run reports completion.
 */
using System;
using UnityEngine;
using TMPro;
using Script.General.Managers;
using Script.AbstractClasses;
using Script.IHM;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Script.Segmentation
{
    public class SegmentationEditionMenuBehaviour : MenuVignettable
    {
        #region Attributes

        [SerializeField] private TMP_InputField m_renameInputField;
        [SerializeField] private VRButton m_renameBtn;
        [SerializeField] private Toggle m_models3dToggleBtn;
        [SerializeField] private Toggle m_cloudToggleBtn;
        
        [SerializeField] private Toggle m_isolationToggleBtn;
        [SerializeField] private Toggle m_exclusionToggleBtn;
        
        [SerializeField] private VRButton m_segmentationBtn;
        [SerializeField] private UnityEngine.Localization.Components.LocalizeStringEvent m_segmentationBtnText;
        /// <summary>
        /// These three strings are entry keys in the TabletteSegmentation localization table, not
        /// display text. OnSegmentationChange picks the apply or cancel key for the button, and the
        /// confirmation key is shown before a segmentation is undone.
        /// </summary>
        [SerializeField] private string m_labelApplySegmentation;
        [SerializeField] private string m_labelCancelSegmentation;
        [SerializeField] private string m_labelCancelConfirmation;

        /// <summary>
        /// Shown only when an isolation is active and the current item is not itself in Isolation;
        /// ShowIsolationAlert decides this.
        /// </summary>
        [SerializeField] private GameObject m_warningText;

        [SerializeField] private MenuWithTabsGenerator m_menuTabs;
        
        [SerializeField] private Toggle m_shapeDisplayToggleBtn;
        [SerializeField] private Toggle m_contentDisplayToggleBtn;


        /// <summary>
        /// Assigned in Start. Save fetches it again if it is still null when Save runs.
        /// </summary>
        private SessionManager m_sessionManager;
        /// <summary>
        /// Number of segmentation runs still pending for the current Segmentation call. Each run
        /// that starts successfully adds one, and OnCompleteSegmentation removes one.
        /// </summary>
        private int m_segmentationsCount;

        /// <summary>
        /// Item being edited. It must be set before the menu is enabled, because OnEnable reads it.
        /// Null leaves every control disabled and cleared.
        /// </summary>
        public SegmentationItemBehaviour CurrentSegmentationItem;

        #endregion

        #region Start & Destroy
        
        private void Start()
        {
            m_sessionManager = GlobalManager.Instance.SessionManager;
        }
        
        
        private void OnEnable()
        {
            // Initialise les boutons d'édition en fonction des données de la segmentation.
            bool itemExists = CurrentSegmentationItem != null;
            // When an item exists, SetInteractivity also refreshes the segmentation button label
            // and the toggle locks from the item's IsSegmented state.
            SetInteractivity(itemExists);
            m_renameInputField.text = CurrentSegmentationItem ? CurrentSegmentationItem.Name : "";
            if (CurrentSegmentationItem)
            {
                // Two of these events are static on SegmentationItemBehaviour, so their handlers
                // run for changes on any item. OnDisable removes all three subscriptions.
                CurrentSegmentationItem.OnVisibilityChange += SetDisplayChange;
                SegmentationItemBehaviour.OnExclusion += SetDisplayChange;
                SegmentationItemBehaviour.OnBackToNormal += OnResetDisplayType;

                // SetIsOnWithoutNotify keeps the toggles' onValueChanged handlers, which would
                // save, from running while the UI is only being synced. For example, Both turns on
                // both data toggles and None leaves both off.
                m_models3dToggleBtn
                    .SetIsOnWithoutNotify(CurrentSegmentationItem.DataType ==
                                          SegmentationItemBehaviour.SegmentationDataType.Model3D ||
                                          CurrentSegmentationItem.DataType ==
                                          SegmentationItemBehaviour.SegmentationDataType.Both);
                m_cloudToggleBtn
                    .SetIsOnWithoutNotify(CurrentSegmentationItem.DataType ==
                                          SegmentationItemBehaviour.SegmentationDataType.Cloud ||
                                          CurrentSegmentationItem.DataType ==
                                          SegmentationItemBehaviour.SegmentationDataType.Both);
                m_isolationToggleBtn
                    .SetIsOnWithoutNotify(CurrentSegmentationItem.DisplayType ==
                                          SegmentationItemBehaviour.SegmentationDisplayType.Isolation);
                m_exclusionToggleBtn
                    .SetIsOnWithoutNotify(CurrentSegmentationItem.DisplayType ==
                                          SegmentationItemBehaviour.SegmentationDisplayType.Exclusion);

                // Syncs the envelope and content switches to the item's current visibility.
                SetDisplayChange();
            }
            else
            {
                m_models3dToggleBtn.SetIsOnWithoutNotify(false);
                m_cloudToggleBtn.SetIsOnWithoutNotify(false);
                m_isolationToggleBtn.SetIsOnWithoutNotify(false);
                m_exclusionToggleBtn.SetIsOnWithoutNotify(false);

                // With no item, both visibility switches default to on.
                m_shapeDisplayToggleBtn.SetIsOnWithoutNotify(true);
                m_contentDisplayToggleBtn.SetIsOnWithoutNotify(true);
            }
            
            ShowIsolationAlert();

            // These handlers dereference CurrentSegmentationItem. Without an item,
            // SetInteractivity has made both toggles non-interactable.
            m_shapeDisplayToggleBtn.onValueChanged.AddListener(OnShapeDisplayChange);
            m_contentDisplayToggleBtn.onValueChanged.AddListener(OnContentDisplayChange);

        }


        private void OnDisable()
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }
            // Removing these subscriptions stops the static events from calling this menu while it
            // is hidden.
            CurrentSegmentationItem.OnVisibilityChange -= SetDisplayChange;
            SegmentationItemBehaviour.OnExclusion -= SetDisplayChange;
            SegmentationItemBehaviour.OnBackToNormal -= OnResetDisplayType;
            m_shapeDisplayToggleBtn.onValueChanged.RemoveListener(OnShapeDisplayChange);
            m_contentDisplayToggleBtn.onValueChanged.RemoveListener(OnContentDisplayChange);

        }

        #endregion

        #region Interactivity

        /// <summary>
        /// Met à jour l'interactivité des éléments du menu en fonction de l'état de l'item de segmentation.
        /// </summary>
        /// <param name="isInteractable">Un booléen indiquant si l'item est interactable.</param>
        private void SetInteractivity(bool isInteractable)
        {
            m_renameInputField.interactable = isInteractable;
            // The rename button is turned off whatever isInteractable is. OnInputFieldChange
            // enables it again once the text differs from the current name.
            m_renameBtn.interactable = false;
            m_models3dToggleBtn.interactable = isInteractable;
            m_cloudToggleBtn.interactable = isInteractable;
            m_isolationToggleBtn.interactable = isInteractable;
            m_exclusionToggleBtn.interactable = isInteractable;
            m_segmentationBtn.interactable = isInteractable;
            m_shapeDisplayToggleBtn.interactable = isInteractable;
            m_contentDisplayToggleBtn.interactable = isInteractable;

            // OnSegmentationChange then narrows this state: the data toggles lock once the item is
            // segmented, and the content toggle unlocks only when it is segmented.
            if (isInteractable)
            {
                OnSegmentationChange();
            }
        }
        
        
        /// <summary>
        /// Renomme l'objet courant en utilisant le texte saisi dans le champ d'entrée, enregistre ses modifications
        /// </summary>
        public void Rename()
        {
            // Text that RvUtil.IsEmpty reports as empty is ignored, so the name is left unchanged.
            if (RvUtil.IsEmpty(m_renameInputField.text)) return;
            CurrentSegmentationItem.Name = m_renameInputField.text;
            // Both the behaviour's name and its VsDeSegmentationItem copy are updated, because
            // Save sends the copy to the session.
            CurrentSegmentationItem.VsDeSegmentationItem.Name = CurrentSegmentationItem.Name;
            Save();
        }

        
        /// <summary>
        /// Active ou désactive le bouton de renommage en fonction correspondance avec le nom éditable
        /// </summary>
        public void OnInputFieldChange()
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }
            // For example, with the item named A, a field holding A disables the button and a
            // field holding B enables it.
            m_renameBtn.interactable = m_renameInputField.text != CurrentSegmentationItem.Name;
        }


        /// <summary>
        /// Gère le changement de type de données en fonction de l'état des toggles et enregistre les modifications.
        /// </summary>
        public void OnDataTypeChange()
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }
            // Maps the two toggles to a DataType: both on gives Both, both off gives None, models
            // only gives Model3D, and cloud only gives Cloud.
            if (m_models3dToggleBtn.isOn && m_cloudToggleBtn.isOn)
            {
                CurrentSegmentationItem.DataType = SegmentationItemBehaviour.SegmentationDataType.Both;
            }
            else if (!m_models3dToggleBtn.isOn && !m_cloudToggleBtn.isOn)
            {
                CurrentSegmentationItem.DataType = SegmentationItemBehaviour.SegmentationDataType.None;
            }
            else if (m_models3dToggleBtn.isOn && !m_cloudToggleBtn.isOn)
            {
                CurrentSegmentationItem.DataType = SegmentationItemBehaviour.SegmentationDataType.Model3D;
            }
            else if (!m_models3dToggleBtn.isOn && m_cloudToggleBtn.isOn)
            {
                CurrentSegmentationItem.DataType = SegmentationItemBehaviour.SegmentationDataType.Cloud;
            }

            // Mirrors the new type into the record that Save sends.
            CurrentSegmentationItem.VsDeSegmentationItem.DataType = CurrentSegmentationItem.DataType;
            Save();
        }


        /// <summary>
        /// Gère le changement de type dans lequel le contenu de l'objet est exhibé en fonction de l'état des toggles
        /// </summary>
        public void OnDisplayTypeChange()
        {
            if (!CurrentSegmentationItem)
            {
                return;
            }
            // When both toggles are on, no branch matches and DisplayType keeps its previous
            // value. For example, Isolation stays Isolation if Exclusion is switched on as well.
            if (!m_isolationToggleBtn.isOn && !m_exclusionToggleBtn.isOn)
            {
                CurrentSegmentationItem.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.None;
            }
            else if (!m_isolationToggleBtn.isOn && m_exclusionToggleBtn.isOn)
            {
                CurrentSegmentationItem.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.Exclusion;
            }
            else if (m_isolationToggleBtn.isOn && !m_exclusionToggleBtn.isOn)
            {
                CurrentSegmentationItem.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.Isolation;
            }

            // The visibility switches and the isolation warning both depend on DisplayType, so
            // both are refreshed after saving.
            Save();
            SetDisplayChange();
            ShowIsolationAlert();
        }

        /// <summary>
        /// Affiche l'alerte d'isolation en fonction de l'état de l'isolation
        /// </summary>
        private void ShowIsolationAlert()
        {
            if (CurrentSegmentationItem != null)
            { 
                // For example, if an isolation is active and this item is in Exclusion, the
                // warning is shown; if this item is in Isolation, it is hidden. With no item, the
                // warning is left as it is.
                m_warningText.SetActive(SegmentationItemBehaviour.IsIsolationActive && 
                                        CurrentSegmentationItem.DisplayType != SegmentationItemBehaviour.SegmentationDisplayType.Isolation);
            }
        }


        /// <summary>
        /// Change la visibilité de l'enveloppe de l'objet de segmentation et enregistre la sauvegarde
        /// </summary>
        /// <param name="isOn">Indique si l'enveloppe doit être affichée.</param>
        private void OnShapeDisplayChange(bool isOn)
        {
            // Reached only through the listener added in OnEnable.
            CurrentSegmentationItem.SetEnvelopeVisibility(isOn, true);
        }


        /// <summary>
        /// Change la visibilité du contenu de l'objet de segmentation et enregistre la sauvegarde
        /// </summary>
        /// <param name="isOn">Indique si le contenu doit être affiché.</param>
        private void OnContentDisplayChange(bool isOn)
        {
            // While the item is in Exclusion, the content switch does not change visibility. It
            // turns the exclusion toggle off instead, and because isOn is set directly, that
            // toggle's listeners are notified.
            if (CurrentSegmentationItem.DisplayType == SegmentationItemBehaviour.SegmentationDisplayType.Exclusion)
            {
                m_exclusionToggleBtn.isOn = false;
                return;
            }
            CurrentSegmentationItem.SetContentVisibility(isOn, true);
        }
        
        /// <summary>
        /// Actualise l'apparence des éléments visuels associés à la visibilité de l'objet afin de correspondre à l'état actuel de visibilité.
        /// </summary>
        private void SetDisplayChange()
        {
            // The toggles are updated silently, so a SwitchToggle component, if present, is told
            // the new state explicitly. SetIsOnWithoutNotify raises no event it could react to.
            bool showEnvelope = CurrentSegmentationItem.GetEnvelopeVisibility();
            m_shapeDisplayToggleBtn.SetIsOnWithoutNotify(showEnvelope);
            SwitchToggle envelopeSwitch = m_shapeDisplayToggleBtn.GetComponent<SwitchToggle>();
            if (envelopeSwitch)
            {
                envelopeSwitch.OnSwitchToggle(showEnvelope);
            }

            bool showContent = CurrentSegmentationItem.GetContentVisibility();
            m_contentDisplayToggleBtn.SetIsOnWithoutNotify(showContent);
            SwitchToggle contentSwitch = m_contentDisplayToggleBtn.GetComponent<SwitchToggle>();
            if (contentSwitch)
            {
                contentSwitch.OnSwitchToggle(showContent);
            }
        }

        /// <summary>
        /// Handles the static OnBackToNormal event, so it runs whichever item went back to normal.
        /// It silently clears both display toggles and shows the current item's envelope.
        /// </summary>
        private void OnResetDisplayType()
        {
            m_isolationToggleBtn.SetIsOnWithoutNotify(false);
            m_exclusionToggleBtn.SetIsOnWithoutNotify(false);
            CurrentSegmentationItem.SetEnvelopeVisibility(true, true);
        }

        // Sauvegarde les modifications éditées.
        private void Save()
        {
            // Fetched here if Start has not assigned it yet.
            if (m_sessionManager == null)
            {
                m_sessionManager = GlobalManager.Instance.SessionManager;
            }
            
            // Sends the item's VsDeSegmentationItem record, which the edit methods above keep in
            // step with the behaviour.
            m_sessionManager.OnEditableUpdateSegmentation(CurrentSegmentationItem.VsDeSegmentationItem,
                SessionManager.ActionType.CHANGE, true);
        }
        
        #endregion

        #region Segmentation

        /// <summary>
        /// Déclenche la segmentation des données de l'item courant.
        /// </summary>
        public void Segmentation()
        {
            if (CurrentSegmentationItem != null)
            {
                // Si l'etat de la segmentation change.
                if (!CurrentSegmentationItem.IsSegmented)
                {
                    // Si il n'y a pas de donnees dans l'enveloppe.
                    if (CurrentSegmentationItem.DataType == SegmentationItemBehaviour.SegmentationDataType.None)
                    {
                        // On envoie une notif.
                        NotificationManager.Get().CreateNotification(
                            LocalizationUtil.GetLocalizedString("TabletteSegmentation",
                                "EditionSegmentationDataEmptyError"));
                        // Nothing has been subscribed at this point, so returning leaves no
                        // handlers attached.
                        return;
                    }
                    
                    // Handlers are attached before the runs are launched, so start and completion
                    // events raised by either run reach this menu.
                    m_segmentationsCount = 0;
                    CurrentSegmentationItem.OnStartItemSegmentation += OnStartSegmentation;
                    CurrentSegmentationItem.OnCompleteItemSegmentation += OnCompleteSegmentation;
                    
                    if (CurrentSegmentationItem.DataType == SegmentationItemBehaviour.SegmentationDataType.Cloud ||
                        CurrentSegmentationItem.DataType == SegmentationItemBehaviour.SegmentationDataType.Both)
                    {
                        // A false return counts no run for this source and switches its toggle
                        // off, with notification.
                        if (CurrentSegmentationItem.CloudSegmentation(CurrentSegmentationItem.GetVolume(), false))
                        {
                            m_segmentationsCount++;
                        }
                        else
                        {
                            m_cloudToggleBtn.isOn = false;
                        }
                    }

                    if (CurrentSegmentationItem.DataType == SegmentationItemBehaviour.SegmentationDataType.Model3D ||
                        CurrentSegmentationItem.DataType == SegmentationItemBehaviour.SegmentationDataType.Both)
                    {
                        if (CurrentSegmentationItem.Model3DSegmentation())
                        {
                            m_segmentationsCount++;
                        }
                        else
                        {
                            m_models3dToggleBtn.isOn = false;
                        }
                    }

                    // For example, with DataType Both, a cloud run returning true and a model run
                    // returning false give a count of 1 and a cleared model toggle. If both return
                    // false, the count is 0 and the handlers are removed here because no run was
                    // counted.
                    if (m_segmentationsCount == 0)
                    {
                        NotificationManager.Get().CreateNotification(
                            LocalizationUtil.GetLocalizedString("TabletteSegmentation", "EditionSegmentationNoDataFoundError"));
                        CurrentSegmentationItem.OnStartItemSegmentation -= OnStartSegmentation;
                        CurrentSegmentationItem.OnCompleteItemSegmentation -= OnCompleteSegmentation;
                    }
                }
                else
                {
                    // Si on ferme la segmentation, on lance une fenetre de confirmation
                    m_confirmationWindowBehaviour.gameObject.SetActive(true);
                    // Undoing a segmentation needs confirmation. Confirming runs
                    // CancelSegmentation and then CancelDelete; refusing calls only CancelDelete.
                    m_confirmationWindowBehaviour.SetDialogBox(LocalizationUtil.GetLocalizedString("TabletteSegmentation",
                            m_labelCancelConfirmation),
                        () =>
                        {
                            // On ferme la confirmation
                            CancelSegmentation();
                            CancelDelete();
                        },
                        CancelDelete
                    );
                }
            }
            else
            {
                Debug.LogError("[SEGMENTATION] No segmentation item.");
            }
        }


        // Action à déclencher au début de la segmentation d'un item.
        private void OnStartSegmentation(SegmentationItemBehaviour item)
        {
            // Unsubscribes on the first call, so with two runs the lock-down below happens only
            // once.
            CurrentSegmentationItem.OnStartItemSegmentation -= OnStartSegmentation;
            
            // Si l'item n'est pas en train d'etre edite, on le rend visible.
            if (!item.gameObject.activeInHierarchy)
            {
                item.gameObject.SetActive(true);
                CurrentSegmentationItem.SetEnvelopeVisibility(false, true);
            }
            
            // Notifies SegmentationManager listeners, then locks this menu and the item while the
            // runs are in progress.
            SegmentationManager.Instance.OnStartSegmentation?.Invoke(false);
            m_segmentationBtn.interactable = false;
            CurrentSegmentationItem.Interactable = false;
            SetInteractivity(false);
        }


        // Action à déclencher à la fin de la segmentation d'un item.
        private void OnCompleteSegmentation(SegmentationItemBehaviour item)
        {
            // Each completed run decrements the counter, and only the one that brings it to 0
            // unlocks the menu. For example, with Both and two counted runs, the first completion
            // leaves 1 and returns, and the second reaches 0.
            m_segmentationsCount--;
            if (m_segmentationsCount > 0)
            {
                return;
            }
        
            CurrentSegmentationItem.OnCompleteItemSegmentation -= OnCompleteSegmentation;
            
            m_segmentationBtn.interactable = true;
            CurrentSegmentationItem.Interactable = true;
            SetInteractivity(true);

            // Once every run is done, the item's display state is reset to None.
            CurrentSegmentationItem.UpdateDisplayState(SegmentationItemBehaviour.SegmentationDisplayType.None);
                
            SegmentationManager.Instance.OnCompleteSegmentation?.Invoke();
        }
        
        
        /// <summary>
        /// Actualise l'interface utilisateur en fonction de l'état actuel de l'item de segmentation.
        /// </summary>
        private void OnSegmentationChange()
        {
            bool isSegmented = CurrentSegmentationItem.IsSegmented;
            // Picks a localization key, not text. The LocalizeStringEvent resolves it in the
            // TabletteSegmentation table after RefreshString.
            string buttonLabel = isSegmented ? m_labelCancelSegmentation : m_labelApplySegmentation;
            m_segmentationBtnText.StringReference.SetReference("TabletteSegmentation", buttonLabel);
            m_segmentationBtnText.StringReference.RefreshString();
            // The data-source toggles are editable only before segmentation, and the content
            // switch only after it.
            m_cloudToggleBtn.interactable = !isSegmented;
            m_models3dToggleBtn.interactable = !isSegmented;
            // Uses the implicit UnityEngine.Object-to-bool conversion, so the toggle is
            // interactable while the item exists and has not been destroyed.
            m_shapeDisplayToggleBtn.interactable = CurrentSegmentationItem;
            m_contentDisplayToggleBtn.interactable = isSegmented;
            ShowIsolationAlert();
        }
        

        /// <summary>
        /// Annule la segmentation de l'item courant et reinitialise les toggles associes.
        /// </summary>
        public void CancelSegmentation()
        {
            // Deletes the segmented content of the envelope, then silently re-syncs the data
            // toggles to DataType, because failed runs in Segmentation may have switched a toggle
            // off.
            CurrentSegmentationItem.DeleteAllInEnvelope();
            m_cloudToggleBtn.SetIsOnWithoutNotify(CurrentSegmentationItem.DataType ==
                SegmentationItemBehaviour.SegmentationDataType.Cloud ||
                CurrentSegmentationItem.DataType ==
                SegmentationItemBehaviour.SegmentationDataType.Both);
            m_models3dToggleBtn.SetIsOnWithoutNotify(CurrentSegmentationItem.DataType ==
                SegmentationItemBehaviour.SegmentationDataType.Model3D ||
                CurrentSegmentationItem.DataType ==
                SegmentationItemBehaviour.SegmentationDataType.Both);

            // The content switch is turned off. OnSegmentationChange then refreshes the button
            // label and the toggle locks from the item's IsSegmented state.
            m_contentDisplayToggleBtn.SetIsOnWithoutNotify(false);
            OnSegmentationChange();
        }

        #endregion
    }
}
