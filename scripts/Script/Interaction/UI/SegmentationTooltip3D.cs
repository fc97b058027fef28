/*
 * Shows a 3D tooltip for one segmentation item. It fills expandable information lists with the
 * item's models, position, rotation, scale, dimensions and volume, and handles fold, anchor and
 * edit-mode transitions. SetModel3DInfo binds the tooltip to the item's events. Entering edit mode
 * moves the model (and its point cloud, when present) under an instantiated holder whose
 * ObjectController drives gizmo and free-hand transforms. The item transform is saved at the end
 * of each interaction. A static field keeps at most one tooltip in edit mode at a time, and a
 * license flag gates the edit and visibility controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Nova;
using Script._3DModelDisplay;
using Script.AbstractClasses;
using static Script.General.AppState;
using Script.General.Managers;
using Script.IHM;
using Script.IHM.Premises;
using Script.InfoActions;
using Script.Interaction;
using Script.Interaction.SelectionSystem;
using Script.Interaction.Tools;
using Script.Interfaces;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using Script.Segmentation;
using Script.Tools.InfobulleNova;
using Script.Util;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using VS;
using VS.Interaction;
using VS.Util;
using Valve.VR.InteractionSystem;
using Math = System.Math;
using SpecificOperation = Script.Interaction.UI.Tooltip3D.SpecificOperation;

namespace Script.Interaction.UI
{
    /// <summary>
    /// Implements IItemVignettable so Start can request an info-action vignette for this tooltip
    /// and OnDestroy can delete it again.
    /// </summary>
    public class SegmentationTooltip3D : ToolTipModel3D, IItemVignettable
    {
        [SerializeField] private global::Nova.UIBlock2D m_body;
        [SerializeField] private InterfaceController m_interfaceController;
        [SerializeField] private GameObject m_objectControllerPrefab;
        /// <summary>
        /// m_advancedOptions, m_advancedTransform and m_moreInformations are panels that replace
        /// m_body; the Open/Close methods below hide the body while one of them is shown.
        /// </summary>
        [SerializeField] private global::Nova.UIBlock2D m_advancedOptions;
        [SerializeField] private global::Nova.UIBlock2D m_advancedTransform;
        [SerializeField] private global::Nova.UIBlock2D m_moreInformations;
        [SerializeField] private GameObject m_keyboardGo;
        [SerializeField] private AdvancedOptionsController m_advancedOptionsController;
        [SerializeField] private AdvancedTransformController m_advancedTransformController;
        [SerializeField] private FleetingBehaviour m_fleetingBehaviour;

        [SerializeField] Button m_editButton;
        [SerializeField] GameObject m_prefabTabletInfoActions;
        [SerializeField] GameObject m_prefabTabletSegmentation;
        /// <summary>
        /// The mask is active outside edit mode and hidden by EnterEditMode; Start moves it to the
        /// end of its parent's children.
        /// </summary>
        [SerializeField] GameObject m_mask;

        [SerializeField] private Button m_hideOrShowButton;
        
        
        [SerializeField] private Button m_translationButton;
        [SerializeField] private Button m_rotationButton;
        [SerializeField] private Button m_rescaleButton;
        [SerializeField] Button m_advancedOptionsButton;
        [SerializeField] private Button m_freeButton;
        [SerializeField] private Button m_segmentationButton;
        [SerializeField] private Button m_freeAdvancedOptionsButton;
        [SerializeField] private TMPro.TextMeshProUGUI m_standardInformations;
        [SerializeField] private TMPro.TextMeshProUGUI m_standardInformationsAttributes;
        [SerializeField] private TextMeshPro m_groupe;
        [SerializeField] private TextMeshProUGUI m_comments;
        [SerializeField] Transform m_standardInformationContent;
        [SerializeField] Transform m_standardAttributeContent;
        [SerializeField] Transform m_advancedInformationContent;
        [SerializeField] GameObject m_moreInformationContent;
        [SerializeField] GameObject m_informationListItem;
        [SerializeField] GameObject m_infoBulleListItem;

        /// <summary>
        /// Used with a 0.25 margin in CheckIfRemoveOrientation. The face-player component is
        /// removed below 1.75 and added beyond 2.25, so between those distances nothing changes and
        /// the component does not flicker around 2.
        /// </summary>
        private const float THRESHOLD_DISTANCE_FOR_ORIENTATION = 2f;
        /// <summary>
        /// Vertical drop below the head used when placing a VR tablet in SpawnTabletteInVR.
        /// </summary>
        private const float MIN_DISTANCE_TO_PREVENT_OVERLAPPING = 0.25f;
        /// <summary>
        /// Combines the folded and anchored flags. SwitchFleetingState flips only the folded half
        /// and AnchorInWorld flips only the anchored half; the Unknown value makes both throw.
        /// </summary>
        private TooltipParamStatus m_currentTooltipStatus;
        /// <summary>
        /// Holds the coroutine started by SwitchFleetingState or AnchorInWorld; it is non-null only
        /// until the end of the frame in which one of them ran.
        /// </summary>
        private IEnumerator m_waitBetweenTwoOperationsCoroutine = null;

        private Rigidbody m_rigidbody = null;
        private Throwable m_throwable = null;
        /// <summary>
        /// Starts folded and is toggled with m_currentTooltipStatus; it is also passed to the
        /// fleeting behaviour as its folded state.
        /// </summary>
        private bool m_isFolded = true;
        /// <summary>
        /// Every list row instantiated by RefreshInformation is recorded here so the next refresh
        /// can destroy them all first.
        /// </summary>
        private List<GameObject> m_listItems = new List<GameObject>();
        private SegmentationItemBehaviour m_segmentationItem;
        
        public SegmentationItemBehaviour SegmentationItem => m_segmentationItem;

        private InteractionMode m_currentInteractionMode;
        /// <summary>
        /// World-space bounding box of the current envelope's renderer, with its volume rounded to
        /// three decimals; both are set by UpdateCurrentBounds.
        /// </summary>
        private Bounds m_currentBounds;
        private float m_currentVolumeBasedOnBounds;
        
        /// <summary>
        /// Holder created in edit mode. The model is parented under it, and its ObjectController
        /// applies gizmo and free-hand transforms.
        /// </summary>
        private GameObject m_holderGo = null;
        private ObjectController m_holderObjectController = null;
        /// <summary>
        /// Where the model goes back to on exit; it is always set to the SegmentationManager
        /// transform, whatever the model's parent was before.
        /// </summary>
        private Transform m_originalParent;

        private static readonly int OnClick = Animator.StringToHash("OnClick");

        /// <summary>
        /// The tooltip currently in edit mode. When another tooltip enters edit mode, it first
        /// makes this one exit.
        /// </summary>
        private static SegmentationTooltip3D s_onlyEditInstance = null;

        public override GameObject GetChapeau()
        {
            // Returns the holder created by the last EnterEditMode.
            return m_holderGo;
        }

        public override void InitializeButtons()
        {
        }

        public override void SetNewLocationAppState(PossibleStates appState)
        {
            //The segementation items handles its appstate its own way but do not block other 'modals';
            m_segmentationItem.CurrentState = appState;
        }

        public override void SaveCurrentState(SpecificOperation operation)
        {
            // Ignores the operation and finishes like the end of a gizmo interaction: the item
            // transform is saved and the bounds recomputed.
            GizmoInteractionEnd();
        }

        public override void OnClickInitialStateButton()
        {
        }

        public override void OnClickBuildStateButton()
        {
        }

        public override void InitialStateMode()
        {
        }

        public override void BuildStateMode()
        {
        }

        public override void DestroyMessage()
        {
        }
        
     
        protected override void Awake()
        {
            base.Awake();
            // Each controller is fetched from its panel. The options controller is fetched only
            // when none is assigned, but the transform controller is replaced whenever its panel
            // exists.
            if (m_advancedOptions && !m_advancedOptionsController) m_advancedOptionsController = m_advancedOptions.GetComponent<AdvancedOptionsController>();
            if (m_advancedTransform)
                m_advancedTransformController = m_advancedTransform.GetComponent<AdvancedTransformController>();
        }

        public override void SetModel3DInfo(ModelInfo modelInfo, GameObject linkedObject)
        {
            // After the base call, the segmentation behaviour is read from m_linkedObject. The
            // four subscriptions are removed again in OnDestroy.
            base.SetModel3DInfo(modelInfo, linkedObject);
            m_segmentationItem = m_linkedObject.GetComponent<SegmentationItemBehaviour>();
            if (m_segmentationItem)
            {
                m_segmentationItem.OnStartItemSegmentation += OnSegmentationStart;
                m_segmentationItem.OnCompleteItemSegmentation += OnSegmentationComplete;
                m_segmentationItem.OnDestroyed += OnSegmentationItemDestroyed;
                m_segmentationItem.OnVisibilityChange += RefreshVisibilityButton;
            }
            // RefreshInformation reads m_segmentationItem's envelope and transform, so this needs
            // the linked object to carry a SegmentationItemBehaviour.
            RefreshInformation();
        }

        private void OnSegmentationStart(SegmentationItemBehaviour arg0)
        {
            // Clears the transform toggles and leaves gizmo mode, so no gizmo is active on the
            // item while it is being segmented.
            ResetButtonStates();
            m_holderObjectController?.QuitGizmoMode();
        }

        private void OnSegmentationComplete(SegmentationItemBehaviour arg0)
        {
            // Once segmentation finishes, rescaling stays available only for an item that is not
            // segmented.
            if (m_segmentationItem) EnableButton(m_rescaleButton, !m_segmentationItem.IsSegmented);
        }

        private void OnEnable()
        {
            // Rebuilds the localized lists on a language change, but only while this tooltip is
            // enabled.
            LocalizationSettings.SelectedLocaleChanged += RefreshInformationsEvent;
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= RefreshInformationsEvent;
        }

        void Start()
        {
            // Transform and options buttons stay disabled until EnterEditMode enables them.
            if (m_translationButton) m_translationButton.enabled = false;
            if (m_rescaleButton) m_rescaleButton.enabled = false;
            if (m_rotationButton) m_rotationButton.enabled = false;
            if (m_advancedOptionsButton) m_advancedOptionsButton.enabled = false;
            // Without the segmentation license, the edit toggle is disabled and the hide/show
            // button made non-interactive.
            if (!CheckForEditionFlag())
            {
                SetEditableProperty(false);
                SetVisiblePropertyLocked(false);
            }
            m_mask.transform.SetAsLastSibling();
            if (CheckForEditionFlag()) RefreshVisibilityButton();
            // Requests the info-action vignette for this tooltip, then sends its current info.
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.InfoAction, null, this);
            GlobalManager.Instance.VignetteGestionManager.SendUpdateMyInfo(this);
        }

        /// <summary>
        /// With disableInteraction false, the button stays enabled and interactable even when
        /// canBeEdited is false; only its CustomButtonBoolean is disabled and stops reacting to
        /// state changes.
        /// </summary>
        private void SetEditableProperty(bool canBeEdited, bool disableInteraction = true)
        {
            if (!m_editButton) return;
            var customButton = m_editButton.gameObject.GetComponent<CustomButtonBoolean>();
            if (customButton)
                customButton.enabled = canBeEdited;
            m_editButton.enabled = canBeEdited || !disableInteraction;
            m_editButton.interactable = canBeEdited || !disableInteraction;
            if(!canBeEdited) customButton.DisableListenerChangeState();
        }

        private void SetVisiblePropertyLocked(bool isVisible)
        {
            // The argument sets only whether the hide/show button can be clicked, not the item's
            // visibility.
            m_hideOrShowButton.interactable = isVisible;
        }
        
        /// <summary>
        /// Toggles folded/unfolded while keeping the anchored half. For example, FoldedAnchored
        /// becomes UnfoldedAnchored. The animator trigger fires only for direct commands, so
        /// indirect calls change state without playing the click animation.
        /// </summary>
        public void SwitchFleetingState(bool isDirectCommand = true)
        {
            m_waitBetweenTwoOperationsCoroutine = WaitBetweenTwoOperations();
            StartCoroutine(m_waitBetweenTwoOperationsCoroutine);
            switch (m_currentTooltipStatus)
            {
                case TooltipParamStatus.FoldedNotAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.UnfoldedNotAnchored;
                    break;
                case TooltipParamStatus.FoldedAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.UnfoldedAnchored;
                    break;
                case TooltipParamStatus.UnfoldedNotAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.FoldedNotAnchored;
                    break;
                case TooltipParamStatus.UnfoldedAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.FoldedAnchored;
                    break;
                case TooltipParamStatus.Unknown:
                default:
                    // Unknown or any unlisted value throws after the wait coroutine has already
                    // been started.
                    throw new ArgumentOutOfRangeException();
            }

            m_isFolded = !m_isFolded;
            
            if(m_fleetingBehaviour) m_fleetingBehaviour.SetState(m_isFolded);
            
            if(isDirectCommand) m_animator?.SetTrigger(OnClick);
        }
        
        IEnumerator WaitBetweenTwoOperations()
        {
            // Clears the handle after the end of the frame, so a non-null handle means an anchor
            // or fold operation ran this frame.
            yield return new WaitForEndOfFrame();
            m_waitBetweenTwoOperationsCoroutine = null;
        }

        /// <summary>
        /// Anchors first if needed and cancels the pending wait, then unfolds only when folded.
        /// Repeated calls leave the tooltip anchored and unfolded instead of toggling.
        /// </summary>
        public override void AnchorAndUnfold()
        {
            if (!IsAnchoredInWorld)
            {
                AnchorInWorld(true);
                if (m_waitBetweenTwoOperationsCoroutine != null)
                    StopCoroutine(m_waitBetweenTwoOperationsCoroutine);
                m_waitBetweenTwoOperationsCoroutine = null;
            }
            if (m_isFolded) SwitchFleetingState(true);
                
        }
        /// <summary>
        /// Called every frame from Update and does nothing for a tooltip held in hand. Example:
        /// with the component present at 1.9 m it is kept; at 1.7 m it is destroyed; moving back
        /// out to 2.3 m adds a new one.
        /// </summary>
        private void CheckIfRemoveOrientation()
        {
            if (!IsAnchoredInWorld) return;
            var player = Player.instance.headCollider.transform.position;
            var tooltip = transform.position;
            if (m_orientationBehavior)
            {
                if (Vector3.Distance(player,tooltip)<THRESHOLD_DISTANCE_FOR_ORIENTATION-0.25f)
                {
                    Destroy(m_orientationBehavior);
                    m_orientationBehavior = null;
                }

                return;
            }
            if (Vector3.Distance(player,tooltip)>THRESHOLD_DISTANCE_FOR_ORIENTATION+0.25f) {
                if (m_orientationBehavior)
                {
                    Debug.LogErrorFormat("[TOOLTIP3D] There shouldn't be an orientation behavior. See why");
                    Destroy(m_orientationBehavior);
                }
                m_orientationBehavior = gameObject.AddComponent<AlwaysFacePlayer>();
            }
        }
        
        /// <summary>
        /// Toggles between anchored in the world and held in hand. It swaps the matching set of
        /// components and flips only the anchored half of the status.
        /// </summary>
        public void AnchorInWorld(bool isDirectCommand = true)
        {
            m_waitBetweenTwoOperationsCoroutine = WaitBetweenTwoOperations();
            StartCoroutine(m_waitBetweenTwoOperationsCoroutine);

            //If we click to anchor it
            if (!IsAnchoredInWorld)
            {
                AddComponentsForAnchoredInWorld();    
            }
            //If we click to put it back in the hand
            else
            {
                DestroyComponentsForNotAnchoredInWorld();
            }
            

            switch (m_currentTooltipStatus)
            {
                case TooltipParamStatus.FoldedNotAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.FoldedAnchored;
                    break;
                case TooltipParamStatus.FoldedAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.FoldedNotAnchored;
                    break;
                case TooltipParamStatus.UnfoldedNotAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.UnfoldedAnchored;
                    break;
                case TooltipParamStatus.UnfoldedAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.UnfoldedNotAnchored;
                    break;
                case TooltipParamStatus.Unknown:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reuses any component already on the object and adds only what is missing. The rigidbody
        /// is kinematic without gravity, so the tooltip moves only when the hand moves it. Fresh
        /// empty hand events replace any previous listeners.
        /// </summary>
        private void AddComponentsForAnchoredInWorld()
        {
            
            if (!m_defaultSelectionnable)
            {
                m_defaultSelectionnable = gameObject.GetComponent<DefaultSelectionnable>();
                if (!m_defaultSelectionnable) m_defaultSelectionnable = gameObject.AddComponent<DefaultSelectionnable>();    
                m_defaultSelectionnable.m_trashType  = DefaultSelectionnable.TrashableType.Annotation;
            }
            
            if (!m_rigidbody)
            {
                m_rigidbody = gameObject.GetComponent<Rigidbody>();
                if (!m_rigidbody) m_rigidbody = gameObject.AddComponent<Rigidbody>();
                m_rigidbody.isKinematic = true;
                m_rigidbody.useGravity = false;
            }

            if (!m_throwable)
            {
                m_throwable = gameObject.GetComponent<VSThrowable>();
                if (!m_throwable)
                {
                    m_throwable = gameObject.AddComponent<VSThrowable>();
                    // The DetachFromOtherHand flag is cleared only on a newly added throwable, not
                    // on one that already existed.
                    m_throwable.attachmentFlags &= ~Hand.AttachmentFlags.DetachFromOtherHand;
                }
                m_throwable.onPickUp = new HandEvent();
                m_throwable.onDetachFromHand = new HandEvent();
            }

            // An anchored tooltip has no fleeting behaviour, so SwitchFleetingState skips SetState
            // while it is anchored.
            if (m_fleetingBehaviour) Destroy(m_fleetingBehaviour);
            m_fleetingBehaviour = null;

            var uiLayer = LayerMask.NameToLayer("UI");
            // Moves this object to the UI layer unless it is already on that layer.
            if(gameObject.layer != uiLayer) GameObjectUtil.ChangeLayerTo(this.gameObject, uiLayer, false);
        }

        /// <summary>
        /// Reverses AddComponentsForAnchoredInWorld. The references are nulled so a later anchor
        /// adds new components instead of reusing destroyed ones.
        /// </summary>
        private void DestroyComponentsForNotAnchoredInWorld()
        {
            if(m_throwable)Destroy(m_throwable);
            if(m_rigidbody)Destroy(m_rigidbody);
            if(m_defaultSelectionnable)Destroy(m_defaultSelectionnable);
            
            m_throwable = null;
            m_rigidbody = null;
            m_defaultSelectionnable = null;

            if (!PhotonNetworkManager.IsConnectedToRoom)
            {
                m_fleetingBehaviour = gameObject.AddComponent<FleetingBehaviour>();
                // The new fleeting behaviour starts its coroutine on Start only when the tooltip
                // is folded.
                m_fleetingBehaviour.m_startCoroutineOnStart = m_isFolded;
            }
            else
            {
                m_fleetingBehaviour = gameObject.AddComponent<FleetingBehaviour>();
                m_fleetingBehaviour.m_startCoroutineOnStart = m_isFolded;
            }

            // A tooltip held in hand always faces the player.
            if (!m_orientationBehavior)
            {
                m_orientationBehavior = gameObject.AddComponent<AlwaysFacePlayer>();
            }
        }

        /// <summary>
        /// Runs from Start and on every visibility change of the item. The toggle image is synced
        /// only when licensed. A visible item in Normal mode enters edit mode, and any call while
        /// in Edition exits it, whatever the visibility.
        /// </summary>
        private void RefreshVisibilityButton()
        {
            if (CheckForEditionFlag())
                m_hideOrShowButton.GetComponent<CustomButtonBoolean>().SetState(m_segmentationItem.Visible);
            if(m_segmentationItem.Visible && m_currentInteractionMode==InteractionMode.Normal)
                EnterEditMode();
            else if (m_currentInteractionMode == InteractionMode.Edition)
                ExitEditMode();
        }

        public void SwitchVisibilityMode()
        {
            if(!CheckForEditionFlag()) return;
            // Setting Visible is expected to raise OnVisibilityChange, which reaches
            // RefreshVisibilityButton through the subscription made in SetModel3DInfo.
            m_segmentationItem.Visible = !m_segmentationItem.Visible;   
        }

        /// <summary>
        /// True only when the license manager exists, its segmentation feature flag is set, and
        /// model info is present. A missing manager logs an error. Every other false result shows a
        /// temporary notification with a duration of 6.
        /// </summary>
        private bool CheckForEditionFlag()
        {
            LicenseGlobalManager cryptlexLicenseGlobalManager = LicenseGlobalManager.Instance;
            
            if (!cryptlexLicenseGlobalManager)
            {
                DebugUtil.Log( LogType.Error, "[DEBUG LICENSE] No LicenseGlobalManager found" );
                return false;
            }
            var val = (cryptlexLicenseGlobalManager && cryptlexLicenseGlobalManager.FeaturesManager.SegmentationFlag && m_modelInfo);
            if (!val)
                NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("Tablette", "NoSegmentationLicense"), 6);
            return val;
        }

        /// <summary>
        /// Toggles edit mode, but only when the license check passes.
        /// </summary>
        public void SwitchEditMode()
        {
            if(!CheckForEditionFlag()) return;
            if (m_currentInteractionMode == InteractionMode.Edition)
            {
                ExitEditMode();
                return;
            }
            
            EnterEditMode();
        }

        /// <summary>
        /// Order matters here. The other editing tooltip exits and gets its toggle reset first,
        /// then this one anchors and unfolds, enables its buttons and sets Edition. Only then is
        /// the holder built and bound. If the holder or its controller is missing, the method
        /// returns with the mode already set to Edition and without registering as
        /// s_onlyEditInstance.
        /// </summary>
        public void EnterEditMode()
        {
            m_mask.SetActive(false);
            if(s_onlyEditInstance) s_onlyEditInstance.ExitEditModeAndResetImage();
            AnchorAndUnfold();
            m_translationButton.enabled = true;
            m_rotationButton.enabled = true;
            m_advancedOptionsButton.enabled = true;
            m_freeButton.enabled = true;
            m_segmentationButton.enabled = true;
            m_freeAdvancedOptionsButton.enabled = true;
            ResetButtonStates();
            m_currentInteractionMode = InteractionMode.Edition;
            SetChapeauAsParentOfSelectectedObjectsInEditMode();
            if (!m_holderGo)
            {
                Debug.LogError("[Tooltip3D] Error : No Chapeau GameObject created.");
                return;
            }

            m_holderObjectController = m_holderGo.GetComponent<ObjectController>();
            if (!m_holderObjectController)
            {
                Debug.LogError("[Tooltip3D] Error : No ObjectController component on instantiated ObjectControllerGameObject");
                return;
            }
            
            m_holderObjectController.SetTooltipReference(this);
            ListenToObjectInteraction();
            // The controller scales the current envelope but moves the model info object; the
            // envelope is not in the list passed to InitializeObjects.
            m_holderObjectController.ObjectToScale = SegmentationItem.CurrentEnvelope.transform;
            m_holderObjectController.InitializeObjects(new List<GameObject> {m_modelInfo.gameObject});
            m_holderObjectController.InitializeActions(m_interfaceController);
            
            // Records the starting bounds so the volume reflects the envelope at the start of the
            // edit.
            UpdateCurrentBounds();
            
            s_onlyEditInstance = this;
        }

        /// <summary>
        /// Turns off the translation, rotation, free and rescale toggles, then re-enables rescale
        /// only for an item that is not segmented. It needs m_segmentationItem to be set.
        /// </summary>
        private void ResetButtonStates()
        {
            m_translationButton.GetComponent<CustomButtonBoolean>().SetState(false);
            m_rotationButton.GetComponent<CustomButtonBoolean>().SetState(false);
            m_freeButton.GetComponent<CustomButtonBoolean>().SetState(false);
            m_rescaleButton.GetComponent<CustomButtonBoolean>().SetState(false);
            EnableButton(m_rescaleButton, !m_segmentationItem.IsSegmented);
        }

        /// <summary>
        /// Enabled buttons are drawn black without a gradient. Disabled ones are drawn grey (0.54
        /// on each channel) with the gradient turned on.
        /// </summary>
        private void EnableButton(Button button, bool enable)
        {
            button.enabled = enable;
            var color = enable ? Color.black : new Color(0.54f, 0.54f, 0.54f);
            var buttonBlock = button.GetComponent<UIBlock2D>();
            buttonBlock.Color = color;
            buttonBlock.Gradient.Enabled = !enable;
        }

        /// <summary>
        /// Gizmo and free-hand interactions share the same handlers, so either kind of edit saves
        /// the transform when it ends. EnterEditMode binds each new holder controller once, and
        /// OnDestroy unbinds the current one.
        /// </summary>
        private void ListenToObjectInteraction()
        {
            m_holderObjectController.OnGizmoInteractionUpdate += UpdateCloudTransform;
            m_holderObjectController.OnFreeHandInteractionUpdate += UpdateCloudTransform;
            m_holderObjectController.OnGizmoInteractionEnd += GizmoInteractionEnd;
            m_holderObjectController.OnFreeHandInteractionEnd += GizmoInteractionEnd;
        }

        private void GizmoInteractionEnd()
        {
            // Persists the item transform, then refreshes the bounds and volume shown in the
            // lists.
            if (m_segmentationItem) m_segmentationItem.SaveTransform();
            UpdateCurrentBounds();
        }

        public void UpdateCloudTransform()
        {
            if(!m_segmentationItem.HasCloudSegmentation) return;
        }

        /// <summary>
        /// Uses the renderer's world-axis bounding box, so rotating the envelope changes the
        /// volume. Example: sizes 0.12, 0.34 and 2.0 give 0.0816, which is stored as 0.082.
        /// </summary>
        private void UpdateCurrentBounds()
        {
            m_currentBounds = m_segmentationItem.CurrentEnvelope.GetComponent<Renderer>().bounds;
            m_currentVolumeBasedOnBounds = (float)Math.Round(m_currentBounds.size.x*m_currentBounds.size.y*m_currentBounds.size.z,3);
        }

        private void SetChapeauAsParentOfSelectectedObjectsInEditMode()
        {
            // Any previous holder is destroyed before a new one is placed at the linked object's
            // position and rotation.
            if( m_holderGo != null ) GameObjectUtil.Destroy( m_holderGo );
            var originalTransform = m_linkedObject.transform;
            if (!m_holderGo)
                m_holderGo = Instantiate(m_objectControllerPrefab, originalTransform.position,
                    originalTransform.rotation);
            else
                m_holderGo.transform.SetPositionAndRotation(originalTransform.position, originalTransform.rotation);
            m_originalParent = SegmentationManager.Instance.transform;
            // Parenting the model and its cloud under the holder lets one controller move both
            // together.
            m_modelInfo.transform.SetParent(m_holderGo.transform);
            if (m_segmentationItem.HasCloudSegmentation)
            {
                m_segmentationItem.CloudHolder?.Main.SetParent(m_holderGo.transform);
            }
        }

        /// <summary>
        /// Returns at once when no holder controller exists, so calls after the first exit,
        /// including the one in OnDestroy, do nothing. The model is returned to its parent before
        /// DeleteChapeau destroys the holder, so it is not destroyed along with it.
        /// </summary>
        public void ExitEditMode()
        {
            if (!m_holderObjectController) return;
            m_mask.SetActive(true);
            if(s_onlyEditInstance == this) s_onlyEditInstance = null;
            // CloseAdvancedTransform reopens the options panel, and CloseAdvancedOptions then goes
            // back to the body with all panels hidden.
            CloseAdvancedTransform();
            CloseAdvancedOptions();
            m_translationButton.enabled = false;
            m_rescaleButton.enabled = false;
            m_rotationButton.enabled = false;
            m_advancedOptionsButton.enabled = false;
            m_freeButton.enabled = false;
            m_segmentationButton.enabled = false;
            m_freeAdvancedOptionsButton.enabled = false;
            m_advancedOptionsController.UndoButton.enabled = false;
            m_advancedOptionsController.TransparencyButton.enabled = false;
            // Interactability follows the edit button's current enabled state, which
            // SetEditableProperty set for the license.
            m_editButton.interactable = m_editButton.enabled;
            ReturnGOsToOriginalParentinEditMode();
            m_currentInteractionMode = InteractionMode.Normal;
            DeleteChapeau();

            UpdateCurrentBounds();
        }

        private void ReturnGOsToOriginalParentinEditMode()
        {
            // The model goes back to the SegmentationManager transform, and the cloud, when
            // present, goes to the global point-cloud root.
            m_modelInfo.transform.SetParent(m_originalParent);
            if (m_segmentationItem.HasCloudSegmentation)
                m_segmentationItem.CloudHolder?.Main.SetParent(GlobalManager.Instance.PointCloudMainGo.transform);
        }
        
        /// <summary>
        /// Called on the previous editing tooltip when another one enters edit mode, so its edit
        /// toggle also shows off.
        /// </summary>
        private void ExitEditModeAndResetImage()
        {
            ExitEditMode();
            m_editButton.GetComponent<CustomButtonBoolean>().SetState(false);

        }

        /// <summary>
        /// In VR a new tablet is spawned in front of the player. On desktop the InfoActions toolbar
        /// cell is activated if hidden. Either way, this tooltip is pushed to the menu's vignette
        /// view a few frames later.
        /// </summary>
        public void OpenInfoActionsTablet()
        {
            GameObject currentTool;
            if (VSPlayer.Instance.IsVRMode())
            {
                currentTool = SpawnTabletteInVR(m_prefabTabletInfoActions);
                StartCoroutine(ForceVignetteVisualizationAfterOneFrame(currentTool));
            }
            else
            {
                var desktopToolBarCell =  VSPlayer.Instance.GetDesktopToolbar().GetToolbarElementByName("InfoActions").m_toolGameObject.GetComponent<DesktopToolBarCell>();
                if (!desktopToolBarCell.m_instanceOfCell.activeInHierarchy) desktopToolBarCell.ActivateGameObject();
                StartCoroutine(ForceVignetteVisualizationAfterOneFrame(desktopToolBarCell.m_instanceOfCell));
            }
            
        }
        
        /// <summary>
        /// Returns null outside VR mode. The tablet is parented to the player, 0.6 ahead on the
        /// head's horizontal forward and 0.25 below the head. Example: head at (0, 1.7, 0) facing
        /// +Z gives (0, 1.45, 0.6), rotated to face along that forward direction.
        /// </summary>
        public GameObject SpawnTabletteInVR(GameObject prefab)
        {
            if (!InputManager.IsVRMode())
            {
                Debug.LogWarning("Only in VR mode" );
                return null;
            }
            Transform vsPlayerTransform = VSPlayer.Instance.transform;
            Transform hmdTransform = VSPlayer.Instance.hmdTransform;
            
            Vector3 forward = Vector3.ProjectOnPlane(hmdTransform.forward, Vector3.up).normalized;
            Vector3 position = hmdTransform.position - (Vector3.up * MIN_DISTANCE_TO_PREVENT_OVERLAPPING) + (forward * 0.6f);
            
            GameObject tablette = Instantiate( prefab, position, Quaternion.identity, vsPlayerTransform );
            tablette.transform.rotation = Quaternion.LookRotation(forward);
            ToolBehaviour tablettetoolBehaviour = tablette.GetComponent<ToolBehaviour>();
            // Registers the tablet as a current tool when it has a ToolBehaviour.
            if ( tablettetoolBehaviour ) tablettetoolBehaviour.AddToListOfCurrentTools();
            return tablette;
        }
        /// <summary>
        /// En VR c'est frame par frame, un bug peut se produire sur les performances, donc on force l'update pour ne pas rater d'étape. Sinon desynchro.
        /// </summary>
        /// <param name="targetToolGO"></param>
        private IEnumerator ForceVignetteVisualizationAfterOneFrame( GameObject targetToolGO)
        {
            // The menu is looked up one frame after the tool was spawned or activated, and called
            // one frame after that.
            yield return null;
            InfoActionsMenu iam = targetToolGO.GetComponentInChildren<InfoActionsMenu>();
            yield return null; //needed for problem while Instancing the AlertMessageHandler
            iam.ForceVignetteVisualizationByToolTip3D( this );
        }
        
        /// <summary>
        /// Does nothing without a segmentation item. The bounds are refreshed but the volume is
        /// not. The player is placed from the bounds with a value of 1.5 and faces their center;
        /// the teleport happens only when the model info is a SegmentationModelInfo.
        /// </summary>
        public override void TeleportToItem()
        {
            if (!m_segmentationItem) return;

            m_currentBounds = m_segmentationItem.CurrentEnvelope.GetComponent<Renderer>().bounds;
            var bestPosition = Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider( m_currentBounds, m_currentBounds.center, 1.5f );

            var directionToFace = m_currentBounds.center;
            var segmentationModelInfo = m_modelInfo as SegmentationModelInfo;
            if(segmentationModelInfo)
                GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition( bestPosition, directionToFace, m_linkedObject, segmentationModelInfo.Item.Name, m_segmentationItem.CurrentState );
        }

        public void OpenAdvancedOptions()
        {
            m_body.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(true);
            // Points the interface controller's global/local button at the one on the advanced
            // options panel.
            m_interfaceController.GlobalLocalButton = m_advancedOptionsController.GlobalLocalButton;
        }

        public void CloseAdvancedOptions()
        {
            // Shows the body again and hides every secondary panel, whichever one was open.
            m_body.gameObject.SetActive(true);
            m_advancedOptions.gameObject.SetActive(false);
            m_advancedTransform.gameObject.SetActive(false);
            m_moreInformations.gameObject.SetActive(false);
            ResetButtonStates();
        }


        /// <summary>
        /// Ends in OpenAdvancedOptions, so leaving the transform panel returns to the options panel
        /// and hides the keyboard.
        /// </summary>
        public void CloseAdvancedTransform()
        {
            m_body.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(true);
            m_advancedTransform.gameObject.SetActive(false);
            m_keyboardGo.gameObject.SetActive(false);
            OpenAdvancedOptions();
        }

        public void OpenMoreInformations()
        {
            // Rebuilds the lists first, so the panel shows the current bounds and transform.
            RefreshInformation();
            m_body.gameObject.SetActive(false);
            m_moreInformations.gameObject.SetActive(true);
        }

        public void CloseMoreInformations()
        {
            m_body.gameObject.SetActive(true);
            m_moreInformations.gameObject.SetActive(false);
            ResetButtonStates();
        }

        public void OpenAdvancedTransform()
        {
            m_body.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(false);
            m_advancedTransform.gameObject.SetActive(true);
        }

        /// <summary>
        /// Opens the segmentation tablet in VR or through the desktop toolbar, then waits for its
        /// panel to open the edition tab for this item.
        /// </summary>
        public void OpenSegmentationTablet()
        {
            GameObject currentTool = null;
            if (VSPlayer.Instance.IsVRMode())
            {
                currentTool = SpawnTabletteInVR(m_prefabTabletSegmentation);
            }
            else
            {
                var desktopToolBarCell = VSPlayer.Instance.GetDesktopToolbar().GetToolbarElementByName("Segmentation").m_toolGameObject.GetComponent<DesktopToolBarCell>();
                if (!desktopToolBarCell.m_instanceOfCell.activeInHierarchy) desktopToolBarCell.ActivateGameObject();
                currentTool = desktopToolBarCell.m_instanceOfCell;
            }
            StartCoroutine(OpenEditionTabWhenTabletIsReady(currentTool));
        }

        /// <summary>
        /// Polls at the end of each frame until the tablet contains a PanelSegmentationBehaviour.
        /// If none appears, the coroutine keeps waiting until this object is disabled or destroyed.
        /// </summary>
        private IEnumerator OpenEditionTabWhenTabletIsReady(GameObject tablet)
        {
            PanelSegmentationBehaviour panelSegmentationBehaviour = null;
            while (panelSegmentationBehaviour == null)
            {
                yield return new WaitForEndOfFrame();
                panelSegmentationBehaviour = tablet.GetComponentInChildren<PanelSegmentationBehaviour>();
            }
            
            panelSegmentationBehaviour.OpenEditionTab(m_segmentationItem);
        }

        /// <summary>
        /// Runs when a fold or unfold ends. It stops the orientation feedback, matches the
        /// attribute font size to the information text, and resets the rescale toggle under the
        /// segmentation rule.
        /// </summary>
        public void EndUnfoldOrFold()
        {
            if(m_userOrientedFeedback) m_userOrientedFeedback.StopFeedbacks();
            m_standardInformationsAttributes.fontSize = m_standardInformations.fontSize;
            
            m_rescaleButton.GetComponent<CustomButtonBoolean>().SetState(false);
            EnableButton(m_rescaleButton, !m_segmentationItem.IsSegmented);
        }

        void Update()
        {
            // Without a linked object, the line is hidden and neither the positions nor the
            // orientation are updated.
            if (!m_linkedObject)
            {
                if(m_lineRenderer)
                    m_lineRenderer.enabled = false;
                return;
            }

            // A missing model info is logged every frame, but the update still continues.
            if (!m_modelInfo)
            {
                Debug.LogError("[GroupOperation] No Model Info found!!!!!");
            }
            
            UpdateTooltipPositions();
            CheckIfRemoveOrientation();
        }

        /// <summary>
        /// Draws the line from a point local to the tooltip to a hit point local to the linked
        /// object. Both ends are recomputed each frame, so the line follows whichever one moves.
        /// </summary>
        private void UpdateTooltipPositions()
        {
            
            if (!m_lineRenderer)
                return;
            
            var originalTransform = m_linkedObject.transform;
            
            m_lineRenderer.enabled = true;
            m_lineRenderer.SetPosition(0, transform.TransformPoint(m_localDisplacementLineRendererStartPoint));
            m_hitPoint = originalTransform.TransformPoint(m_localHitPoint);
            m_lineRenderer.SetPosition(1, m_hitPoint);
        }

        /// <summary>
        /// Destroys every row created by the last refresh and empties the list before new rows are
        /// made.
        /// </summary>
        private void ReinitializeListItems()
        {
            if (m_listItems != null)
            {
                foreach (GameObject item in m_listItems)
                {
                    Destroy(item);
                }
            }
            m_listItems.Clear();
        }
        
        private void RefreshInformationsEvent(Locale l)
        {
            RefreshInformation();
        }
        
        /// <summary>
        /// Builds two sections of rows. Standard rows hold one entry per segmented model group,
        /// plus one for the point cloud. Advanced rows repeat those and add position, rotation,
        /// scale, dimension and volume. Every call destroys and recreates all rows.
        /// </summary>
        public override void RefreshInformation()
        {
            string informationNotAvailable = LocalizationUtil.GetLocalizedString("Infobulle Nova", "NoInformationAvailable");
            string roomStr = "";

            ReinitializeListItems();
            List<(string, string)> stdInfo = new();
            List<(string, string)> stdAttr = new();
            List<(string, string)> advAttributes = new();

            if (m_modelInfo.Item != null)
            {
                SetParentGroupName("GROUPE");
                List<PremiseBehaviour> rooms = new List<PremiseBehaviour>();
                List<FloorBehaviour> floors = new List<FloorBehaviour>();

                bool firstIt = true;
                foreach (FloorBehaviour floor in floors)
                {
                    if (floor && floor.ProjectFloor)
                    {
                        roomStr += (firstIt?"":" , ") + floor.ProjectFloor.Name;
                        firstIt = false;
                    }
                }

                if (floors.IsNullOrEmpty() && !rooms.IsNullOrEmpty())
                {
                    Debug.LogError("[TOOLTIP] No floor but room which is odd. Is it an old project format ?");
                    firstIt = true;
                    foreach (PremiseBehaviour room in rooms)
                    {
                        var floor = room.GetBestProjectFloor();
                        if (floor)
                        {
                            roomStr += (firstIt ? "" : " , ") + floor.Name;
                            firstIt = false;
                        }
                    }
                }
            }
            
            // Comments come from the browsed element; other element types leave the text
            // unchanged.
            SetComments(m_browsedElement);

            // Refreshes the bounds first, so the dimensions and volume below use the current
            // envelope.
            UpdateCurrentBounds();
            var bounds = Vector3Util.ConvertUnityToWorldCoordinates(m_currentBounds.size);
            double dimX = Math.Round(bounds.x, 3);
            double dimY = Math.Round(bounds.y, 3);
            double dimZ = Math.Round(bounds.z, 3);
            var position = Vector3Util.ConvertUnityToWorldCoordinates(m_segmentationItem.transform.position);
            // Euler angles are mapped to the (-180, 180] range before conversion, so small
            // negative rotations are not shown near 360.
            var rotation = Vector3Util.ConvertUnityToWorldCoordinates(NormalizeRotation(m_segmentationItem.transform.eulerAngles));
            var scale = Vector3Util.ConvertUnityToWorldCoordinates(m_segmentationItem.CurrentEnvelope.transform.localScale);
            
            // Each header has a null value and is followed by exactly three X/Y/Z rows, matching
            // the three-child grouping in CreateListItems. The volume row added after the last
            // group lands at the top level.
            List<(string, string)> advAttrSegmentationPosition = new List<(string, string)>()
            {
                ("POSITION", null),
                ("X", Math.Round(position.x, 3).ToString(CultureInfo.CurrentCulture)),
                ("Y", Math.Round(position.y, 3).ToString(CultureInfo.CurrentCulture)),
                ("Z", Math.Round(position.z, 3).ToString(CultureInfo.CurrentCulture)),
                ("ROTATION", null),
                ("X", Math.Round(rotation.x, 3).ToString(CultureInfo.CurrentCulture)),
                ("Y", Math.Round(rotation.y, 3).ToString(CultureInfo.CurrentCulture)),
                ("Z", Math.Round(rotation.z, 3).ToString(CultureInfo.CurrentCulture)),
                ("SCALE", null),
                ("X", Math.Round(scale.x, 3).ToString(CultureInfo.CurrentCulture)),
                ("Y", Math.Round(scale.y, 3).ToString(CultureInfo.CurrentCulture)),
                ("Z", Math.Round(scale.z, 3).ToString(CultureInfo.CurrentCulture)),
                ("DIMENSION", null),
                ("X", dimX.ToString(CultureInfo.CurrentCulture)),
                ("Y", dimY.ToString(CultureInfo.CurrentCulture)),
                ("Z", dimZ.ToString(CultureInfo.CurrentCulture)),
                
                
            };

            var totalVolume = LocalizationUtil.GetLocalizedString("Infobulle Nova", "TotalVolume");
            advAttrSegmentationPosition.Add((totalVolume, m_currentVolumeBasedOnBounds.ToString(CultureInfo.CurrentCulture)));

            if (stdInfo.Count == 0)
            {
                int modelNumberForAttribute = 1;
                // Labels are numbered only when there is more than one group. Example: two groups
                // plus a cloud give labels ending 1, 2 and 3; one group plus a cloud gives both
                // labels with no number.
                foreach (var sg in m_segmentationItem.Models3dGroups)
                {
                    var segmentedModel = LocalizationUtil.GetLocalizedString("Infobulle Nova", "SegmentedModel");
                    stdInfo.Add((segmentedModel + " " + (m_segmentationItem.Models3dGroups.Count>1?modelNumberForAttribute.ToString():""), sg.ImportItem.Name));
                    modelNumberForAttribute++;
                }

                if (m_segmentationItem.HasCloudSegmentation)
                {
                    
                    var segmentedModel = LocalizationUtil.GetLocalizedString("Infobulle Nova", "SegmentedModel");
                    var CloudedModel = LocalizationUtil.GetLocalizedString("TabletteSegmentation", "EditionSegmentationDataCloud");
                    stdInfo.Add((segmentedModel + " " + (m_segmentationItem.Models3dGroups.Count>1?modelNumberForAttribute.ToString():""), CloudedModel));
                }
            }

            // Standard rows are created here, before stdInfo gains the transform rows below, so
            // the standard section never shows them.
            SetStandardInformations(stdInfo, stdAttr);

            List<(string, string)> copyAdvancedAttributes = new();
            copyAdvancedAttributes.AddRange(advAttributes);

            // The advanced section reuses the standard rows followed by the transform and volume
            // rows.
            stdInfo.AddRange(advAttrSegmentationPosition);
            SetAdvancedInformation(stdInfo, copyAdvancedAttributes);
        }
        
        /// <summary>
        /// Unity euler angles lie in [0, 360); values above 180 get 360 subtracted. Example: 270
        /// becomes -90, while 180 stays 180.
        /// </summary>
        private Vector3 NormalizeRotation(Vector3 rotation)
        {
            float NormalizeAngle(float angle)
            {
                if (angle > 180f)
                {
                    angle -= 360f;
                }
                return angle;
            }

            return new Vector3(NormalizeAngle(rotation.x), NormalizeAngle(rotation.y), NormalizeAngle(rotation.z));
        }
        
        /// <summary>
        /// Ignores every parameter and returns only the segmentation item's name.
        /// </summary>
        public override string GetModelNameAndParents(bool andChild = false, int maxTitleCharacters = 30, int maxSecondaryTitleCharacters = 40, int maxSecondaryCroppedTitleCharacters = 20)
        {
            
           return m_segmentationItem.Name;
           
        }
        
        /// <summary>
        /// Both advanced sections go into the same content transform, each under its own upper-case
        /// localized header row.
        /// </summary>
        public void SetAdvancedInformation(List<(string, string)> advancedInformation, List<(string, string)> advancedAttributes)
        {
            string advancedInformationStr = LocalizationUtil.GetLocalizedString("Infobulle Nova", "AdvancedInformation").ToUpper();
            SetInformationsToContent(advancedInformation, m_advancedInformationContent, advancedInformationStr);
            
            string advancedAttributesStr = LocalizationUtil.GetLocalizedString("Infobulle Nova", "AdvancedAttributes").ToUpper();
            SetInformationsToContent(advancedAttributes, m_advancedInformationContent, advancedAttributesStr);
        }

        public void SetStandardInformations(List<(string, string)> standardInformation, List<(string, string)> standardAttributes)
        {
            string standardInformationStr = LocalizationUtil.GetLocalizedString("Infobulle Nova", "StandardInformation").ToUpper();
            SetInformationsToContent(standardInformation, m_standardInformationContent, standardInformationStr);
            
            string standardAttributesStr = LocalizationUtil.GetLocalizedString("Infobulle Nova", "StandardAttributes").ToUpper();
            SetInformationsToContent(standardAttributes, m_standardAttributeContent, standardAttributesStr);
        }

        /// <summary>
        /// Creates a header row for the section, adds its child rows beneath it, then expands it. A
        /// missing content transform skips the section entirely.
        /// </summary>
        private void SetInformationsToContent(List<(string, string)> standardInformation, Transform content, string title)
        {
            if (!content) return;
            GameObject go = Instantiate(m_informationListItem, content);
            TooltipListItem item = go.GetComponent<TooltipListItem>();
            m_listItems.Add(go);
            item.HasMoreInformation();
            item.SetText(title);
            CreateListItems(standardInformation, content, item);
            item.ExpandList();
        }

        /// <summary>
        /// A row with a null value starts a group that takes the next three rows as its children.
        /// Example: ("POSITION", null), then X, Y and Z become one group, and ("ROTATION", null)
        /// starts the next. Other rows attach directly to the section header. If a group gets fewer
        /// than three rows, the following row joins it even when it is another header. All rows
        /// start inactive.
        /// </summary>
        private void CreateListItems( List<(string, string)> attributes, Transform content, TooltipListItem listItem)
        {
            bool isFirst = false;
            TooltipListItem itemHolder = null;
            int numberOfSubitems = 3;
            foreach (var way in attributes)
            {
                if (isFirst && itemHolder != null)
                {
                    numberOfSubitems--; 
                    GameObject goItem = Instantiate(m_informationListItem, content);
                    itemHolder.AddItemToChildren(goItem);
                    goItem.GetComponent<TooltipListItem>().SetText(way.Item1, way.Item2);
                    goItem.SetActive(false);
                    m_listItems.Add(goItem);
                    if (numberOfSubitems == 0)
                    {
                        isFirst = false;
                        itemHolder = null;
                        numberOfSubitems = 3;
                    }
                }
                else 
                {
                    GameObject goItem = Instantiate(m_informationListItem, content);
                    listItem.AddItemToChildren(goItem);
                    if (way.Item2 == null)
                    {
                        itemHolder = goItem.GetComponent<TooltipListItem>();
                        goItem.GetComponent<TooltipListItem>().HasMoreInformation();
                        isFirst = true;
                        goItem.GetComponent<TooltipListItem>().SetSubTitle(way.Item1);
                    }
                    else goItem.GetComponent<TooltipListItem>().SetText(way.Item1, way.Item2);
                    goItem.SetActive(false);
                    m_listItems.Add(goItem);
                }
            }
        }
        
        /// <summary>
        /// Only sets the text when the group label is assigned.
        /// </summary>
        public void SetParentGroupName(string text)
        {
            if (m_groupe)
                m_groupe.SetText(text);
        }

        public void SetComments(IVSBrowsingElement element)
        {
            // Item groups supply their comments through GetComments and single items through
            // Comments; any other element leaves the comment text as it is.
            switch (element)
            {
                case RvDEItemGroup grp:
                    SetComments(grp.GetComments());
                    break;
                case RvDEItem rvd:
                    SetComments(rvd.Comments);
                    break;
            }
        }
        
        public void SetComments(String text)
        {
            // Prefixes a line break before the comment text.
            if (m_comments)
                m_comments.SetText("\n"+text);
        }

        /// <summary>
        /// Removes the item and holder subscriptions first, then exits edit mode so the model is
        /// reparented before the holder is destroyed. Finally it clears the follow entry, the
        /// highlight, the display lists and the info-action vignette.
        /// </summary>
        private void OnDestroy()
        {
            if (m_segmentationItem)
            {
                m_segmentationItem.OnStartItemSegmentation -= OnSegmentationStart;
                m_segmentationItem.OnCompleteItemSegmentation -= OnSegmentationComplete;
                m_segmentationItem.OnDestroyed -= OnSegmentationItemDestroyed;
                m_segmentationItem.OnVisibilityChange -= RefreshVisibilityButton;
            }

            if (m_holderObjectController)
            {
                m_holderObjectController.OnGizmoInteractionUpdate -= UpdateCloudTransform;
                m_holderObjectController.OnGizmoInteractionEnd -= GizmoInteractionEnd;
                m_holderObjectController.OnFreeHandInteractionUpdate -= UpdateCloudTransform;
                m_holderObjectController.OnFreeHandInteractionEnd -= GizmoInteractionEnd;
            }
                            
           ExitEditMode();
           InfoBubbleDisplayer.RemoveObjectFromFollowDictionary(m_linkedObject,gameObject);
           UnhighlightPreviousListOfSelectedObjects(new List<ModelInfo>(){m_modelInfo});
           m_editionListOfDisplayableAllStackLevel = null;
           m_browsingListOfDisplayableAllStackLevel = null;
           GlobalManager.Instance.VignetteGestionManager.DeleteVignetteInfoAction(this);
        }

        /// <summary>
        /// When the segmentation item is destroyed, the tooltip and any edit holder go with it.
        /// </summary>
        private void OnSegmentationItemDestroyed()
        {
            DeleteTooltip();
            DeleteChapeau();
        }
        
        /// <summary>
        /// An advanced controller closes its gizmo mode before the holder is destroyed. Clearing
        /// the controller reference makes later ExitEditMode calls return at once.
        /// </summary>
        private void DeleteChapeau()
        {
            if (m_holderObjectController is AdvancedObjectController advHolderController) advHolderController.CloseGizmoMode();
            GameObjectUtil.Destroy(m_holderGo);
            m_holderObjectController = null;
        }
    }
}
