/*
 * Drives one row (a vignette) of a FormationMenu for an element whose target is either an imported
 * 3D model (VsImportItem) or a scene API item such as a light, camera or audio source. It keeps
 * the type icon, eye icons, environment switch, edit, delete, teleport and episode controls in
 * step with that target's state. SetCurrentTypeOfElement and SetCurrentGestionElementSubType
 * choose the icons and event wiring, and OnEnable and ReassignTargetObject attach the target's
 * creation, unload, name and visibility handlers. OnDisable and OnDestroy detach those handlers
 * again. Button availability is recomputed by RefreshInteractableButtons, which leads into
 * SetInteractableButtons and depends on m_isInitialized, the confirmation-window flag,
 * m_showBtnDelete and the episode toggle. In an episode view, ToggleInEpisode adds or removes the
 * element, and RefreshTarget swaps TargetObject for the copy held by the current episode or
 * formation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cryptlex;
using Script._3DModelDisplay.VsImportItem;
using Script.AbstractClasses;
using Script.Formation.Data;
using Script.General;
using Script.General.Managers;
using Script.Interfaces;
using Script.IHM.Scroll;
using Script.Vignettes;
using Script.GalmeNoAPI;
using Script.ViSuAPI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.XR;

namespace Script.Formation.IHM
{
    /// <summary>
    /// Uses inherited members TargetObject, m_isInitialized, the confirmation-window flag,
    /// m_labelVignetteNameToDisplay and RefInPool, along with the base SetInteractableButtons
    /// called from the override below.
    /// </summary>
    public class FormationElementVignette : SelectableViewportVignette
    {
        /// <summary>
        /// Casts the base menu on every access, so it throws InvalidCastException if the vignette
        /// is hosted by a menu that is not a FormationMenu.
        /// </summary>
        protected FormationMenu m_myMenuImplementationFormationMenu => (FormationMenu) m_menu;
        
        /// <summary>
        /// ShowToggleForEpisodes shows either this toggle or the unsubscribe button, never both.
        /// While delete is hidden, the toggle's checked state also gates the eye and teleport
        /// buttons and the eye icon for non-3D targets.
        /// </summary>
        [SerializeField] GameObject m_toggleInEpisodeGO;
        [SerializeField] Toggle m_toggleInEpisode;
        [SerializeField] SwitchToggle m_switchToggleInEpisode;
        [SerializeField] GameObject m_btnUnsubscribeGO;
        
        /// <summary>
        /// SetIconsBaseOnTypeOfElement turns all three icons off, then turns at most one back on.
        /// </summary>
        [SerializeField] GameObject m_iconDatatype3DModelImportedGO;
        [SerializeField] GameObject m_iconDatatype3DModelPartageGO;
        [SerializeField] GameObject m_iconDatatypeAPIGO;
        
        [SerializeField] Button m_btnTeleport;
        [SerializeField] private Button m_btnDelete;

        [SerializeField] protected VRButton m_btnEnvironment;
        [SerializeField] private VRButton m_btnEdit;
        [SerializeField] GameObject m_imgEnvModeNotActivatedGO;
        [SerializeField] GameObject m_imgEnvModeActivatedGO;
        /// <summary>
        /// SetEnvImageColor applies these to the environment button's normal and selected colors:
        /// m_activeColor while the item is not in environment mode, m_inactiveColor while it is.
        /// </summary>
        [SerializeField] private Color m_activeColor;
        [SerializeField] private Color m_inactiveColor;
        
        [SerializeField] VRButton m_btnEye;
        [SerializeField] GameObject m_eyeEnabledIcon;
        [SerializeField] GameObject m_eyeDisabledIcon;
        
        /// <summary>
        /// Each show or hide of a button in this class is paired with an Add or Remove call on this
        /// disabler.
        /// </summary>
        [SerializeField] protected ScrollDisabler m_scrollDisabler;
        
        /// <summary>
        /// Both start at the enum default until the owner calls the setters; the icon switch and
        /// the event wiring read them.
        /// </summary>
        private FormationMenu.GestionElements m_currentTypeGestionElement = default;
        private FormationMenu.GestionElementsSubTypes m_currentGestionElementSubType = default;
        /// <summary>
        /// Holds the pending one-frame refresh so UnsubscribeActions can stop it; only the most
        /// recently started coroutine is kept.
        /// </summary>
        private IEnumerator m_refreshButtonCoroutine;
        private bool m_isFullyInitialized = false;
        /// <summary>
        /// Null until ReassignTargetObject builds it. Once set, it is attached to and detached from
        /// OnEndFullyCreating together with RefreshInteractableButtons.
        /// </summary>
        private UnityAction m_callBack;
        /// <summary>
        /// Local mirror of whether the 3D target's interaction level is Environment.
        /// RefreshInteractableButtons reads it from the item and UpdateItemEnvStatus writes it
        /// back.
        /// </summary>
        private bool m_isEnvironment;
        /// <summary>
        /// Defaults to true. When false, SetInteractableButtons hides the delete button and moves
        /// the eye button to its position, and the episode toggle starts gating eye, teleport and
        /// the eye icon.
        /// </summary>
        private bool m_showBtnDelete = true;


        public FormationMenu.GestionElements CurrentTypeGestionElement
        {
            get => m_currentTypeGestionElement;
        }

        public FormationMenu.GestionElementsSubTypes CurrentGestionElementSubType
        {
            get => m_currentGestionElementSubType;
        }

        /// <summary>
        /// Icons are refreshed on every enable, but events are wired only for initialized
        /// VsImportItem targets. Removing each handler before adding it keeps a single subscription
        /// even if SetCurrentTypeOfElement already added it. The immediate refresh at the end picks
        /// up the model's current state instead of waiting for the next event.
        /// </summary>
        protected virtual void OnEnable()
        {
            SetIconsBaseOnTypeOfElement();
            //If the targetObject is a item from the library(Keep in mind that if the ltem is not finish loading we need to wait for it)
            if (TargetObject is VsImportItem && m_isInitialized)
            {
                VsImportItem vsImportItem = (VsImportItem) TargetObject;
                vsImportItem.OnFormationElementModelUnload += RefreshInteractableButtonsAfterOneFrame;
                vsImportItem.OnEndFullyCreating -= RefreshInteractableButtons;
                vsImportItem.OnEndFullyCreating += RefreshInteractableButtons;
                if (m_callBack != null)
                {
                    vsImportItem.OnEndFullyCreating -= m_callBack;
                    vsImportItem.OnEndFullyCreating += m_callBack;
                }
                
                RefreshInteractableButtons();
            }
        }

        /// <summary>
        /// While disabled, the vignette ignores model creation and unload; OnEnable re-attaches the
        /// handlers and refreshes.
        /// </summary>
        void OnDisable()
        {
            UnsubscribeActions();
        }

        /// <summary>
        /// Runs UnsubscribeActions, then also detaches handlers wired elsewhere:
        /// OnEndFullyAPICreated from ReassignTargetObject, the static Library3dManager visibility
        /// event, and the API name and visibility events. A static event keeps a reference to its
        /// handlers, so it would otherwise still invoke this destroyed vignette.
        /// </summary>
        void OnDestroy()
        {
            
            UnsubscribeActions();

            if (TargetObject is VsImportItem vsImportItem)
            {
                vsImportItem.OnEndFullyCreating -= OnEndFullyAPICreated;
                Library3dManager.OnChange3dModelVisibility -= RefreshEyeIcons;
            }

            if (TargetObject is RvDEItemAPI rvDeItemApi)
            {
                rvDeItemApi.OnNameChanged -= RefreshName;
                rvDeItemApi.OnVisibilityChange -= RefreshEyeIcons;
                rvDeItemApi.OnEndFullyCreating -= OnEndFullyAPICreated;
                
                Library3dManager.OnChange3dModelVisibility -= RefreshEyeIcons;
            }
            
        }

        
        /// <summary>
        /// Shared by OnDisable and OnDestroy, and does nothing for API targets. It also stops a
        /// pending one-frame refresh so that refresh cannot run after the handlers are gone.
        /// </summary>
        private void UnsubscribeActions()
        {
            if (TargetObject is VsImportItem)
            {
                VsImportItem vsImportItem = (VsImportItem) TargetObject;
                vsImportItem.OnEndFullyCreating -= RefreshInteractableButtons;
                if (m_callBack != null)
                {
                    vsImportItem.OnEndFullyCreating -= m_callBack;
                }
                vsImportItem.OnFormationElementModelUnload -= RefreshInteractableButtonsAfterOneFrame;

                if (m_refreshButtonCoroutine != null)
                {
                    StopCoroutine(m_refreshButtonCoroutine);
                }
            }
        }

        /// <summary>
        /// Stores the type read by the icon switch and wires the target's events for that type. For
        /// Modeles3D each handler is removed before it is added, so repeated calls leave one
        /// subscription. For API, the name handler is added on every call, and the visibility
        /// handler only when this vignette is not RefInPool. The four other listed types need no
        /// wiring. Any other value throws ArgumentOutOfRangeException after the field has already
        /// been assigned.
        /// </summary>
        public void SetCurrentTypeOfElement(FormationMenu.GestionElements type)
        {
            m_currentTypeGestionElement = type;
            switch (type)
            {
                case FormationMenu.GestionElements.Modeles3D:
                    if (TargetObject is VsImportItem vsImportItem )
                    {
                        vsImportItem.OnEndFullyCreating -= RefreshInteractableButtons;
                        if (m_callBack != null)
                        {
                            vsImportItem.OnEndFullyCreating -= m_callBack;
                        }
                        vsImportItem.OnFormationElementModelUnload -= RefreshInteractableButtonsAfterOneFrame;

                        vsImportItem.OnEndFullyCreating += RefreshInteractableButtons;
                        if (m_callBack != null)
                        {
                            vsImportItem.OnEndFullyCreating += m_callBack;
                        }

                        vsImportItem.OnFormationElementModelUnload += RefreshInteractableButtonsAfterOneFrame;

                        Library3dManager.OnChange3dModelVisibility -= RefreshEyeIcons;
                        Library3dManager.OnChange3dModelVisibility += RefreshEyeIcons;
                    }

                    break;
                case FormationMenu.GestionElements.API:

                    if (TargetObject is RvDEItemAPI rvDeItemApi)
                    {
                        rvDeItemApi.OnNameChanged += RefreshName;
                        if (this != RefInPool)
                        {
                            rvDeItemApi.OnVisibilityChange += RefreshEyeIcons;
                        }
                    }

                    break;
                case FormationMenu.GestionElements.VRLearning:
                    break;
                case FormationMenu.GestionElements.Document:
                    break;
                case FormationMenu.GestionElements.Annotations:
                    break;
                case FormationMenu.GestionElements.Segmentation:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Handler for the API item's OnNameChanged; re-reads the label text from the item.
        /// </summary>
        private void RefreshName()
        {
            if (TargetObject is RvDEItemAPI rvDeItemApi)
            {
                m_labelVignetteNameToDisplay.text = rvDeItemApi.GetVignetteName();
            }
        }

        public void SetCurrentGestionElementSubType(FormationMenu.GestionElementsSubTypes subType)
        {
            m_currentGestionElementSubType = subType;
        }

        /// <summary>
        /// Re-syncs the type icon and the eye icons only; button interactability is left unchanged.
        /// </summary>
        public virtual void RefreshVignetteInfo()
        {
            SetIconsBaseOnTypeOfElement();
            RefreshEyeIcons();
        }

        /// <summary>
        /// Clearing all three icons first means a type change never leaves two of them visible.
        /// Modeles3D picks an icon by subtype, and any subtype other than Imported or Partage shows
        /// none. API shows the API icon, and the remaining types only log an error and show no
        /// icon.
        /// </summary>
        private void SetIconsBaseOnTypeOfElement()
        {
            m_iconDatatype3DModelImportedGO.SetActive(false);
            m_iconDatatype3DModelPartageGO.SetActive(false);
            m_iconDatatypeAPIGO.SetActive(false);
            switch (m_currentTypeGestionElement)
            {
                case FormationMenu.GestionElements.Modeles3D:
                    switch (m_currentGestionElementSubType)
                    {
                        case FormationMenu.GestionElementsSubTypes.Modeles3D_Imported:
                            m_iconDatatype3DModelImportedGO.SetActive(true);
                            break;
                        case FormationMenu.GestionElementsSubTypes.Modeles3D_Partage:
                            m_iconDatatype3DModelPartageGO.SetActive(true);
                            break;
                    }

                    break;
                case FormationMenu.GestionElements.VRLearning:
                    Debug.LogError(
                        "[FormationElementVignette : SetIconsBaseOnTypeOfElement ] Icon for GestionElements.VRLearning not yet implemented");
                    break;
                case FormationMenu.GestionElements.Document:
                    Debug.LogError(
                        "[FormationElementVignette : SetIconsBaseOnTypeOfElement ] Icon for GestionElements.Document not yet implemented");
                    break;
                case FormationMenu.GestionElements.API:
                    m_iconDatatypeAPIGO.SetActive(true);
                    break;
                case FormationMenu.GestionElements.Annotations:
                    Debug.LogError(
                        "[FormationElementVignette : SetIconsBaseOnTypeOfElement ] Icon for GestionElements.Annotations not yet implemented");
                    break;
                case FormationMenu.GestionElements.Segmentation:
                    Debug.LogError(
                        "[FormationElementVignette : SetIconsBaseOnTypeOfElement ] Icon for GestionElements.Segmentation not yet implemented");
                    break;
                default:
                    break;
            }
        }
        
        

        /// <summary>
        /// Unity cannot start a coroutine on an inactive GameObject, so an inactive vignette skips
        /// this refresh; OnEnable refreshes it later anyway.
        /// </summary>
        void RefreshInteractableButtonsAfterOneFrame()
        {
            if (this.gameObject.activeSelf)
            {
                m_refreshButtonCoroutine = CoroutineRefreshInteractableButtonsAfterOneFrame();
                StartCoroutine(m_refreshButtonCoroutine);
            }
        }

        /// <summary>
        /// yield return null resumes on the next frame, so the buttons read the model's state after
        /// the unload event has finished being raised, not while it is being raised.
        /// </summary>
        IEnumerator CoroutineRefreshInteractableButtonsAfterOneFrame()
        {
            yield return null;
            RefreshInteractableButtons();
        }
        
        /// <summary>
        /// A confirmation window turns every button off; otherwise interactability follows
        /// m_isInitialized. For 3D targets the environment flag is re-read from the item and its
        /// visuals are redrawn. Other targets have no environment mode, so the button is hidden and
        /// dropped from the scroll disabler.
        /// </summary>
        void RefreshInteractableButtons()
        {
            if (IsConfirmationWindowPresent)
            {
                SetInteractableButtons(false);
            }
            else
            {
                SetInteractableButtons(m_isInitialized);
            }
            
            if (TargetObject is VsImportItem vsImportItem)
            {
                m_isEnvironment = vsImportItem.CurrentInteractionLevel == VsImportItem.InteractionLevel.Environment ;
                SetEnvImageColor();
            }
            else
            {
                m_scrollDisabler.RemoveButtonFomButtonList(m_btnEnvironment.gameObject);
                m_btnEnvironment.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Flips the local flag, repaints, then writes the new level to the item. Example: level
        /// Default makes the flag true, and the item is then set to Environment. For non-3D targets
        /// only the flag and the colors change.
        /// </summary>
        public void ButtonSwitchEnvStatus()
        {
            m_isEnvironment = !m_isEnvironment;
            SetEnvImageColor();
            UpdateItemEnvStatus();
        }

        void UpdateItemEnvStatus()
        {
            if (TargetObject is VsImportItem vsImportItem)
            {
                vsImportItem.CurrentInteractionLevel = m_isEnvironment
                    ? VsImportItem.InteractionLevel.Environment
                    : VsImportItem.InteractionLevel.Default;
            }
        }
        
        /// <summary>
        /// The color is set even when the two state images are unassigned; the early return only
        /// skips the image swap. Otherwise exactly one of the two images ends up active.
        /// </summary>
        protected virtual void SetEnvImageColor()
        {
            SetColorsForColorBlock(m_btnEnvironment, !m_isEnvironment ? m_activeColor : m_inactiveColor);
                
            if (m_imgEnvModeActivatedGO == null || m_imgEnvModeNotActivatedGO == null) return;
            
            if (!m_isEnvironment)
            {
                m_imgEnvModeNotActivatedGO.SetActive(true);
                m_imgEnvModeActivatedGO.SetActive(false);
            }
            else
            {
                m_imgEnvModeNotActivatedGO.SetActive(false);
                m_imgEnvModeActivatedGO.SetActive(true);
            }
        }

        /// <summary>
        /// Looks up the target in the menu's currently loaded data and opens the panel for the
        /// matching component on that instance's game object: APILight, APICamera or
        /// AudioSourceObjectBehaviour. Any other target type does nothing. If the lookup yields
        /// null or a non-RvDEItemAPI, the as cast gives null and the following call throws
        /// NullReferenceException.
        /// </summary>
        public void EditApiItem()
        {
            switch (TargetObject)
            {
                case RvDELightItem light:
                    RvDEItemAPI lightItem = m_myMenuImplementationFormationMenu.GetItemInCurrentlyLoadedData(light) as RvDEItemAPI;
                    m_myMenuImplementationFormationMenu.ShowPanelForItem(lightItem.GetGameObject().GetComponent<APILight>());
                    break;
                case RvDECameraItem camera:
                    RvDEItemAPI cameraItem =
                        m_myMenuImplementationFormationMenu.GetItemInCurrentlyLoadedData(camera) as RvDEItemAPI;
                    m_myMenuImplementationFormationMenu.ShowPanelForItem(cameraItem.GetGameObject().GetComponent<APICamera>());
                    break;
                case RvAudioSourceItem audio:
                    RvDEItemAPI audioItem =
                        m_myMenuImplementationFormationMenu.GetItemInCurrentlyLoadedData(audio) as RvDEItemAPI;
                    m_myMenuImplementationFormationMenu.ShowPanelForItem(audioItem.GetGameObject().GetComponent<AudioSourceObjectBehaviour>());
                    break;
            }
        }

        /// <summary>
        /// ColorBlock is a struct, so it is copied, edited and assigned back, because a member of
        /// the returned copy cannot be set in place. Only the normal and selected colors change. A
        /// null button makes this a no-op.
        /// </summary>
        private void SetColorsForColorBlock(VRButton originalBlock, Color newColor)
        {
            if (originalBlock == null) return;
            
            ColorBlock block = originalBlock.colors;
            block.normalColor = newColor;
            block.selectedColor = newColor;
            originalBlock.colors = block;
        }
        
        /// <summary>
        /// Order matters here. Delete is shown and registered before the base call, and the
        /// per-type rules then set eye and teleport. The edit button is handled next. Only at the
        /// end is delete hidden again when m_showBtnDelete is false, with the eye button moved to
        /// the delete button's local position.
        /// </summary>
        public override void SetInteractableButtons(bool areInteractable)
        {
            if (m_showBtnDelete && m_btnDelete != null)
            {
                m_btnDelete.gameObject.SetActive(true);
                m_scrollDisabler.AddButtonToButtonList(m_btnDelete.gameObject);
            }
            
            base.SetInteractableButtons(areInteractable);

            if (TargetObject is VsImportItem vsImportItem)
            {
                ImplementationSetInteractableButtonsVsImportItem(vsImportItem, areInteractable);
                
            }
            else
            {
                // For non-3D targets this branch acts only when a teleport button exists and
                // delete is hidden. With delete shown, eye and teleport keep whatever the base
                // call set.
                if (m_btnTeleport != null)
                {
                    if (!m_showBtnDelete)
                    {
                        // Unity's bool conversion makes an unassigned or destroyed toggle fail
                        // this test, which leaves areInteractable in charge.
                        if (m_toggleInEpisode && !m_toggleInEpisode.isOn)
                        {
                            m_btnEye.interactable = false;
                            m_btnTeleport.interactable = false;
                        }
                        else
                        {
                            m_btnEye.interactable = areInteractable;
                            m_btnTeleport.interactable = areInteractable;
                        }
                    }
                }
            }

            // Editable targets get the edit button activated, while its interactable state is left
            // as is. Non-editable targets keep their active state but lose interactability.
            if (m_btnEdit != null)
            {
                if (IsEditable(TargetObject))
                {
                    m_btnEdit.gameObject.SetActive(true);
                }
                else
                {
                    m_btnEdit.interactable = false;
                }
            }
            if (!m_showBtnDelete && m_btnDelete != null)
            {
                m_btnDelete.gameObject.SetActive(false);
                m_btnEye.transform.localPosition = m_btnDelete.transform.localPosition;
                m_scrollDisabler.RemoveButtonFomButtonList(m_btnDelete.gameObject);
            }
       
        }

        /// <summary>
        /// Returns true only for audio source, camera and light API items, the three types
        /// EditApiItem can open a panel for. A null target or any other type gives false.
        /// </summary>
        private bool IsEditable(IItemVignettable targetObject)
        {
           if (targetObject is not RvDEItemAPI itemAPI)
           {
                return false;
           }
           if (itemAPI is RvAudioSourceItem || itemAPI is RvDECameraItem || itemAPI is RvDELightItem)
           {
               return true;
           }
           
           return false;

        }


        /// <summary>
        /// An open confirmation window disables eye and teleport whatever areInteractable says.
        /// Otherwise both follow areInteractable only once the model is created. A null item, or
        /// one whose model is not built yet, keeps both disabled. m_isFullyInitialized is set only
        /// on the path where the model exists and a teleport button is assigned.
        /// </summary>
        private void ImplementationSetInteractableButtonsVsImportItem(VsImportItem vsImportItem, bool areInteractable)
        {
            if (m_isConfirmationWindowPresent)
            {
                if (m_btnEye != null)
                {
                    m_btnEye.interactable = false;
                }
                if (m_btnTeleport != null)
                {
                    m_btnTeleport.interactable = false;
                }
                
            }
            else
            {

                if (vsImportItem != null && vsImportItem.IsModelCreated())
                {
                    if (m_btnEye != null)
                    {
                        m_btnEye.interactable = areInteractable;
                    }
                    
                    //Activate it id FormationMenu and Desactivate in Episode
                    if (m_btnTeleport != null)
                    {
                        m_btnTeleport.interactable = areInteractable;
                        m_isFullyInitialized = true;
                    }
                }
                else
                {
                    if (m_btnEye != null)
                    {
                        m_btnEye.interactable = false;
                    }

                    if (m_btnTeleport != null)
                    {
                        m_btnTeleport.interactable = false;
                    }

                }
            }
        }

        /// <summary>
        /// The null-conditional skips the vignette manager when there is none. Removal from the
        /// formation runs in both cases.
        /// </summary>
        public override void ConfirmDeleteTarget()
        {
            GlobalManager.Instance.VignetteGestionManager?.DeleteVignetteFormationElement(this);
            m_myMenuImplementationFormationMenu.RemoveElementFromFormation(TargetObject);
        }

        
        /// <summary>
        /// Three outcomes. LevelDesignAssetBundle items teleport to the bundle's bounds in
        /// POINT_CLOUD_MODE with no holder object, without loading the model. Created models
        /// teleport to bounds recomputed from their linked group's game objects, using the item's
        /// holder and app state. Otherwise a six-second notification is shown, immediately if
        /// initial loading has ended or else on LaunchingBehaviour.OnEndInitialLoadingAction.
        /// </summary>
        protected virtual void ImplementationTeleportVsImportItem(VsImportItem vsImportItem)
        {
            Bounds tpBounds;
            
            //If The Model is a assetBundle we need to do a teleport that way for optimisation
            // since the assetBundle can contain a large point cloud we can't load it for the information of the vsImportItemBounds 
            if (vsImportItem.ItemDataType == VsImportItem.VSItemDataType.LevelDesignAssetBundle)
            {
                tpBounds = vsImportItem.GetAssetBundleBounds();
                m_myMenuImplementationFormationMenu.TeleportTo3dModel(tpBounds, (GameObject)null, vsImportItem.Name, AppState.PossibleStates.POINT_CLOUD_MODE);
                return;
            }
            
            if (vsImportItem.IsModelCreated())
            {
                List<GameObject> objectsGO = vsImportItem.GetGameObjectsForGroup(vsImportItem.ItemGroupLinked);
                tpBounds = GlobalManager.Instance.Manager3D.RecalculateCurrentBounds(objectsGO);
                
                m_myMenuImplementationFormationMenu.TeleportTo3dModel(tpBounds, vsImportItem.Holder, vsImportItem.Name,
                    vsImportItem.AppState);
            }
            else
            {
                string notificationMessage = LocalizationUtil.GetLocalizedString("Tablette",
                    "FormationElementNotLoadedPleaseLoadIt");
                if (LaunchingBehaviour.InitialLoadingEnded)
                {
                    NotificationManager.Get().CreateTemporaryNotification(notificationMessage, 6f);
                    return;
                }
                
                // Each press before loading ends adds its own handler, so each press produces one
                // notification when the event is raised.
                LaunchingBehaviour.OnEndInitialLoadingAction += () =>
                {
                    NotificationManager.Get().CreateTemporaryNotification(notificationMessage, 6f);
                    return;
                };
                
            }
        }

        /// <summary>
        /// The destination is the game object of the matching item in the menu's currently loaded
        /// data, and the app state comes from the original target. If no such item is found, the
        /// method only logs an error and does not move the player.
        /// </summary>
        protected  virtual void ImplementationTeleportRvDEItemAPI(RvDEItemAPI itemAPITargetOBject)
        {
            //Pour éviter que la formation ne soit instancié
            RvDEItemAPI itemInFormation = m_myMenuImplementationFormationMenu.GetItemInCurrentlyLoadedData(itemAPITargetOBject) as RvDEItemAPI;
            if (itemInFormation != null)
            {
                Transform targetTransform = itemInFormation.GetGameObject().transform;
                AppState.PossibleStates targetAppState = itemAPITargetOBject.GetAppState();
                
                SimpleTeleportInFaceToDistance(targetTransform, targetAppState);
            }
            else
            {
                Debug.LogError("[FormationElementVignette : ImplementationTeleportRvDEItemAPI ] itemInFormation was not found, or it is not a RvDEItemAPI");
            }

        }

        /// <summary>
        /// Places the player distanceToTarget units behind the target along its forward axis,
        /// facing the target's position. Example: a target at (2,0,5) with forward (0,0,1) and
        /// distance 1 gives (2,0,4), looking at (2,0,5).
        /// </summary>
        protected void SimpleTeleportInFaceToDistance(Transform targetTransform, AppState.PossibleStates targetAppState, float distanceToTarget = 1f)
        {
            Vector3 targetPositionInFormation = targetTransform.position;
            
            //pour les api
            Vector3 farTeleportPosition = targetPositionInFormation + targetTransform.forward * -1f * distanceToTarget;
            
            Vector3 farTeleportLookAtPosition = targetPositionInFormation;
            
            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(farTeleportPosition,
                farTeleportLookAtPosition, targetTransform.gameObject, "", targetAppState);
        }
        
        

        /// <summary>
        /// Re-runs the full refresh because SetInteractableButtons reads m_showBtnDelete both to
        /// show or hide delete and to decide whether the episode toggle gates eye and teleport.
        /// </summary>
        public void SetShowDeleteButton(bool showDeleteButton)
        {
            m_showBtnDelete = showDeleteButton;
            RefreshInteractableButtons();
        }

        /// <summary>
        /// Keeps the scroll disabler consistent with which of the two controls is visible. The edit
        /// button is registered only on the toggle path and is not removed on the other path.
        /// </summary>
        public void ShowToggleForEpisodes(bool showToggle)
        {
            m_toggleInEpisodeGO.SetActive(showToggle);
            m_btnUnsubscribeGO.SetActive(!showToggle);
            if (showToggle)
            {
                m_scrollDisabler.AddButtonToButtonList(m_toggleInEpisodeGO);
                m_scrollDisabler.RemoveButtonFomButtonList(m_btnUnsubscribeGO);
                m_scrollDisabler.AddButtonToButtonList(m_btnEdit.gameObject);
            }
            else
            {
                m_scrollDisabler.RemoveButtonFomButtonList(m_toggleInEpisodeGO);
                m_scrollDisabler.AddButtonToButtonList(m_btnUnsubscribeGO);
            }
        }

        /// <summary>
        /// SetIsOnWithoutNotify changes the value without invoking the toggle's onValueChanged
        /// listeners, and the switch visuals are then refreshed from the new value.
        /// </summary>
        public void SetIsElementInCurrentEpisode(bool isInEpisode)
        {
            m_toggleInEpisode.SetIsOnWithoutNotify(isInEpisode);
            m_switchToggleInEpisode.RefreshToggleVisualsByToggleValue();
        }
        
        /// <summary>
        /// A null target does nothing. VsImportItem is tested before RvDEItemAPI, and any other
        /// target type only logs an error.
        /// </summary>
        public override void ButtonTeleportToTarget()
        {
            if (TargetObject == null) return;
            
            if (TargetObject is VsImportItem vsImportItem)
            {
                ImplementationTeleportVsImportItem(vsImportItem);
            }
            else
            {
                if (TargetObject is RvDEItemAPI rvDeItemApi)
                {
                    ImplementationTeleportRvDEItemAPI(rvDeItemApi);
                }
                else
                {
                    // Normalement impossible
                    Debug.LogError("[FormationElementVignette : ButtonTeleportToTarget ] Not yet implemented. Cant execute the teleportation");
                }
           
            }
        }

        

        /// <summary>
        /// Reads the toggle's already-changed value. When checked, the element is added to the
        /// current episode, and RefreshTarget then points this vignette at the episode's or
        /// formation's copy. When unchecked, the element is removed and 3D targets have eye and
        /// teleport forced off before RefreshInteractableButtons recomputes them through
        /// SetInteractableButtons. Both paths end by refreshing the buttons and the eye icons.
        /// </summary>
        public void ToggleInEpisode()
        {
            if (m_toggleInEpisode.isOn)
            {
                m_myMenuImplementationFormationMenu.AddElementToEpisodeByToggle(TargetObject);
                RefreshTarget();

            }
            else
            {
                m_myMenuImplementationFormationMenu.RemoveElementFromEpisodeByToggle(TargetObject);

               // Pour avoir un jolie bouton on passe le boutton teleoprt en fake 
                VsImportItem vsImportItem = TargetObject as VsImportItem;
                if (vsImportItem != null)
                {
                    ImplementationSetInteractableButtonsVsImportItem(vsImportItem, false);
                }
                
            }
            RefreshInteractableButtons();
            RefreshEyeIcons();
        }

        /// <summary>
        /// The current episode takes priority over the current formation; with neither,
        /// TargetObject stays as it is.
        /// </summary>
        public void RefreshTarget()
        {
            
            FormationStep currentEpisode =  m_myMenuImplementationFormationMenu.GetCurrentEpisode();
            FormationUnit currentFormation = m_myMenuImplementationFormationMenu.GetCurrentFormation();
            if (currentEpisode != null)
            {
                ReassignTargetObject(currentEpisode);
            } 
            else if (currentFormation != null  )
            {
                
                ReassignTargetObject(currentFormation);
            }
            else
            {
                return;
            }

        }

        

        /// <summary>
        /// For a 3D target, finds the item with the same uuid in the given data. If there is none,
        /// the target stays unchanged and no handlers are added. Otherwise the data is pointed at
        /// this menu, a deferred visualization refresh is stored in m_callBack, three handlers are
        /// subscribed, and the holder becomes the target. For an API target, the item found in the
        /// menu's currently loaded data replaces the target when one exists.
        /// </summary>
        private void ReassignTargetObject(FormationData currentFormationData)
        {
            IItemVignettable currentTargetObject = TargetObject;
            
            if ( currentTargetObject is VsImportItem vsImportItem)
            {
                VsImportItem holder = currentFormationData.GetImportItemsByUuid(vsImportItem);
                if (holder == null) return;
                
                currentFormationData.SetFormationMenu(m_myMenuImplementationFormationMenu);
                
                //L'action permet de CentreFormation mais avec un sursis puisqu'il ne faut pas le centrer mainetant
                m_callBack = () => { currentFormationData.RefreshVisualization(holder);};
                
                
                // OnEndFullyAPICreated removes itself when it runs. The other two handlers stay
                // attached until UnsubscribeActions or SetCurrentTypeOfElement removes them from
                // the new target.
                holder.OnEndFullyCreating += RefreshInteractableButtons;
                holder.OnEndFullyCreating += OnEndFullyAPICreated;
                holder.OnEndFullyCreating += m_callBack;
                TargetObject = holder;
            }
            else if (currentTargetObject is RvDEItemAPI itemAPI)
            {
                //Cette branche prend en charge le cas ou l'on créer une nouvelle épisode, on est donc pas entie dans les épisodes.
                //Si une des API a été déjà été editer depuis la formation, l'item dans en dataHolder de FORMATION à changer et la référnence a fait disparaître l'objet.
                // Dans ce cas on en reconstruit une au niveau de la données principal de FormationMenu
                RvDEItemAPI  targetItemAPI = m_myMenuImplementationFormationMenu.GetItemInCurrentlyLoadedData(itemAPI) as RvDEItemAPI;
                if (targetItemAPI != null)
                {
                    targetItemAPI.OnEndFullyCreating += OnEndFullyAPICreated;
                    TargetObject = targetItemAPI;
                }
            }
        }

        /// <summary>
        /// One-shot handler: once creation finishes it reads the target's visibility, unsubscribes
        /// itself and sets the eye icons. A 3D target without a display context counts as visible,
        /// and an unrecognized target type leaves the value at true. The icons change only when
        /// both are assigned.
        /// </summary>
        public void OnEndFullyAPICreated()
        {

            bool targetObjectVisibility = true;
            if (TargetObject is VsImportItem vsImportItem)
            {
                targetObjectVisibility = IsImportItemVisible(vsImportItem);
                vsImportItem.OnEndFullyCreating -= OnEndFullyAPICreated;
                

            }
            else if (TargetObject is RvDEItemAPI rvDeItemApi)
            {
                targetObjectVisibility = rvDeItemApi.Visible;
                rvDeItemApi.OnEndFullyCreating -= OnEndFullyAPICreated;
            }
            if (m_eyeDisabledIcon != null && m_eyeEnabledIcon != null)
            {
                m_eyeEnabledIcon.SetActive(targetObjectVisibility);
                m_eyeDisabledIcon.SetActive(!targetObjectVisibility);
            }
        }

        /// <summary>
        /// Uses activeInHierarchy, so it returns false whenever the vignette or any parent is
        /// inactive, even if the enabled icon itself is active.
        /// </summary>
        public override bool EyeIconStatusIsDisplayed()
        {
            return m_eyeEnabledIcon.activeInHierarchy;
            
        }

        /// <summary>
        /// Sets visibility to b instead of flipping it. API targets change only while their game
        /// object exists; otherwise the call does nothing.
        /// </summary>
        public override void ForceToggleTargetVisibility(bool b)
        {
            if (TargetObject is VsImportItem vsImportItem)
            {
                Model3DManager.SetModelVisibilityInApp(vsImportItem,  b);
                GlobalManager.Instance.Library3dManager?.InvokeModelVisibilityChanged();
            }
            else if(TargetObject is RvDEItemAPI rvDeItemApi)
            {
                if (rvDeItemApi.GetGameObject())
                {
                    rvDeItemApi.Visible = b;
                }
            }
        }
        
        /// <summary>
        /// Handler for the static Library3dManager visibility event and the API item's
        /// OnVisibilityChange. It returns at once when the enabled icon is missing.
        /// </summary>
        private void RefreshEyeIcons()
        {
            if (!m_eyeEnabledIcon)
            {
                return;
            }
            
            // Unity's bool conversion of this is false once the component is destroyed, yet a
            // subscribed delegate can still call it. For API targets, OnDestroy is then run to
            // detach its handlers.
            if (!(bool)this)
            {
                Debug.LogError($"[Vignette] Should not be {this}, {TargetObject}"); 
                if (TargetObject is RvDEItemAPI)
                {
                    OnDestroy();
                }
                return;
            }
            
            // 3D targets show the display context's visibility. API targets without a game object
            // show the disabled icon. With delete hidden, an unchecked episode toggle also forces
            // the disabled icon whatever the item's own Visible value is.
            if (TargetObject is VsImportItem vsImportItem)
            {
                
                bool show = IsImportItemVisible(vsImportItem);

                m_eyeEnabledIcon.SetActive(show);
                m_eyeDisabledIcon.SetActive(!show);
            }
            else if (TargetObject is RvDEItemAPI rvDeItemApi)
            {
                if (rvDeItemApi.GetGameObject())
                {
                    if (m_showBtnDelete)
                    {
                        m_eyeEnabledIcon.SetActive(rvDeItemApi.Visible);
                        m_eyeDisabledIcon.SetActive(!rvDeItemApi.Visible); 
                    }
                    else
                    {
                        if (m_toggleInEpisode && !m_toggleInEpisode.isOn)
                        {
                            m_eyeEnabledIcon.SetActive(false);
                            m_eyeDisabledIcon.SetActive(true);
                        }
                        else
                        {
                            m_eyeEnabledIcon.SetActive(rvDeItemApi.Visible);
                            m_eyeDisabledIcon.SetActive(!rvDeItemApi.Visible); 
                        }
                        
                    }
                   
                    
                }
                else
                {
                    m_eyeEnabledIcon.SetActive(false);
                    m_eyeDisabledIcon.SetActive(true);
                }
            }
        }

        /// <summary>
        /// A null MainDisplayContext counts as visible; otherwise the result is the context's
        /// IsVisible.
        /// </summary>
        private bool IsImportItemVisible(VsImportItem vsImportItem)
        {
            if (vsImportItem.MainDisplayContext == null)
            {
                return true; //This happened exceptionnally whene we load an episode with missing 3D model
            }

            
            return vsImportItem.MainDisplayContext.IsVisible;

        }

        /// <summary>
        /// Flips visibility from the current state. Because a null display context reads as
        /// visible, the first press on such a 3D item asks to hide it. API targets flip Visible
        /// only while their game object exists.
        /// </summary>
        public override void ButtonToggleTargetVisibility()
        {
            if (TargetObject is VsImportItem vsImportItem)
            {
                bool isVisible = IsImportItemVisible(vsImportItem);
                
                Model3DManager.SetModelVisibilityInApp(vsImportItem,  !isVisible);
                GlobalManager.Instance.Library3dManager?.InvokeModelVisibilityChanged();
            }
            else if(TargetObject is RvDEItemAPI rvDeItemApi)
            {
                if (rvDeItemApi.GetGameObject())
                {
                    rvDeItemApi.Visible = !rvDeItemApi.Visible;
                }
            }
        }
        
    }
}
