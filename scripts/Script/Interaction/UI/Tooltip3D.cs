/*
 * Drives a 3D tooltip attached to a scene model. Each frame it draws a line from itself to a hit
 * point on the linked object, and it shows localized information rows built from the browsed
 * element of an import item hierarchy, which the arrows move up and down. The models for the
 * current element are collected inside Task.Run, queued together with that element, applied on the
 * main thread by Update, and then RefreshInformation rebuilds the rows. Fold and anchor toggles,
 * and the network-driven ParamStatus byte, switch between four layouts: anchoring adds grab
 * components, and tethering adds a fade-out component. Edit mode parents the selected models under
 * a holder object (the chapeau) with an ObjectController gizmo, records each change in the static
 * s_lastOperation along with the last group touched, and UndoPreviousAction reverses changes from
 * those records. Only one tooltip holds the edit session at a time, through the static
 * s_onlyEditInstance.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Nova;
using Photon.Pun;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.General;
using static Script.General.AppState;
using Script.General.Managers;
using Script.IHM;
using Script.IHM.Premises;
using Script.InfoActions;
using Script.Interaction.SelectionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Interaction.Tools;
using Script.Interaction.UI;
using Script.Interfaces;
using Script.Licensing.Cryptlex;
using Script.Network;
using Script.Network.Photon;
using Script.Pov.IO;
using Script.Serialization.Objects;
using Script.Tools.InfobulleNova;
using Script.Util;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using static VS.Util.RendererUtil;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using VS.Util;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Task = System.Threading.Tasks.Task;
using Vector3 = UnityEngine.Vector3;
using VsItemState = Script._3DModelDisplay.VsImportItem.VsImportItem.VsItemState;

namespace Script.Interaction.UI
{
    [RequireComponent(typeof(LineRenderer))]
    public class Tooltip3D : ToolTipModel3D
    {
        #region private properties

        /// <summary>
        /// Every row GameObject created for the information panels, including titles, subtitles and
        /// nested rows. RefreshInformation empties it through ReinitializeListItems before building
        /// new rows, so each refresh replaces the rows instead of piling them up under the content
        /// transforms.
        /// </summary>
        private List<GameObject> ListItems = new List<GameObject>();
        /// <summary>
        /// Fold flag kept apart from m_currentTooltipStatus. SwitchFleetingState flips it, and
        /// StartFolding and StartUnFolding set it. It decides whether hovering pauses the fade and
        /// whether AnchorAndUnfold unfolds, and it becomes the start flag of a newly added
        /// FleetingBehaviour.
        /// </summary>
        private bool m_isFolded = true;

        /// <summary>
        /// Keyboard object that CloseAdvancedTransform and CloseCrossSection hide every time they
        /// run, whatever opened it.
        /// </summary>
        [SerializeField] private GameObject m_keyboardGo;

        /// <summary>
        /// Read and written only by the obsolete Header property and by the Item setter. Both touch
        /// it only when it is assigned.
        /// </summary>
        [Obsolete]
        [SerializeField] private TextMeshPro m_header;
        
        /// <summary>
        /// Written by the AdvancedOptions setter. When a received linked-object path cannot be
        /// resolved, the missing-model marker is put in front of its text.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_advancedInformations;

        /// <summary>
        /// Standard label. Its font size is the reference copied to the attributes label below.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_standardInformations;

        /// <summary>
        /// EndUnfoldOrFold copies the font size from m_standardInformations into this label, so
        /// both labels end a fold or unfold animation at the same size.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_standardInformationsAttributes;

        /// <summary>
        /// Parents for the standard information rows and the standard attribute rows.
        /// SetInformationsToContent skips a list whose parent is not assigned.
        /// </summary>
        [SerializeField] private Transform m_standardInformationContent;
        [SerializeField] private Transform m_standardAttributeContent;

        /// <summary>
        /// Receives both advanced lists, so the advanced information title and the advanced
        /// attributes title appear one after the other under the same parent.
        /// </summary>
        [SerializeField] private Transform m_advancedInformationContent;
        
        /// <summary>
        /// Tab contents and labels switched by ShowMoreInformations and ShowNotes. After either
        /// call, exactly one tab's content and label are active.
        /// </summary>
        [SerializeField] private GameObject m_moreInformationContent;
        [SerializeField] private GameObject m_notesContent;
        [SerializeField] private GameObject m_moreInformationLabel;
        [SerializeField] private GameObject m_notesLabel;

        /// <summary>
        /// Tab background blocks. The two tab methods swap their gradient colors to mark the
        /// selected tab.
        /// </summary>
        [SerializeField] private UIBlock2D m_moreInformationBlock;
        [SerializeField] private UIBlock2D m_noteBlock;

        /// <summary>
        /// Row prefab instantiated for every title, subtitle and value row. It must carry a
        /// TooltipListItem, which SetInformationsToContent and CreateListItems read without a
        /// check.
        /// </summary>
        [SerializeField] private GameObject m_informationListItem;

        /// <summary>
        /// Shows the parent group name, or [ROOT] at depth 0, through SetParentGroupName, which
        /// skips the write when this label is not assigned.
        /// </summary>
        [SerializeField] private TextMeshPro m_groupe;

        /// <summary>
        /// Comment label that SetComments fills with the element's comments, prefixed by a newline.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_comments;

        /// <summary>
        /// Fade-out component. It is destroyed when the local owner anchors the tooltip, and a new
        /// one is added when the tooltip is tethered again, so this reference changes during the
        /// tooltip's life.
        /// </summary>
        [SerializeField] private FleetingBehaviour m_fleetingBehaviour;

        private Vector3 m_currentPosition;
        private Vector3 m_previousPosition;
        private Vector3 m_actualPosition;

        private Quaternion m_currentRotation;
        private Quaternion m_previousRotation;

        /// <summary>
        /// Heights and vertical positions of the message panels. The medium pair is used when the
        /// advanced options panel is visible and the large pair otherwise. DestroyMessage puts both
        /// message panels back to the medium pair.
        /// </summary>
        private const float MESSAGE_HEIGHT_LARGE = 800;
        private const float MESSAGE_HEIGHT_MEDIUM = 630;
        private const float MESSAGE_POSITION_MEDIUM = 376.3f;
        private const float MESSAGE_POSITION_LARGE = 500;

        /// <summary>
        /// Main panel. It is hidden whenever a sub-panel opens and shown again when that sub-panel
        /// closes. The footer is only shown together with the advanced options.
        /// </summary>
        [SerializeField] private UIBlock2D m_body;
        [SerializeField] private UIBlock2D m_footer;
        
        /// <summary>
        /// Sub-panels reached from the main body. Each open method hides the body, and usually the
        /// advanced options, before showing its own panel.
        /// </summary>
        [SerializeField] private UIBlock2D m_advancedOptions;
        [SerializeField] private UIBlock2D m_advancedTransform;
        [SerializeField] private UIBlock2D m_crossSection;
        [SerializeField] private UIBlock2D m_moreInformations;

        /// <summary>
        /// State panel. While it is open, the collision, gravity, visibility and edit buttons
        /// cannot be pressed, and undo opens a temporary edit session of its own.
        /// </summary>
        [SerializeField] private GameObject m_statePanel;

        /// <summary>
        /// GetModelColor overwrites this field with the UIBlock2D found on m_colorButton, so the
        /// serialized value lasts only until the first button initialization.
        /// </summary>
        [SerializeField] private UIBlock2D m_colorUIBlock2D;
        [SerializeField] private UIBlock2D m_colorSelection;

        /// <summary>
        /// Swatch button. Its normal color is the model's current color, and its image is the
        /// linked object's main texture.
        /// </summary>
        [SerializeField] private Button m_colorButton;

        /// <summary>
        /// Manipulation buttons. Start disables them, EnterEditMode enables them and ExitEditMode
        /// disables them again, so they only work while this tooltip owns an edit session.
        /// </summary>
        [SerializeField] private Button m_translationButton;
        [SerializeField] private Button m_rotationButton;
        [SerializeField] private Button m_rescaleButton;
        
        /// <summary>
        /// Transparency toggles in the body and in the advanced options. InitializeButtons sets
        /// both to the same state.
        /// </summary>
        [SerializeField] private Button m_transparencyButton;
        [SerializeField] private Button m_transparencyOAButton;
        
        /// <summary>
        /// Visibility toggle. Its image is kept in step with m_currentVisibilityMode by
        /// RefreshVisibilityImageState.
        /// </summary>
        [SerializeField] private Button m_hideOrShowButton;

        [SerializeField] private Button m_advancedOptionsButton;

        [SerializeField] private Button m_editButton;

        /// <summary>
        /// Free-move toggles. In manipulation mode, EnterEditMode turns the main one on straight
        /// away.
        /// </summary>
        [SerializeField] private Button m_freeButton;
        [SerializeField] private Button m_freeAdvancedOptionsButton;

        /// <summary>
        /// Undo button. UpdateUndoButtonsState enables or disables it together with the undo button
        /// of the advanced options controller.
        /// </summary>
        [SerializeField] private Button m_undoButton;

        /// <summary>
        /// Browsing arrows. They are disabled during editing and for compacted import items, and
        /// hidden while the element list is being rebuilt.
        /// </summary>
        [SerializeField] private Button m_arrowUpButton;
        [SerializeField] private Button m_arrowDownButton;

        /// <summary>
        /// Collision and gravity toggles. They cannot be pressed while the state panel is open.
        /// </summary>
        [SerializeField] private Button m_collisionButton;
        [SerializeField] private Button m_gravityButton;


        /// <summary>
        /// Sub-panel controllers. Awake fills the ones left empty in the inspector from their
        /// panels.
        /// </summary>
        [SerializeField] private AdvancedOptionsController m_advancedOptionsController;
        [SerializeField] private CrossSectionController m_crossSectionController;
        [SerializeField] private ColorSelectionController m_colorSelectionController;
        [SerializeField] private AdvancedTransformController m_advancedTransformController;
        [SerializeField] private ItemStatesDisplayer m_itemStatesController;

        private CustomButtonBoolean m_customButtonBoolean;

        /// <summary>
        /// Mask hidden by EnterEditMode while an edit session is open and shown again by
        /// ExitEditMode.
        /// </summary>
        [FormerlySerializedAs("Mask")] [SerializeField] private GameObject m_mask;

        /// <summary>
        /// Head distance around which an anchored tooltip stops or starts facing the player. The
        /// overlap margin below is subtracted or added to give two separate limits.
        /// </summary>
        [SerializeField]
        private float m_thresholdDistanceForOrientation = 2.0f;

        [SerializeField] private float m_minDistanceToPreventOverlapping = 0.25f;

        /// <summary>
        /// Hash of the animator trigger fired by a direct fold toggle.
        /// </summary>
        private static readonly int OnClick = Animator.StringToHash("OnClick");
        /// <summary>
        /// Grab components. AddComponentsForAnchoredInWorld finds or adds them, and
        /// DestroyComponentsForNotAnchoredInWorld destroys them and clears these references.
        /// </summary>
        private Rigidbody m_rigidbody;
        private Throwable m_throwable;
        private bool m_isUnfolding;

        /// <summary>
        /// Messages shown by the open-state and build-state buttons in place of the current
        /// sub-panel body.
        /// </summary>
        [SerializeField] private GameObject m_messageOpenState;
        [SerializeField] private GameObject m_messageBuildState;
        /// <summary>
        /// Body of the last sub-panel opened (cross-section, transform, color or state). The state
        /// message buttons hide it, and DestroyMessage shows it again.
        /// </summary>
        private GameObject m_currentBody;

        /// <summary>
        /// Shared by all tooltips. It holds the group touched by the last recorded operation, or
        /// null when that operation was on a single item. EnterEditMode compares it with the
        /// browsed group to decide whether undo is offered.
        /// </summary>
        private static IVSBrowsingGroup s_lastGroupConcernedByAnOperation;

        /// <summary>
        /// Guard coroutine of the fold and anchor toggles. While it is not null, both toggles
        /// ignore calls.
        /// </summary>
        private IEnumerator m_waitBetweenTwoOperationsCoroutine;
        /// <summary>
        /// Shared by all tooltips. It holds the last operation recorded by any of them.
        /// UndoPreviousAction chooses what to reverse from this value alone, and TransmitOperation
        /// sends it with each temporary state.
        /// </summary>
        private static SpecificOperation s_lastOperation;
        /// <summary>
        /// Selects which model list ListOfDisplayableAllStackLevel returns, so changing it changes
        /// the target of every model operation in this class.
        /// </summary>
        private InteractionMode m_currentInteractionMode;
        /// <summary>
        /// Follows the transparency toggles, so SwitchTransparenceMode knows which way to switch.
        /// </summary>
        private BlendMode m_currentRenderingMode;
        /// <summary>
        /// Visibility shown by the eye toggle. SwitchVisibilityMode reads it as the current
        /// visibility instead of asking the models.
        /// </summary>
        private VisibilityMode m_currentVisibilityMode;
        private CollisionMode m_currentCollisionMode;
        /// <summary>
        /// App state held before the last location change. SetNewLocationAppState saves it, and a
        /// teleport undo restores it.
        /// </summary>
        private Script.General.AppState.PossibleStates m_lastOperationLocationAppState;

        /// <summary>
        /// Receives the global/local button when the advanced options open. It is also passed to
        /// the holder's controller, which wires its actions to it.
        /// </summary>
        [SerializeField] private InterfaceController m_interfaceController;

        /// <summary>
        /// History of the ParamStatus values received. m_currentIndexOfChange points at the entry
        /// in effect, and is -1 before anything is recorded.
        /// </summary>
        private List<TooltipParamStatus> m_listOfOrderedChanges = new List<TooltipParamStatus>();
        private int m_currentIndexOfChange = -1;

        /// <summary>
        /// Actions that must touch Unity objects, each paired with the element it was built for.
        /// The async list build enqueues them, and Update dequeues one per frame.
        /// </summary>
        private ConcurrentQueue<(UnityAction, IVSBrowsingElement)> m_syncQueuedActionList =
            new ConcurrentQueue<(UnityAction, IVSBrowsingElement)>();

        /// <summary>
        /// Marker added to the name and the advanced text when a received path cannot be resolved.
        /// The Name setter appends to it instead of replacing it.
        /// </summary>
        private static string s_MISSING_MODEL = "Modèle MANQUANT :: ";

        private enum CollisionMode
        {
            Enabled,
            Disabled
        }

        private enum VisibilityMode
        {
            Visible,
            Hidden
        }

        /// <summary>
        /// Kinds of change stored in s_lastOperation and sent through NetworkSetOperations.
        /// UndoPreviousAction returns at once on None. For Translation, Rotation, Scaling, FreeMode
        /// and Teleport it first moves the chapeau back, then undoes saved states as it does for
        /// the other kinds it lists.
        /// </summary>
        public enum SpecificOperation
        {
            None,
            Translation,
            Rotation,
            Scaling,
            Color,
            AfficherMasker,
            SavedStates,
            Teleport,
            Undo,
            ResetToOpenState,
            ResetToBuildState,
            FreeMode
        }

        #endregion

        #region Public properties

        //Sometimes an intermediary object is between view and chapeau. 
        public override GameObject GetChapeau()
        {
            // m_holderGo is the chapeau that parents the selected models during an edit session.
            // DeleteChapeau and TemporaryExitEditMode destroy it when the session ends.
            return m_holderGo;
        }

        /// <summary>
        /// In edition mode this is the list built when the session opened: a copy of the browsing
        /// list, or a group's origin and holder pair. Otherwise it is the browsing list filled by
        /// UpdateSelectedList. Every loop here that saves state lets only its last index commit.
        /// </summary>
        protected List<ModelInfo> ListOfDisplayableAllStackLevel => m_currentInteractionMode == InteractionMode.Edition
            ? m_editionListOfDisplayableAllStackLevel
            : m_browsingListOfDisplayableAllStackLevel;

        [Obsolete]
        [SerializableEvent]
        public string Header
        {
            get => m_header ? m_header.text : "";
            set
            {
                if (m_header)
                {
                    m_header.text = value;
                }
            }
        }


        [SerializableEvent]
        public string AdvancedOptions
        {
            // Reading returns the fixed text below, not what was written. Writing goes straight to
            // the advanced label.
            get { return "\n<b><u>INFORMATIONS STANDARDS</u></b>  \n\nN/A"; }
            set { m_advancedInformations.text = value; }
        }

        [SerializableEvent]
        public string StandardOptions
        {
            get { return "\n<b><u>INFORMATIONS STANDARDS</u></b>  \n\nN/A"; }
            set { m_standardInformations.text = value; }
        }

        [SerializableEvent]
        public string Name
        {
            // When the label holds exactly the missing-model marker, a received name is appended
            // after it, so the marker stays visible, for example the marker followed by the item
            // name.
            get => m_name.text;
            set
            {
                if (m_name.text == s_MISSING_MODEL)
                {
                    m_name.text += value;
                    return;
                }
                m_name.text = value;
            }
        }

        [SerializableEvent]
        public string LinkedObject
        {
            // The value exchanged is the sibling-index path built by GetPathToUniqueLinkedObject.
            // Setting it resolves that path, fetches the ModelInfo of the object found, and hooks
            // the gravity refresh only if the event has no handler yet.
            get => GetPathToUniqueLinkedObject();
            set
            {
                SetLinkedObjectBasedOnPathReceived(value);
                
                if (m_linkedObject)
                {
                    m_modelInfo = m_linkedObject.GetComponent<ModelInfo>();
                    var importItem = ImportItem;
                    if (importItem != null && importItem.OnUseGravityChanged == null)
                    {
                        importItem.OnUseGravityChanged += RefreshGravityButton;
                    }
                } else
                {
                    m_name.text += s_MISSING_MODEL;
                    m_advancedInformations.text = s_MISSING_MODEL + "\n" + m_advancedInformations.text;
                }
            }
        }
        
        [SerializableEvent]
        public string Item
        {
            // The setter writes the header only. The browsed element is not changed by it.
            get => m_browsedElement != null ? m_browsedElement.Name : "";
            set
            {
                if (m_header)
                {
                    m_header.text = value;
                }
            }
        }

        [SerializableEvent]
        public Vector3 HitPoint
        {
            // Backed by m_hitPoint, which UpdateTooltipPositions recomputes every frame from
            // m_localHitPoint while a linked object exists.
            get => m_hitPoint;
            set => m_hitPoint = value;
        }
        
        [SerializableEvent]
        public byte ParamStatus
        {
            get => (byte) m_currentTooltipStatus; 
            set
            {
                // ParamStatus replays the tooltip layout as a byte cast to TooltipParamStatus.
                // Receiving the status that is already current means going one step back in
                // m_listOfOrderedChanges, not applying it again.
                TooltipParamStatus newConfig = (TooltipParamStatus)value;
                bool shouldGoBackInHistory = newConfig == m_currentTooltipStatus;
                m_animator.speed = 1;

                // Example: with history [UnfoldedNotAnchored, UnfoldedAnchored] at index 1,
                // receiving UnfoldedAnchored again moves the index to 0 and applies
                // UnfoldedNotAnchored, which tethers the tooltip back to its object.
                if (shouldGoBackInHistory)
                {
                    // An index outside the history, for example -1 after stepping back past the
                    // first entry, ignores the request and leaves every state unchanged.
                    if (m_currentIndexOfChange < 0 || m_currentIndexOfChange >= m_listOfOrderedChanges.Count)
                    {
                        return;
                    }

                    m_currentIndexOfChange--;
                    // Stepping back from index 0 lands on -1, which falls back to
                    // FoldedNotAnchored because there is no earlier recorded entry.
                    newConfig = m_currentIndexOfChange < 0
                        ? TooltipParamStatus.FoldedNotAnchored
                        : m_listOfOrderedChanges[m_currentIndexOfChange];
                }
                else
                {
                    // Going forward appends when the index passes the end. If the index was moved
                    // back earlier, the new config is stored over the entry at that index.
                    m_currentIndexOfChange++;
                    if (m_currentIndexOfChange >= m_listOfOrderedChanges.Count)
                    {
                        m_listOfOrderedChanges.Add(newConfig);
                    }
                    else
                    {
                        m_listOfOrderedChanges[m_currentIndexOfChange] = newConfig;
                    }
                }

                // Example: going from FoldedNotAnchored to UnfoldedAnchored makes both
                // shouldAnchorInWorld and shouldUnfold true, so the grab components are added and
                // the unfold state plays in the same call.
                var previousConfig = m_currentTooltipStatus;
                m_currentTooltipStatus = newConfig;

                // Each flag checks one axis only. Anchoring is about NotAnchored changing to
                // Anchored, and folding is about Unfolded changing to Folded. A change to the same
                // status on both axes triggers nothing.
                bool shouldAnchorInWorld = previousConfig is TooltipParamStatus.FoldedNotAnchored or TooltipParamStatus.UnfoldedNotAnchored
                                          && newConfig is TooltipParamStatus.FoldedAnchored or TooltipParamStatus.UnfoldedAnchored;

                bool shouldTetherToObject = previousConfig is TooltipParamStatus.FoldedAnchored or TooltipParamStatus.UnfoldedAnchored
                                             && newConfig is TooltipParamStatus.FoldedNotAnchored or TooltipParamStatus.UnfoldedNotAnchored;

                bool shouldChangeOrientationStatus = previousConfig is TooltipParamStatus.UnfoldedNotAnchored or TooltipParamStatus.UnfoldedAnchored
                                                     && newConfig is TooltipParamStatus.FoldedAnchored or TooltipParamStatus.FoldedNotAnchored;

                bool shouldUnfold = previousConfig is TooltipParamStatus.FoldedNotAnchored or TooltipParamStatus.FoldedAnchored 
                                    && newConfig is TooltipParamStatus.UnfoldedAnchored or TooltipParamStatus.UnfoldedNotAnchored;

                if (shouldAnchorInWorld)
                {
                    AddComponentsForAnchoredInWorld();
                }
                else if (shouldTetherToObject)
                {
                    DestroyComponentsForNotAnchoredInWorld();
                }

                // Unlike SwitchFleetingState, these go through Animator.Play. The OnClick trigger
                // is never fired and m_isFolded is updated here.
                if (shouldChangeOrientationStatus)
                {
                    StartFolding();
                }
                else if (shouldUnfold)
                {
                    StartUnFolding();
                }
            }
        }

        /// <summary>
        /// Controller on the chapeau. It is set during an edit session and cleared when the chapeau
        /// is destroyed. ExitEditMode treats a missing controller as no session to leave.
        /// </summary>
        private ObjectController m_holderObjectController;
        [SerializeField] private GameObject m_objectControllerPrefab;
        /// <summary>
        /// Shared edit slot. It holds the tooltip that last completed EnterEditMode, and that
        /// tooltip's ExitEditMode clears it.
        /// </summary>
        private static Tooltip3D s_onlyEditInstance;

        /// <summary>
        /// Returns the tooltip that holds the edit slot, or null when no tooltip does.
        /// </summary>
        public static Tooltip3D GetIsEditMode()
        {
            return s_onlyEditInstance;
        }

        private GameObject m_holderGo;

        /// <summary>
        /// Box around the displayed models. A default Bounds value means no model has contributed
        /// yet, and UpdateCurrentBounds relies on that to start from the first real box.
        /// </summary>
        private Bounds m_currentBounds;
        /// <summary>
        /// Volume of m_currentBounds in scene units, rounded in UpdateCurrentBounds and shown as
        /// the last advanced row.
        /// </summary>
        private float m_currentVolumeBasedOnBounds;

        [SerializeField] private GameObject m_transparentBoundingBoxPrefab;

        /// <summary>
        /// Current layout among the four fold and anchor combinations, published as a byte through
        /// ParamStatus and changed by the two toggles.
        /// </summary>
        private ToolTipModel3D.TooltipParamStatus m_currentTooltipStatus;
        /// <summary>
        /// Collider on the first child of the bounding box instance. Its local scale carries the
        /// box size.
        /// </summary>
        private BoxCollider m_boxColliderBoundingBox;

        /// <summary>
        /// Spinner shown while the element list is being rebuilt and hidden at the end of
        /// RefreshInformation.
        /// </summary>
        [SerializeField] private GameObject m_rotateWhileWaitingGo;
        [SerializeField] private GameObject m_prefabTabletInfoActions;

        #endregion

        #region public properties

        /// <summary>
        /// Raised after an arrow press with the newly browsed element.
        /// </summary>
        public UnityEvent<IVSBrowsingElement> OnSelectedItemsChanged;

        public IVSBrowsingElement BrowsedElement => m_browsedElement;
        public VsImportItem ImportItem => m_modelInfo ? m_modelInfo.ImportItem : null;
        public List<ModelInfo> ModelInfos => ListOfDisplayableAllStackLevel;

        /// <summary>
        /// Raised once when the tooltip holding the edit slot leaves edit mode.
        /// </summary>
        public static event Action EventExitEditMode;

        #endregion
        
        /// <summary>
        /// Controllers missing in the inspector are taken from their panels. m_crossSection and
        /// m_colorSelection are read without a null check, so those two panels must be assigned.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            if (m_advancedOptions && !m_advancedOptionsController)
            {
                m_advancedOptionsController = m_advancedOptions.GetComponent<AdvancedOptionsController>();
            }

            if (!m_crossSectionController)
            {
                m_crossSectionController = m_crossSection.GetComponent<CrossSectionController>();
            }
            
            // The transform controller is always reread from its panel when the panel exists, even
            // when one is already assigned.
            if (m_advancedTransform)
            {
                m_advancedTransformController = m_advancedTransform.GetComponent<AdvancedTransformController>();
            }
            
            if (!m_colorSelectionController)
            {
                m_colorSelectionController = m_colorSelection.GetComponent<ColorSelectionController>();
            }

            if (m_statePanel && !m_itemStatesController)
            {
                m_itemStatesController = m_statePanel.GetComponent<ItemStatesDisplayer>();
            }
        }

        /// <summary>
        /// While the component is enabled, a locale change rebuilds every row, so titles and labels
        /// follow the new language.
        /// </summary>
        private void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += RefreshInformationsEvent;
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= RefreshInformationsEvent;
        }

        /// <summary>
        /// Every manipulation button starts disabled. Only EnterEditMode turns them back on.
        /// </summary>
        private void Start()
        {
            //Default locked (should never change for non object with model)
            if (m_translationButton != null)
                m_translationButton.enabled = false;
            if (m_rescaleButton != null)
                m_rescaleButton.enabled = false;
            if (m_rotationButton != null)
                m_rotationButton.enabled = false;
            if (m_transparencyButton != null)
                m_transparencyButton.enabled = false;
            
            if (m_advancedOptionsButton != null)
                m_advancedOptionsButton.enabled = false;
            if (m_undoButton != null)
                m_undoButton.enabled = false;
            
            // The transparency and gravity toggles are synced before any edit check.
            // InitializeButtons does nothing until a model info exists.
            InitializeButtons();
            RefreshGravityButton();

            // Without the licence manager the method stops here. The edit check, the vignette
            // request and the visibility subscription below are then skipped.
            var licenseGlobalManager = LicenseGlobalManager.Instance;
            if (!licenseGlobalManager)
            {
                DebugUtil.Log(LogType.Error, "[DEBUG LICENSE] No LicenseGlobalManager found");
                return;
            }

            // Editing needs the licence flag, a model info with a representation, and a
            // representation LowerId of -1. Any other LowerId keeps the buttons locked.
            m_canEdit3DModels = licenseGlobalManager &&
                                 licenseGlobalManager.FeaturesManager.Gestion3DModelsFlag &&
                                 m_modelInfo && 
                                 m_modelInfo.Representation &&
                                 m_modelInfo.Representation.LowerId == -1;
            if (!m_canEdit3DModels)
            {
                // The second argument keeps the edit buttons clickable, but inert, only for an
                // editable model whose LowerId is -1. Every other case disables interaction as
                // well.
                SetEditableProperty(false, !m_modelInfo || !m_modelInfo.IsEditable || m_modelInfo.LowerId != -1);
                SetVisiblePropertyLocked(false);
            }

            // Every tooltip that gets past the licence check asks for an info-action vignette.
            // OnDestroy deletes it on both of its paths.
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.InfoAction, null, this);
            
            // With no serializable behaviour the method stops here, so RefreshEyeIcons is not
            // subscribed to visibility changes for this tooltip.
            if (m_serializableObjectBehaviour == null) return;
            // A tooltip controlled by another user is read-only here. It loses edit rights and
            // never fades out on its own.
            if (m_serializableObjectBehaviour.IsControlledByUser == false)
            {
                SetEditableProperty(false);
                m_fleetingBehaviour.Disable();
            }
            else
            {
                m_serializableObjectBehaviour.RaiseEventMessageFlag();   
            }

            Library3dManager.OnChange3dModelVisibility += RefreshEyeIcons;
        }

        /// <summary>
        /// At most one queued action runs per frame. It runs on the main thread because the list
        /// was built inside Task.Run.
        /// </summary>
        private void Update()
        {
            if (m_syncQueuedActionList.TryDequeue(out var nextQueuedUnityAction))
            {
                // An action queued for an element the user has since left is dropped, so a late
                // result cannot overwrite the current selection.
                if (Equals(nextQueuedUnityAction.Item2, m_browsedElement) || m_browsedElement == null)
                {
                    //Check if the action can still be applied or if it's outdated
                    nextQueuedUnityAction.Item1.Invoke();
                }
            }

            // Without a linked object the tether line is hidden and the position and orientation
            // updates are skipped.
            if (m_linkedObject == null)
            {
                if (m_lineRenderer)
                {
                    m_lineRenderer.enabled = false;
                }

                return;
            }
            
            // A missing model info is only logged. The line and orientation updates below still
            // run.
            if (m_modelInfo == null)
            {
                Debug.LogError("[GroupOperation] No Model Info found!!!!!");
            }

            // Redraws the tether line every frame so it follows a moving linked object. The next
            // call then adjusts the facing behaviour of an anchored tooltip.
            UpdateTooltipPositions();
            
            CheckIfRemoveOrientation();
        }

        /// <summary>
        /// Subscribes to gravity changes only when the event has no handler yet, so repeated calls
        /// do not stack RefreshGravityButton.
        /// </summary>
        public override void SetModel3DInfo(ModelInfo modelInfo, GameObject linkedObject)
        {
            base.SetModel3DInfo(modelInfo, linkedObject);
            
            if (ImportItem != null)
            {
                if (ImportItem.OnUseGravityChanged == null)
                {
                    ImportItem.OnUseGravityChanged += RefreshGravityButton;
                }
            }

            // The tooltip and its chapeau are deleted when the model info is destroyed. OnDestroy
            // removes this handler.
            modelInfo.OnDestroyAction += OnModel3dInfoDestroyed;
            
            // The arrows are set from the current element before the list rebuild starts.
            // FillInfoBasedOnCurrentElement then hides them until RefreshInformation shows them
            // again.
            TryEnableArrows();
            UnityAction fillInfoPostAction = null;
            
            // In manipulation mode, selecting an item or formation at the API root (LowerId -1)
            // opens straight into edit mode. Any other element is only anchored and unfolded.
            if (GlobalManager.Instance.UserManager.CurrentInteractionMode == UserManager.InteractionMode.Manipulation && modelInfo.ImportItem != null)
            {
                if ((modelInfo.ImportItem.ItemDataType == VsImportItem.VSItemDataType.User || modelInfo.ImportItem.ItemDataType == VsImportItem.VSItemDataType.Formation) && m_modelInfo.LowerId == -1)
                {
                    fillInfoPostAction = ActivateFastEditing;
                }
                else
                {
                    fillInfoPostAction = AnchorAndUnfold;
                }
            }
            
            // The post action runs on the main thread after RefreshInformation, once the model
            // list for the element has been applied.
            FillInfoBasedOnCurrentElement(fillInfoPostAction);
        }


        /// <summary>
        /// Syncs the transparency toggles and the color swatch with the models. One transparent
        /// model is enough to mark the whole selection as transparent.
        /// </summary>
        public override void InitializeButtons()
        {
            if (m_modelInfo == null) return;
            if (m_transparencyButton == null) return;
            
            // Example: with three models where only the second is transparent, isTransparent
            // becomes true and both toggles show the transparent state.
            bool isTransparent = false;
            foreach (ModelInfo modelInfo in ListOfDisplayableAllStackLevel)
            {
                if (modelInfo && modelInfo.IsTransparent())
                {
                    isTransparent = true;
                    break;
                }
            }
            
            CustomButtonBoolean transparencyButton = m_transparencyButton.GetComponent<CustomButtonBoolean>();
            CustomButtonBoolean optionTransparencyButton =
                m_transparencyOAButton.GetComponent<CustomButtonBoolean>();
            
            transparencyButton.SetState(isTransparent);
            optionTransparencyButton.SetState(isTransparent);
            
            m_currentRenderingMode = isTransparent ? BlendMode.Transparent : BlendMode.Opaque;
            
            // Also refreshes the color swatch from the model, so every panel open or close shows
            // the current color.
            GetModelColor();
        }

        /// <summary>
        /// With no model info, only the shared registrations are removed. Edit mode and the
        /// bounding box are left untouched on that path.
        /// </summary>
        private void OnDestroy()
        {
            var model3DInfo = m_modelInfo;
            if (model3DInfo == null)
            {
                Debug.LogError("[GroupOperation] (OnDestroy) ModelInfo is not Model3DInfo");
                InfoBubbleDisplayer.RemoveObjectFromFollowDictionary(m_linkedObject, gameObject);
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteInfoAction(this);
                Library3dManager.OnChange3dModelVisibility -= RefreshEyeIcons;
                return;
            }
            
            // Leaves edit mode first so the models are reparented and network control is released
            // before the lists are cleared.
            ExitEditMode();
            if (model3DInfo)
            {
                model3DInfo.OnDestroyAction -= OnModel3dInfoDestroyed;
            }

            if (ImportItem != null)
            {
                ImportItem.OnUseGravityChanged -= RefreshGravityButton;
            }
            
            if (m_goTransparentBoundingBox != null)
            {
                GameObjectUtil.Destroy(m_goTransparentBoundingBox);
            }
            
            InfoBubbleDisplayer.RemoveObjectFromFollowDictionary(m_linkedObject, gameObject);
            // Removes the selection highlight from every model still listed, before the lists are
            // dropped.
            UnhighlightPreviousListOfSelectedObjects(ListOfDisplayableAllStackLevel);
            
            m_editionListOfDisplayableAllStackLevel = null;
            m_browsingListOfDisplayableAllStackLevel = null;
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteInfoAction(this);
            Library3dManager.OnChange3dModelVisibility -= RefreshEyeIcons;
        }

        /// <summary>
        /// Toggles folded and unfolded, keeping the anchoring. Calls arriving in the same frame are
        /// ignored until WaitBetweenTwoOperations clears the guard at end of frame.
        /// </summary>
        public void SwitchFleetingState(bool isDirectCommand = true)
        {
            // A tooltip controlled by another user ignores local toggles. Its layout only changes
            // through ParamStatus.
            if ((m_serializableObjectBehaviour != null && !m_serializableObjectBehaviour.IsControlledByUser) || m_waitBetweenTwoOperationsCoroutine != null)
            {
                return;
            }

            m_waitBetweenTwoOperationsCoroutine = WaitBetweenTwoOperations();
            StartCoroutine(m_waitBetweenTwoOperationsCoroutine);

            // Example: UnfoldedAnchored becomes FoldedAnchored, so the anchoring is kept and only
            // the fold axis changes.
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
                // Unknown is not a valid state to toggle from and throws.
                case TooltipParamStatus.Unknown:
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Marks the tooltip so its new state is sent to other users.
            m_serializableObjectBehaviour?.RaiseEventMessageFlag();

            // m_isFolded flips independently of the status switch above, so the two only agree if
            // they started in step.
            m_isFolded = !m_isFolded;

            if (m_fleetingBehaviour != null)
            {
                // m_isUnfolding lets the next hover end skip restarting the fade timer once, right
                // after an unfold.
                m_isUnfolding = !m_isFolded;
                m_fleetingBehaviour.SetState(m_isFolded);
            }
            
            // With isDirectCommand false, the state and the fade are updated but the animator
            // trigger is not set.
            if (isDirectCommand)
            {
                m_animator?.SetTrigger(OnClick);         
            }
        }
        
        

        /// <summary>
        /// Adds a title row followed by its rows under content. Every created object is tracked in
        /// ListItems so ReinitializeListItems can destroy it.
        /// </summary>
        private void SetInformationsToContent(List<(string, string)> standardInformation,
            Transform content, string title)
        {
            if (!content)
            {
                return;
            }
            
            // The title row is created first and collects the children added by CreateListItems.
            // Expanding it afterwards shows the rows, which were all created hidden.
            GameObject newSubTitle = Instantiate(m_informationListItem, content);

            TooltipListItem listItem = newSubTitle.GetComponent<TooltipListItem>();
            ListItems.Add(newSubTitle);
            listItem.HasMoreInformation();
            listItem.SetText(title);
            
            CreateListItems(standardInformation, content, listItem);
            listItem.ExpandList();
        }

        /// <summary>
        /// Toggles anchoring, keeping the fold state, and uses the same one-per-frame guard as
        /// SwitchFleetingState.
        /// </summary>
        public void AnchorInWorld(bool isDirectCommand = true)
        {
            if ((m_serializableObjectBehaviour != null && !m_serializableObjectBehaviour.IsControlledByUser) || m_waitBetweenTwoOperationsCoroutine != null)
            {
                return;
            }
            
            m_waitBetweenTwoOperationsCoroutine = WaitBetweenTwoOperations();
            StartCoroutine(m_waitBetweenTwoOperationsCoroutine);

            // Grab components are added or removed from the current anchoring before the switch
            // below records the new status.
            if (!IsAnchoredInWorld)
            {
                AddComponentsForAnchoredInWorld();
            }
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
            
            m_serializableObjectBehaviour?.RaiseEventMessageFlag();
        }

        /// <summary>
        /// Clears the guard after one frame, which allows at most one fold or anchor toggle per
        /// frame.
        /// </summary>
        private IEnumerator WaitBetweenTwoOperations()
        {
            yield return new WaitForEndOfFrame();
            m_waitBetweenTwoOperationsCoroutine = null;
        }

        /// <summary>
        /// A row whose value is null opens a subtitle. The next three rows are nested under that
        /// subtitle and count down from 3, for example POSITION followed by X, Y and Z. The nesting
        /// then goes back to the top title.
        /// </summary>
        private void CreateListItems(List<(string, string)> attributes, Transform content, TooltipListItem listItem)
        {
            // Counts down the rows still expected under the current subtitle.
            bool isSubTitleInstantiated = false;
            TooltipListItem subTitleListItem = null;
            int numberOfItem = 3;

            foreach (var attribute in attributes)
            {
                // Example: POSITION (null), X, Y, Z, then Volume. POSITION opens a subtitle, X, Y
                // and Z go under it, and the count reaches 0, so Volume goes under the top title.
                // A null row within those three is nested as an ordinary row, not as a new
                // subtitle.
                if (isSubTitleInstantiated && subTitleListItem != null)
                {
                    numberOfItem--;
                    
                    GameObject listItemValueUnder = Instantiate(m_informationListItem, content);
                    subTitleListItem.AddItemToChildren(listItemValueUnder);
                    listItemValueUnder.GetComponent<TooltipListItem>().SetText(attribute.Item1, attribute.Item2);
                    listItemValueUnder.SetActive(false);
                    ListItems.Add(listItemValueUnder);
                    if (numberOfItem == 0)
                    {
                        isSubTitleInstantiated = false;
                        subTitleListItem = null;
                        numberOfItem = 3;
                    }
                }
                else
                {
                    GameObject item = Instantiate(m_informationListItem, content);
                    listItem.AddItemToChildren(item);

                    if (attribute.Item2 == null)
                    {
                        subTitleListItem = item.GetComponent<TooltipListItem>();
                        item.GetComponent<TooltipListItem>().HasMoreInformation();
                        isSubTitleInstantiated = true;
                        item.GetComponent<TooltipListItem>().SetSubTitle(attribute.Item1);
                    }
                    else
                    {
                        item.GetComponent<TooltipListItem>().SetText(attribute.Item1, attribute.Item2);
                    }
                    
                    // Rows start hidden and are shown when their parent list expands.
                    item.SetActive(false);
                    ListItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Stops the user-oriented feedback and matches the attribute label size to the standard
        /// label after a fold or unfold.
        /// </summary>
        public void EndUnfoldOrFold()
        {
            if (m_userOrientedFeedback != null)
            {
                m_userOrientedFeedback.StopFeedbacks();
            }

            m_standardInformationsAttributes.fontSize = m_standardInformations.fontSize;
        }

        /// <summary>
        /// Going back to tethered removes grab and trash support. Fading is restored only offline
        /// or for the controlling user, and nothing is added while another user is running a
        /// learning session.
        /// </summary>
        private void DestroyComponentsForNotAnchoredInWorld()
        {
            // Each grab component is destroyed only if present. The references are then cleared,
            // so the next anchoring finds or adds the components again.
            if (m_throwable)
            {
                Destroy(m_throwable);
            }

            if (m_rigidbody)
            {
                Destroy(m_rigidbody);
            }

            if (m_defaultSelectionnable)
            {
                Destroy(m_defaultSelectionnable);
            }

            m_throwable = null;
            m_rigidbody = null;
            m_defaultSelectionnable = null;

            if (m_serializableObjectBehaviour &&
                m_serializableObjectBehaviour.IsLearning && !m_serializableObjectBehaviour.IsLearningMine)
            {
                return;
            }

            // The new fade component's start flag is taken from m_isFolded, so the fold state
            // decides whether its coroutine starts on Start.
            if (PhotonNetworkManager.IsConnectedToRoom == false)
            {
                m_fleetingBehaviour = gameObject.AddComponent<FleetingBehaviour>();
                m_fleetingBehaviour.m_startCoroutineOnStart = m_isFolded;
            } else if (m_serializableObjectBehaviour == null || m_serializableObjectBehaviour.IsControlledByUser)
            {
                m_fleetingBehaviour = gameObject.AddComponent<FleetingBehaviour>();
                m_fleetingBehaviour.m_startCoroutineOnStart = m_isFolded;
            }

            // Tethered tooltips face the player again. CheckIfRemoveOrientation does not manage
            // this for them, because it returns early for tooltips that are not anchored.
            if (m_orientationBehavior == null)
            {
                m_orientationBehavior = gameObject.AddComponent<AlwaysFacePlayer>();
            }
        }

        private void StartUnFolding()
        {
            // Without an animator, neither the animation nor m_isFolded changes.
            if (!m_animator)
                return;

            m_animator.Play("Dépliage");
            m_isFolded = false;
        }

        private void StartFolding()
        {
            if (!m_animator)
                return;

            m_animator.Play("Pliage");
            m_isFolded = true;
        }

        /// <summary>
        /// Anchored mode makes the tooltip grabbable through a kinematic Rigidbody without gravity
        /// and a Throwable that does not transfer between hands. It also removes the fade-out for
        /// the local owner.
        /// </summary>
        private void AddComponentsForAnchoredInWorld()
        {
            if (!m_defaultSelectionnable)
            {
                m_defaultSelectionnable = gameObject.GetComponent<DefaultSelectionnable>();
                if (!m_defaultSelectionnable)
                {
                    m_defaultSelectionnable = gameObject.AddComponent<DefaultSelectionnable>();
                }

                // The trash type is set only when the component is found or added in this call.
                m_defaultSelectionnable.m_trashType = DefaultSelectionnable.TrashableType.Annotation;
            }

            if (!m_rigidbody)
            {
                m_rigidbody = gameObject.GetComponent<Rigidbody>();
                if (!m_rigidbody)
                {
                    m_rigidbody = gameObject.AddComponent<Rigidbody>();
                }

                // Kinematic and without gravity, so the grabbed tooltip stays where it is released
                // instead of falling.
                m_rigidbody.isKinematic = true;
                m_rigidbody.useGravity = false;
            }

            if (!m_throwable)
            {
                m_throwable = gameObject.GetComponent<VSThrowable>();
                if (!m_throwable)
                {
                    m_throwable = gameObject.AddComponent<VSThrowable>();
                    // The DetachFromOtherHand flag is removed only on a freshly added Throwable.
                    // An existing one keeps its flags.
                    m_throwable.attachmentFlags &= ~Hand.AttachmentFlags.DetachFromOtherHand;
                }

                // The handlers are replaced on every anchoring so that listeners from earlier use
                // are discarded.
                m_throwable.onPickUp = new HandEvent();
                m_throwable.onDetachFromHand = new HandEvent();
            }

            // A tooltip owned by another user keeps its fade component here.
            if (m_serializableObjectBehaviour == null ||
                m_serializableObjectBehaviour.IsControlledByUser)
            {
                if (m_fleetingBehaviour)
                {
                    Destroy(m_fleetingBehaviour);
                }

                m_fleetingBehaviour = null;
            }

            // The UI layer keeps the grabbed tooltip from being hit by selection raycasts.
            int layerWithoutRaycasting = LayerMask.NameToLayer("UI");
            if (gameObject.layer != layerWithoutRaycasting)
            {
                gameObject.ChangeLayerTo(layerWithoutRaycasting);
            }
        }

        /// <summary>
        /// Shows the advanced options with the footer, hands the global/local button to the
        /// interface controller, and refreshes the button states from the models.
        /// </summary>
        public void OpenAdvancedOptions()
        {
            m_body.gameObject.SetActive(false);
            m_footer.gameObject.SetActive(true);
            m_advancedOptions.gameObject.SetActive(true);
            m_interfaceController.GlobalLocalButton = m_advancedOptionsController.GlobalLocalButton;
            InitializeButtons();
        }

        /// <summary>
        /// Returns to the main body, hides every sub-panel and resets the advanced options
        /// controller's initial-state button.
        /// </summary>
        public void CloseAdvancedOptions()
        {
            m_body.gameObject.SetActive(true);
            m_footer.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(false);
            m_crossSection.gameObject.SetActive(false);
            m_advancedTransform.gameObject.SetActive(false);
            m_moreInformations.gameObject.SetActive(false);
            
            m_advancedOptionsController.InitialStateButtonNo();
            InitializeButtons();
        }
        
        /// <summary>
        /// Hides the transform panel and the keyboard, then goes back to the advanced options
        /// through OpenAdvancedOptions, which also shows the footer.
        /// </summary>
        public void CloseAdvancedTransform() 
        {
            m_body.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(true);
            m_advancedTransform.gameObject.SetActive(false);

            m_keyboardGo.gameObject.SetActive(false);

            InitializeButtons();
            OpenAdvancedOptions();
        }

        /// <summary>
        /// Hovering a folded tooltip stops its fade-out. Tooltips owned by another user are left
        /// alone.
        /// </summary>
        public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {
            // Nothing happens without a fade component, so a locally owned anchored tooltip
            // ignores hovering.
            if (!m_fleetingBehaviour || (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)) return;

            if (m_isFolded)
            {
                m_fleetingBehaviour.EndCoroutine();
            }
        }

        /// <summary>
        /// Restarts the fade when the pointer leaves a folded tooltip, except the first leave after
        /// an unfold, which only clears the flag.
        /// </summary>
        public void OnRaycastHoverEnd()
        {
            if (!m_fleetingBehaviour || (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)) return;

            if (m_isFolded)
            {
                if (m_isUnfolding)
                {
                    m_isUnfolding = false;
                    return;
                }
                m_fleetingBehaviour.InitializeCoroutine();
            }
        }


        public void OpenMoreInformations()
        {
            // The rows are rebuilt before the panel opens, so the transform values match the
            // model's current pose.
            RefreshInformation();
            m_body.gameObject.SetActive(false);
            m_moreInformations.gameObject.SetActive(true);
            InitializeButtons();
        }

        public void CloseMoreInformations()
        {
            m_body.gameObject.SetActive(true);
            m_moreInformations.gameObject.SetActive(false);
            InitializeButtons();
        }

        public void OpenCrossSection()
        {
            m_body.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(false);
            m_crossSection.gameObject.SetActive(true);
            // Remembered so the state message buttons can hide this body and DestroyMessage can
            // show it again.
            m_currentBody = m_crossSectionController.Body;
            InitializeButtons();
        }

        /// <summary>
        /// The first call only leaves the advanced cross-section options. A second call is needed
        /// to close the panel.
        /// </summary>
        public void CloseCrossSection()
        {
            // The keyboard is hidden on every call, including the one that only leaves the
            // advanced cross-section options.
            m_keyboardGo.gameObject.SetActive(false);
            if (m_crossSectionController.IsOpenOptionsAvancees())
            {
                m_crossSectionController.OpenOptionsSimples();
                return;
            }
            
            m_body.gameObject.SetActive(true);
            m_advancedOptions.gameObject.SetActive(false);
            m_crossSection.gameObject.SetActive(false);
            InitializeButtons();
            OpenAdvancedOptions();
        }

        /// <summary>
        /// Same pattern as the other sub-panels: the body and advanced options are hidden, this
        /// panel is shown, and its body is kept in m_currentBody.
        /// </summary>
        public void OpenAdvancedTransform()
        {
            m_body.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(false);
            m_advancedTransform.gameObject.SetActive(true);
            m_currentBody = m_advancedTransformController.Body;
            InitializeButtons();
        }

        public CrossSectionController GetCrossSectionController()
        {
            return m_crossSectionController;
        }

        public void OpenColorSelection()
        {
            m_body.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(false);
            m_colorSelection.gameObject.SetActive(true);
            m_currentBody = m_colorSelectionController.Body;
            InitializeButtons();
        }

        /// <summary>
        /// Hides the color panel and goes back to the advanced options.
        /// </summary>
        public void CloseColorSelection()
        {
            m_colorSelection.gameObject.SetActive(false);
            OpenAdvancedOptions();
        }
        
        public ColorSelectionController GetColorSelectionController()
        {
            return m_colorSelectionController;
        }

        /// <summary>
        /// Previews a color on every listed model without saving a state or recording an operation,
        /// unlike TryUpdateObjectsCurrentStateColor.
        /// </summary>
        public void ChangeObjectsColor(Color color)
        {
            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                Debug.LogError("[ERROR] Is not supposed to happen, this method should never be called outside of Edition mode");
                return;
            }
            int count = ListOfDisplayableAllStackLevel.Count;
            for (int i = 0; i < count; i++)
            {
                ModelInfo modelInfo = ListOfDisplayableAllStackLevel[i];
                if (modelInfo)
                {
                    modelInfo.TryChangeMaterialColor(color);
                }
            }
        }

        /// <summary>
        /// Applies the color and saves it as a state. Only the last model in the list is flagged as
        /// the aggregate state.
        /// </summary>
        public void TryUpdateObjectsCurrentStateColor(Color color)
        {
            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                Debug.LogError("[ERROR] Is not supposed to happen, this method should never be called outside of Edition mode");
                return;
            }
            // The operation is recorded and announced before the models change, so undo and other
            // users treat this as a color change.
            s_lastOperation = SpecificOperation.Color;
            ImportItem.NetworkSetOperations(s_lastOperation);
            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;
            for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
            {
                ModelInfo modelInfo = ListOfDisplayableAllStackLevel[i];
                if (modelInfo)
                {
                    modelInfo.TryChangeMaterialColorAndSaveState(color, saveChanges: i == modelAfterOpGroupLimitIndex);
                }
            }

            // Example: coloring group G stores G, so a later edit session on G keeps undo enabled,
            // while one on another group disables it. Coloring a single item stores null.
            if (m_browsedElement is IVSBrowsingGroup currentGroup)
            {
                s_lastGroupConcernedByAnOperation = currentGroup;
            }
            else
            {
                s_lastGroupConcernedByAnOperation = null;
            }
            UpdateUndoButtonsState(true);
        }

        /// <summary>
        /// Transparency is recorded as a Color operation, so undo treats it the same way as a color
        /// change.
        /// </summary>
        public void SwitchTransparenceMode()
        {
            s_lastOperation = SpecificOperation.Color;
            ImportItem.NetworkSetOperations(s_lastOperation);
            
            // The direction comes from m_currentRenderingMode, which InitializeButtons derives
            // from the models whenever a panel opens or closes.
            if (m_currentRenderingMode != BlendMode.Transparent)
            {
                EnterTransparentMode();
            }
            else
            {
                ExitTransparentMode();
            }
            
            if (m_browsedElement is IVSBrowsingGroup currentGroup)
            {
                s_lastGroupConcernedByAnOperation = currentGroup;
            }
            else
            {
                s_lastGroupConcernedByAnOperation = null;
            }
            UpdateUndoButtonsState(true);
        }
        
        public void EnterTransparentMode()
        {
            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                Debug.LogError("[ERROR] Is not supposed to happen, this method should never be called outside of Edition mode");
                return;
            }

            // Only the last index saves, so the whole selection is stored as one state.
            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;
            for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
            {
                ModelInfo modelInfo = ListOfDisplayableAllStackLevel[i];
                if (!modelInfo)
                {
                    continue;
                }

                // The mode is set only when at least one live model exists. With an empty or
                // all-null list the button state does not change.
                m_currentRenderingMode = BlendMode.Transparent;
                modelInfo.TryChangeMaterialToTransparentAndSaveState(i == modelAfterOpGroupLimitIndex);                   
            }
        }

        /// <summary>
        /// Mirror of EnterTransparentMode. It restores opaque materials with the same last-index
        /// save, and it has no edition-mode check.
        /// </summary>
        public void ExitTransparentMode()
        {
            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;
            for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
            {
                ModelInfo modelInfo = ListOfDisplayableAllStackLevel[i];
                if (!modelInfo)
                {
                    continue;
                }
                
                m_currentRenderingMode = BlendMode.Opaque;
                modelInfo.TryChangeMaterialToOpaqueAndSaveState(i == modelAfterOpGroupLimitIndex);

            }
            
        }

        /// <summary>
        /// Visibility is read from the first displayable model only. Elements that are neither an
        /// item nor a group count as hidden.
        /// </summary>
        private void RefreshVisibilityButtonBasedOnCurrentElement(IVSBrowsingElement element)
        {
            if (ListOfDisplayableAllStackLevel.IsNullOrEmpty())
            {
                DebugUtil.Log(LogType.Error, "[Tooltip3D] Empty or null list of displayable");
                return;
            }

            bool isVisible = false;
            ModelInfo modelInfo = ListOfDisplayableAllStackLevel[0];
            if (!modelInfo)
            {
                return;
            }
            if (modelInfo.ImportItem == null)
            {
                if (modelInfo is Model3DInfo model3DInfo)
                {
                    isVisible = model3DInfo.Renderer.enabled;
                }
            }
            else
            {
                switch (element)
                {
                    case RvDEItemGroup itemGroup:
                        isVisible = modelInfo.ImportItem.IsGroupVisible(itemGroup);
                        break;
                    case RvDEItem item:
                        isVisible = modelInfo.ImportItem.IsItemVisible(item);
                        break;
                }
            }
            
            RefreshVisibilityImageState(isVisible);
        }

        /// <summary>
        /// Sets the eye image and the mode together, so SwitchVisibilityMode reads the same value
        /// the user sees.
        /// </summary>
        private void RefreshVisibilityImageState(bool isVisible)
        {
            m_hideOrShowButton
                .GetComponent<CustomButtonBoolean>().SetState(isVisible);
                
            m_currentVisibilityMode = isVisible ? VisibilityMode.Visible : VisibilityMode.Hidden;
        }
        
        /// <summary>
        /// Refreshes only when the eye button has persistent listeners and the tooltip is active,
        /// since StartCoroutine fails on an inactive object.
        /// </summary>
        private void RefreshEyeIcons()
        {
            if (!m_hideOrShowButton || !gameObject)
                return;
            
            if (m_hideOrShowButton.GetComponent<CustomButtonBoolean>().ReferencedButton.onClick.GetPersistentEventCount() > 0 &&
                gameObject.activeInHierarchy)
            {
                StartCoroutine(DelayedEyeRefresh());
            }
        }

        /// <summary>
        /// Waits one frame so the visibility change that raised the event is applied before it is
        /// read.
        /// </summary>
        private IEnumerator DelayedEyeRefresh()
        {
            yield return null;
            RefreshVisibilityButtonBasedOnCurrentElement(m_browsedElement);
        }
        
        /// <summary>
        /// Shows the given state and stops the toggle from changing its own image on click.
        /// </summary>
        private void SetVisiblePropertyLocked(bool isVisible)
        {
            var customButtonBoolean = m_hideOrShowButton.GetComponent<CustomButtonBoolean>();
            customButtonBoolean.SetState(isVisible);
            customButtonBoolean.DisableListenerChangeState();
        }

        /// <summary>
        /// Every refusal sets the button back to its previous look, because the toggle has already
        /// flipped its own image on click.
        /// </summary>
        public void SwitchVisibilityMode()
        {
            bool wasVisible = m_currentVisibilityMode == VisibilityMode.Visible;

            // Without the licence flag, CheckForEditionFlag shows its notification and the toggle
            // image is set back.
            if (!CheckForEditionFlag())
            {
                m_hideOrShowButton.GetComponent<CustomButtonBoolean>().SetState(!wasVisible);
                return;
            }

            if (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)
            {
                if (PhotonNetworkManager.IsConnectedToRoom)
                {
                    CreateAlreadyUsedNotification();
                }
                m_hideOrShowButton.GetComponent<CustomButtonBoolean>().SetState(!wasVisible);
                return;
            }
            
            if (ImportItem != null && !ImportItem.IsControlledByUser)
            {
                if (PhotonNetworkManager.IsConnectedToRoom)
                {
                    CreateAlreadyUsedNotification();
                }
                m_hideOrShowButton.GetComponent<CustomButtonBoolean>().SetState(!wasVisible);
                return;
            }

            // An open cross-section is closed before visibility changes.
            if (m_crossSection.isActiveAndEnabled)
            {
                CloseCrossSection();
            }
            // Recorded before the change, so ChangeVisibilityMode sends it over the network and
            // undo can reverse it.
            s_lastOperation = SpecificOperation.AfficherMasker;

            ChangeVisibilityMode(wasVisible);
            
            if (m_browsedElement is IVSBrowsingGroup currentGroup)
            {
                s_lastGroupConcernedByAnOperation = currentGroup;
            }
            else
            {
                s_lastGroupConcernedByAnOperation = null;
            }
            UpdateUndoButtonsState(true);

            // Reports the change through the library manager when one exists.
            if (GlobalManager.Instance.Library3dManager)
            {
                GlobalManager.Instance.Library3dManager.InvokeModelVisibilityChanged();   
            }
        }

        /// <summary>
        /// Only the controlling user may open the info-action menu from this tooltip.
        /// </summary>
        public void OpenInfoActionsTablet()
        {
            if (m_serializableObjectBehaviour != null && !m_serializableObjectBehaviour.IsControlledByUser)
            {
                return;
            }          

            // In VR a new tablet is spawned in front of the player. On desktop the toolbar cell is
            // activated if needed. Either way, the menu is told to show this tooltip's vignette
            // once it has initialised.
            if (VSPlayer.Instance.IsVRMode())
            {
                var spawnedTablet = SpawnTableInfoActionsInVR();
                StartCoroutine(ForceVignetteVisualizationAfterOneFrame(spawnedTablet));
            }
            else
            {
                var tool = VSPlayer.Instance.GetDesktopToolbar().GetToolbarElementByName("InfoActions");

                if (tool.m_toolGameObject.GetComponent<DesktopToolBarCell>().m_instanceOfCell.activeInHierarchy ==
                    false)
                {
                    tool.m_toolGameObject.GetComponent<DesktopToolBarCell>().ActivateGameObject();
                }
                StartCoroutine(ForceVignetteVisualizationAfterOneFrame(tool.m_toolGameObject.GetComponent<DesktopToolBarCell>().m_instanceOfCell));
            }
        }

        public GameObject SpawnTableInfoActionsInVR()
        {
            if (!InputManager.IsVRMode())
            {
                Debug.LogWarning("Only in VR mode");
                return null;
            }

            // The tablet spawns 0.6 below and ahead of the head. The gaze is flattened onto the
            // horizontal plane so the tablet stays level, and it is parented to the player so it
            // moves along with them.
            Transform playerTransform = VSPlayer.Instance.transform;
            Transform headTransform = VSPlayer.Instance.hmdTransform;

            Vector3 forwardVector = Vector3.ProjectOnPlane(headTransform.forward, Vector3.up).normalized;

            // Example: a head at (0, 1.7, 0) looking along +Z spawns the tablet at (0, 1.45, 0.6).
            Vector3 spawnPosition = headTransform.position -
                                    Vector3.up * 0.25f +
                                    forwardVector * 0.6f;

            var spawnedTablet = Instantiate(m_prefabTabletInfoActions, spawnPosition, Quaternion.identity, playerTransform);
            // The tablet's forward axis is the flattened gaze direction.
            spawnedTablet.transform.rotation = Quaternion.LookRotation(forwardVector);

            // A tablet that carries a ToolBehaviour is registered as a current tool.
            var toolBehaviour = spawnedTablet.GetComponent<ToolBehaviour>();
            if (toolBehaviour)
            {
                toolBehaviour.AddToListOfCurrentTools();
            }

            return spawnedTablet;
        }

        /// <summary>
        /// Waits one frame for the menu to exist and one more for it to initialise before the
        /// vignette is forced.
        /// </summary>
        private IEnumerator ForceVignetteVisualizationAfterOneFrame(GameObject targetToolGO)
        {
            yield return 0;
            InfoActionsMenu infoActionsMenu = targetToolGO.GetComponentInChildren<InfoActionsMenu>();
            yield return 0;
            infoActionsMenu.ForceVignetteVisualizationByToolTip3D(this);
        }

        /// <summary>
        /// Moving up pushes the parent onto the browse stack, and moving down pops it again. Both
        /// arrows are locked during editing because the chapeau is holding the current selection.
        /// </summary>
        public void OnClickArrowUp()
        {
            // Another user's tooltip cannot be browsed locally.
            if (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)
            {
                return;
            }
            if (m_currentInteractionMode == InteractionMode.Edition)
            {
                return;
            }

            // Example: an item at depth 2 moves to its parent at depth 1, which is pushed onto the
            // stack. The up arrow stays enabled because depth 1 is above the root.
            m_browsedElement = m_browsedElement.Parent;
            m_stackCurrentlyBrowsedElement.Push(m_browsedElement);
            // Depth 0 is the root, so there is nowhere further up to go.
            m_arrowUpButton.enabled = m_browsedElement.Depth > 0;
            m_arrowDownButton.enabled = true;
            FillInfoBasedOnCurrentElement();
            OnSelectedItemsChanged?.Invoke(m_browsedElement);
        }

        /// <summary>
        /// Opens the state panel and locks the collision, gravity, visibility and edit buttons
        /// until CloseStatePanel.
        /// </summary>
        public void OpenStatePanel()
        {
            m_body.gameObject.SetActive(false);
            m_advancedOptions.gameObject.SetActive(false);
            m_statePanel.gameObject.SetActive(true);
            m_currentBody = m_itemStatesController.Body;
            InitializeButtons();
            m_collisionButton.interactable = false;
            m_gravityButton.interactable = false;
            m_hideOrShowButton.interactable = false;
            m_editButton.interactable = false;
        }

        /// <summary>
        /// Outside edit mode the models are briefly parented to a chapeau so that visibility can be
        /// changed and saved, then released.
        /// </summary>
        private void ChangeVisibilityMode(bool wasVisible)
        {
            // Records whether this call opened the temporary session, so that only this call's
            // session is closed at the end.
            bool hasEnteredModeAlready = false;

            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                TemporaryEnterEditMode();
                hasEnteredModeAlready = true;
            }

            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;

            List<ModelInfo> modelInfos = ListOfDisplayableAllStackLevel;

            ImportItem?.NetworkSetOperations(s_lastOperation);

            // Sub-item visibility is forwarded only for a group changed through this temporary
            // edit.
            bool shouldAllowFBSetSubItemVisibility = m_browsedElement is RvDEItemGroup && hasEnteredModeAlready;

            // Each model receives the opposite of wasVisible. Only the last index saves, so the
            // selection is stored as one state.
            for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
            {
                modelInfos[i]
                    .ChangeVisibilityMode(!wasVisible, true, shouldAllowFBSetSubItemVisibility, i == modelAfterOpGroupLimitIndex);
            }

            if (hasEnteredModeAlready)
            {
                TemporaryExitEditMode();
            }

            m_currentVisibilityMode = wasVisible ? VisibilityMode.Hidden : VisibilityMode.Visible;
        }

        /// <summary>
        /// Closes the state panel, reopens the advanced options and makes the four locked buttons
        /// pressable again, whatever their state was before.
        /// </summary>
        public void CloseStatePanel()
        {
            m_statePanel.gameObject.SetActive(false);
            OpenAdvancedOptions();
            m_collisionButton.interactable = true;
            m_gravityButton.interactable = true;
            m_hideOrShowButton.interactable = true;
            m_editButton.interactable = true;
        }

        public void OnClickArrowDown()
        {
            if (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)
            {
                return;
            }
            if (m_currentInteractionMode == InteractionMode.Edition)
            {
                return;
            }

            if (m_browsedElement is not IVSBrowsingGroup browsedGroup)
            {
                Debug.LogError("[ERROR] Is not supposed to happen because we already checked that the browsed element is a group");
                return;
            }

            if (browsedGroup.Children.IsNullOrEmpty())
            {
                Debug.LogError("[ERROR] Is not supposed to happen because we already checked that the children is not an empty list");
                return;
            }

            // The bottom entry of the stack is the starting element and is never popped.
            if (m_stackCurrentlyBrowsedElement.Count > 1)
            {
                // Example: with the stack [item, parent], Pop removes parent and Peek returns
                // item, which becomes the browsed element. The down arrow is then enabled only if
                // item is a group with children.
                m_stackCurrentlyBrowsedElement.Pop();
                m_browsedElement = m_stackCurrentlyBrowsedElement.Peek();
                m_arrowUpButton.enabled = true;
                m_arrowDownButton.enabled = m_browsedElement is IVSBrowsingGroup browsedGroupAfter && !browsedGroupAfter.Children.IsNullOrEmpty();
                FillInfoBasedOnCurrentElement();
            }
            else
            {
                Debug.LogError("[ERROR : Tooltip3D : OnClickArrowDown] The Stack has not object, this should never happen!!!");
            }
            OnSelectedItemsChanged?.Invoke(m_browsedElement);
        }

        /// <summary>
        /// Hides the arrows and shows a spinner until the list is rebuilt, so the user cannot
        /// browse during the rebuild.
        /// </summary>
        private void FillInfoBasedOnCurrentElement(UnityAction actionPostFill = null)
        {
            // Without the edit button nothing is rebuilt, and actionPostFill never runs.
            if (!m_editButton)
            {
                return;
            }

            // The arrows are hidden rather than only disabled, so they can neither be seen nor
            // pressed until RefreshInformation shows them again.
            m_arrowDownButton.gameObject.SetActive(false);
            m_arrowUpButton.gameObject.SetActive(false);

            m_rotateWhileWaitingGo.SetActive(true);
            // The task is not awaited. Its result reaches the tooltip through
            // m_syncQueuedActionList, which Update drains.
            _ = AsyncCreateListOfSelectedObjectsBasedOnCurrentElement(m_modelInfo as Model3DInfo, () =>
            {
                RefreshInformation();
                actionPostFill?.Invoke();
            });
        }

        /// <summary>
        /// Collecting the objects runs on a worker thread. Unity objects are only changed later
        /// through the main-thread queue, tagged with the element they belong to.
        /// </summary>
        private async Task AsyncCreateListOfSelectedObjectsBasedOnCurrentElement(Model3DInfo model3DInfo, UnityAction postOpActionSync)
        {
            if (model3DInfo == null)
            {
                Debug.LogError("[GroupOperation] (AsyncListCreation) model3dInfo is null");
                return;
            }

            // Filled inside Task.Run and read only after that task has completed.
            List<GameObject> tempListAllGOs = new List<GameObject>();

            var importItem = model3DInfo.ImportItem;
            if (importItem != null)
            {
                await Task.Run(() =>
                {
                    // An element that is neither an item nor a group leaves the list empty.
                    switch (m_browsedElement)
                    {
                        case RvDEItem rvdeItem:
                            {
                                tempListAllGOs.Add(importItem.GetGameObjectForItem(rvdeItem));
                                break;
                            }
                        case RvDEItemGroup rvdeItemGroup:
                            tempListAllGOs.AddRange(importItem.GetGameObjectsForGroup(rvdeItemGroup));
                            break;
                    }
                });
            }
            else
            {
                tempListAllGOs = new List<GameObject>() { model3DInfo.gameObject };
            }

            // The coroutine starts only when Update dequeues this action on the main thread.
            UnityAction unityActionToRunOnMainThread = () => StartCoroutine(UpdateSelectedList(tempListAllGOs, postOpActionSync));
            // The element is read when the action is queued. Update drops the action if the
            // browsed element has changed since then, unless it is null.
            m_syncQueuedActionList.Enqueue((unityActionToRunOnMainThread, m_browsedElement));
        }

        /// <summary>
        /// Applies the difference between the new object list and the current one. Highlighting is
        /// spread over frames and yields once more than 5 ms have passed since the last yield.
        /// </summary>
        private IEnumerator UpdateSelectedList(List<GameObject> tempListAllGOs, UnityAction postOpAction)
        {
            if (tempListAllGOs == null)
            {
                if (m_modelInfo is not Model3DInfo model3dInfo)
                {
                    Debug.LogError("[GroupOperation] (UpdateSelectedList) m_modelInfo is not Model3dInfo");
                    yield break;
                }

                m_browsingListOfDisplayableAllStackLevel.Add(model3dInfo);
                UpdateCurrentBounds();
                postOpAction?.Invoke();
                yield break;
            }

            // Only a strictly smaller or larger list is applied. A new list of the same size but
            // with different objects is left as it is.
            if (tempListAllGOs.Count < m_browsingListOfDisplayableAllStackLevel.Count)
            {
                // Objects in the current list but missing from the new one lose their selection
                // highlight and are removed from the list.
                IEnumerable<GameObject> gosToRemove = m_browsingListOfDisplayableAllStackLevel.ConvertAll(x => x.gameObject).Except(tempListAllGOs);

                long prevTicks = DateTime.Now.Ticks;
                // 5 ms is 50,000 ticks, each tick being 100 ns.
                long waitTicksLimit = new TimeSpan(0, 0, 0, 0, 5).Ticks;
                
                foreach (var goToRemove in gosToRemove)
                {
                    if (!goToRemove)
                        continue;
                    if (goToRemove.TryGetComponent(out ModelInfo modelInfo))
                    {
                        m_browsingListOfDisplayableAllStackLevel.Remove(modelInfo);
                        modelInfo.TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Selection);
                        // Example: if 6 ms have passed since the last yield, the loop waits for
                        // the end of the frame and starts a new 5 ms window.
                        if (DateTime.Now.Ticks < prevTicks + waitTicksLimit)
                            continue;
                        yield return new WaitForEndOfFrame();
                        prevTicks = DateTime.Now.Ticks;
                    }
                }

                if (m_currentInteractionMode == InteractionMode.Normal)
                    UpdateCurrentBounds();

            }
            else if (tempListAllGOs.Count > m_browsingListOfDisplayableAllStackLevel.Count)
            {
                // Objects in the new list but not in the current one are highlighted and
                // collected, and are added to the list only after the loop.
                List<GameObject> alreadyExistedGOs = m_browsingListOfDisplayableAllStackLevel.ConvertAll(x => x.gameObject);
                IEnumerable<GameObject> gosToAdd = tempListAllGOs.Except(alreadyExistedGOs);
                List<ModelInfo> listModelsToHighlight = new List<ModelInfo>();
                
                long prevTicks = DateTime.Now.Ticks;
                long waitTicksLimit = new TimeSpan(0, 0, 0, 0, 5).Ticks;
                foreach (var goToAdd in gosToAdd)
                {
                    if (!goToAdd)
                        continue;
                    if (goToAdd.TryGetComponent(out ModelInfo modelInfo))
                    {
                        listModelsToHighlight.Add(modelInfo);
                        modelInfo.TryDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Selection);
                        if (DateTime.Now.Ticks < prevTicks + waitTicksLimit)
                            continue;
                        yield return new WaitForEndOfFrame();
                        prevTicks = DateTime.Now.Ticks;
                    }
                }

                // The new models are added after the loop, so the list is never modified while the
                // highlighting is spread across frames.
                m_browsingListOfDisplayableAllStackLevel.AddRange(listModelsToHighlight);
                yield return new WaitForEndOfFrame();
                if (m_currentInteractionMode == InteractionMode.Normal)
                    UpdateCurrentBounds(true, listModelsToHighlight);

            }

            postOpAction?.Invoke();
        }

        /// <summary>
        /// isIncrement grows the current bounds with the new models only. Otherwise the bounds are
        /// rebuilt from the whole list. Models with default bounds are skipped, and the first valid
        /// bounds replace the empty start value instead of being encapsulated with the origin.
        /// </summary>
        private void UpdateCurrentBounds(bool isIncrement = false,
            List<ModelInfo> listNewModelsToInclude = null)
        {
            // Incremental mode is used after models are added, so the existing box only grows.
            if (isIncrement)
            {
                foreach (var modelToInclude in listNewModelsToInclude)
                {
                    if (!modelToInclude)
                    {
                        continue;
                    }

                    Bounds boundsToAdd = modelToInclude.GetCurrentBounds();
                    if (boundsToAdd == default)
                        continue;
                    if (m_currentBounds == default)
                    {
                        m_currentBounds = boundsToAdd;
                        continue;
                    }

                    m_currentBounds.Encapsulate(boundsToAdd);
                }
            }
            else
            {
                // Example: boxes centered at (0,0,0) and (3,0,0), each of size 2, give a box
                // centered at (1.5,0,0) with size (5,2,2).
                m_currentBounds = new Bounds();
                foreach (var model3DInfo in ListOfDisplayableAllStackLevel)
                {
                    if (!model3DInfo)
                    {
                        continue;
                    }

                    Bounds modelBounds = model3DInfo.GetCurrentBounds();
                    if (modelBounds == default)
                        continue;
                    if (m_currentBounds == default)
                    {
                        m_currentBounds = modelBounds;
                        continue;
                    }

                    m_currentBounds.Encapsulate(modelBounds);
                }
            }

            // The volume is the product of the box sides, rounded to 3 decimals. For example 2 ×
            // 1.5 × 0.5 gives 1.5.
            m_currentVolumeBasedOnBounds = (float) Math.Round(
                m_currentBounds.size.x * m_currentBounds.size.y * m_currentBounds.size.z, 3);

            ResizeGoBoundingBox();
        }

        public GameObject GetBoundingBox()
        {
            return m_goTransparentBoundingBox;
        }

        /// <summary>
        /// The collider scale is divided by the parent's lossy scale so the world size matches the
        /// bounds under a scaled chapeau. For example, size 2 under a parent scaled 4 gives a local
        /// scale of 0.5.
        /// </summary>
        public void ResizeGoBoundingBox()
        {
            // The bounding box instance is created on the first call, at the current center, with
            // its axis helpers showing the real scale.
            if (!m_goTransparentBoundingBox)
            {
                m_goTransparentBoundingBox = Instantiate(m_transparentBoundingBoxPrefab,
                    m_currentBounds.center,
                    Quaternion.identity);
                m_goTransparentBoundingBox.GetComponent<AxisHelpers>().DisplayRealScale = true;
                m_boxColliderBoundingBox =
                    m_goTransparentBoundingBox.transform.GetChild(0).GetComponent<BoxCollider>();
                m_boxColliderBoundingBox.transform.localPosition = Vector3.zero;
            }

            m_goTransparentBoundingBox.transform
                .SetPositionAndRotation(m_currentBounds.center, Quaternion.identity);
            var parentLossyScale = m_goTransparentBoundingBox.transform.parent
                ? m_goTransparentBoundingBox.transform.parent.lossyScale
                : Vector3.one;

            var currentBoundsSize = m_currentBounds.size;
            m_boxColliderBoundingBox.transform.localScale = new Vector3(
                currentBoundsSize.x / parentLossyScale.x,
                currentBoundsSize.y / parentLossyScale.y,
                currentBoundsSize.z / parentLossyScale.z
            );

            // During an edit session, the holder's controller receives the collider so its gizmo
            // uses the new size.
            if (m_holderObjectController)
            {
                m_holderObjectController.SetBoundingBoxCollider(m_boxColliderBoundingBox);
            }
        }

        /// <summary>
        /// Adds the selection highlight to each live model in the list.
        /// </summary>
        private void HighlightNewListOfSelectedObjects(List<ModelInfo> listGOsToHiglight)
        {
            foreach (var modelInfo in listGOsToHiglight)
            {
                if (modelInfo)
                {
                    modelInfo.TryDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Selection);
                }
            }
        }

        /// <summary>
        /// Destroy removes each row at the end of the frame. The list is emptied at once, so new
        /// rows can be tracked straight away.
        /// </summary>
        public void ReinitializeListItems()
        {
            foreach (var item in ListItems)
            {
                Destroy(item);
            }

            ListItems.Clear();
        }

        /// <summary>
        /// Toggles the edit session. The toggle is refused without the licence flag, or for a
        /// tooltip controlled by another user.
        /// </summary>
        public void SwitchEditMode()
        {
            if (!CheckForEditionFlag()) return;

            if (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)
            {
                return;
            }

            if (m_currentInteractionMode == InteractionMode.Edition)
            {
                ExitEditMode();
                return;
            }
            
            EnterEditMode();
        }

        /// <summary>
        /// True until Start computes it from the licence and the model's representation.
        /// </summary>
        private bool m_canEdit3DModels = true;

        private bool CheckForEditionFlag()
        {
            if (!m_canEdit3DModels)
            {
                LicenseGlobalManager.Instance.FeaturesManager.NotificationForNonExistenceOfGestion3DModelsFlag();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false only when taking network control fails. The other failures return true
        /// after logging, with edit state partly set.
        /// </summary>
        private bool EnterEditMode(bool isFastEditing = false)
        {
            // Fast editing skips this in-use notice.
            if (ImportItem != null && !isFastEditing)
            {
                // The notification is informational only. Editing still continues when the file is
                // not locked by this user.
                if (!ImportItem.GetResFile().IsLockedByMe() || ImportItem.GetResFile().HadControl)
                {
                    const string localizationTable = "Basique";
                    string entryReference = "AlreadyInUse";
                    string localizedString =
                        LocalizationSettings.StringDatabase.GetLocalizedString(localizationTable, entryReference);
                    NotificationManager.Get().CreateNotification(localizedString);
                }
            }
            
            // Only one tooltip can edit at a time, so any previous editor is closed first.
            if (s_onlyEditInstance)
            {
                s_onlyEditInstance.ExitEditModeAndResetImage();
            }

            // Leaving the network room destroys this tooltip while it is editing. ExitEditMode
            // removes this handler.
            if (PhotonNetworkManager.Instance.PhotonNetworkInstance)
            {
                PhotonNetworkManager.Instance.PhotonNetworkInstance.OnLocalPlayerLeftRoom += CleanGameObjectOnLeftRoom;
            }

            // If control is refused, the callback shows the in-use notice and leaves edit mode.
            if (!PhotonNetworkManager.Instance.PhotonNetworkHelper.TryToTakeControlOfModel(ImportItem?.GetModel3DSerializable(), OnFailedTryToTakeControl))
            {
                return false;
            }

            // A non-editable model still enters edit mode. The user only gets a notice.
            CheckForProjectModel();
            InitializeButtons();

            // The mask is hidden, and the tooltip is anchored and unfolded, before the buttons are
            // enabled.
            m_mask.SetActive(false);
            AnchorAndUnfold();

            DisableArrows();

            m_translationButton.enabled = true;
            m_rescaleButton.enabled = true;
            m_rotationButton.enabled = true;
            m_advancedOptionsButton.enabled = true;
            m_freeButton.enabled = true;
            m_freeAdvancedOptionsButton.enabled = true;
            m_crossSection.enabled = true;
            m_colorSelection.enabled = true;
            
            var currentElementAsGroup = m_browsedElement as IVSBrowsingGroup;
            bool isSingleItem = currentElementAsGroup == null;

            // Example: the last operation was on group A. Editing A keeps undo enabled, editing
            // group B disables it, and editing a single item always enables it.
            bool canUndoPreviousAction = isSingleItem || currentElementAsGroup == s_lastGroupConcernedByAnOperation;
            
            m_transparencyButton.enabled = true;
            m_advancedOptionsController.TransparencyButton.enabled = true;
            UpdateUndoButtonsState(canUndoPreviousAction);

            bool currentStateOfTranslation = false;
            m_translationButton.GetComponent<CustomButtonBoolean>().SetState(currentStateOfTranslation);

            bool currentStateOfRotation = false;
            m_rotationButton.GetComponent<CustomButtonBoolean>().SetState(currentStateOfRotation);

            bool currentStateOfRescale = false;
            m_rescaleButton.GetComponent<CustomButtonBoolean>().SetState(currentStateOfRescale);

            bool currentStateOfFree = false;
            m_freeButton.GetComponent<CustomButtonBoolean>().SetState(currentStateOfFree);

            // The mode is switched before the lists are built, so ListOfDisplayableAllStackLevel
            // below already returns the edition list.
            m_currentInteractionMode = InteractionMode.Edition;

            (GameObject holderGroupGo, GameObject objOriginGroupGo) listOfModifiableObjectsForGroup = default;
            // A group is edited through its origin and holder objects, in that order. The holder
            // is last, so it receives the aggregate state flag.
            if (!isSingleItem)
            {
                listOfModifiableObjectsForGroup = ImportItem.GetGroupGameObjectFor((RvDEItemGroup)currentElementAsGroup);
                var (holderGroupGo, objOriginGroupGo) = listOfModifiableObjectsForGroup;
                if (holderGroupGo == null && objOriginGroupGo == null)
                {
                    Debug.LogError("[GroupOperation] Group GameObject is null when entering editMode");
                    return true;
                }

                // The group's objects replace the edition list, with the origin first and the
                // holder second.
                m_editionListOfDisplayableAllStackLevel.Clear();
                m_editionListOfDisplayableAllStackLevel.Add(listOfModifiableObjectsForGroup.objOriginGroupGo
                    .GetComponent<GroupModel3dInfo>());
                m_editionListOfDisplayableAllStackLevel.Add(listOfModifiableObjectsForGroup.holderGroupGo
                    .GetComponent<GroupModel3dInfo>());
            }
            else
            {
                // A copy is made, so changes during editing do not change the browsing list.
                m_editionListOfDisplayableAllStackLevel = new List<ModelInfo>(m_browsingListOfDisplayableAllStackLevel);
            }
            // Creates a new chapeau at the pivot and parents every listed model to it.
            SetChapeauAsParentOfSelectectedObjectsInEditMode(isSingleItem);

            if (!m_holderGo)
            {
                Debug.LogError("[Tooltip3D] Error : No Chapeau GameObject created.");
                return true;
            }

            m_holderObjectController = m_holderGo.GetComponent<ObjectController>();

            if (!m_holderObjectController)
            {
                Debug.LogError(
                    "[Tooltip3D] Error : No ObjectController component on instantiated ObjectControllerGameObject");
                return true;
            }

            // The holder's controller reports gizmo and free-hand events back to this tooltip.
            m_holderObjectController.SetTooltipReference(this);
            ListenToObjectInteraction();

            List<GameObject> objectsToManipulate = new List<GameObject>(ListOfDisplayableAllStackLevel.Count);

            foreach (var modelInfo in ListOfDisplayableAllStackLevel)
            {
                if (modelInfo)
                {
                    objectsToManipulate.Add(modelInfo.gameObject);
                }
            }

            // The controller receives the live model objects to move, and the interface controller
            // whose buttons drive it.
            m_holderObjectController.InitializeObjects(objectsToManipulate);
            m_holderObjectController.InitializeActions(m_interfaceController);
            
            // Bounds are recomputed only when the bounding box already exists.
            if (m_goTransparentBoundingBox != null)
                UpdateCurrentBounds();

            // The slot is taken only after the chapeau and its controller are ready. The earlier
            // returns leave it unchanged.
            s_onlyEditInstance = this;

            // In manipulation mode the free-move tool is selected straight away.
            if (GlobalManager.Instance.UserManager.CurrentInteractionMode == UserManager.InteractionMode.Manipulation)
            {
                m_interfaceController.OnFreeClick();
                m_freeButton.GetComponent<CustomButtonBoolean>().SetState(true);
                
            }

            // If the import item is cleared while this session is open, OnCleared destroys the
            // chapeau and the tooltip.
            if (ImportItem != null)
            {
                ImportItem.OnCleared += OnCleared;
            }

            return true;
        }

        /// <summary>
        /// Runs when control of the model is refused. It shows the in-use notice, leaves edit mode
        /// and resets the edit image.
        /// </summary>
        private void OnFailedTryToTakeControl()
        {
            CreateAlreadyUsedNotification();
           ExitEditModeAndResetImage();
        }

        /// <summary>
        /// Destroys the tooltip when the local player leaves the room during editing.
        /// </summary>
        private void CleanGameObjectOnLeftRoom()
        {
            if (gameObject)
                Destroy(gameObject);
        }

        /// <summary>
        /// When the import item is cleared during editing, the chapeau and the tooltip are
        /// destroyed so that neither keeps references to removed objects.
        /// </summary>
        private void OnCleared()
        {
            // Outside an edit session the clearing is ignored.
            if (m_currentInteractionMode != InteractionMode.Edition)
                return;

            if (m_holderGo)
            {
                Destroy(m_holderGo);
            }

            if (gameObject)
            {
                Destroy(gameObject);
            }
        }

        private static void CreateAlreadyUsedNotification()
        {
            string localizedString =
                LocalizationUtil.GetLocalizedString("Infobulle Nova", "AlreadyUsed");
            NotificationManager.Get().CreateNotification(localizedString);
        }

        /// <summary>
        /// The locale argument is not read. RefreshInformation fetches every localized string
        /// again.
        /// </summary>
        private void RefreshInformationsEvent(Locale locale)
        {
            RefreshInformation();
        }

        /// <summary>
        /// Only shows a warning. Editing a project model is not blocked here.
        /// </summary>
        private void CheckForProjectModel()
        {
            if (m_modelInfo == null)
            {
                return;
            }
            if (!m_modelInfo.IsEditable)
            {
                NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Infobulle Nova", "ProjectModelEditing"));
            }
        }
        
        /// <summary>
        /// Stopping the guard coroutine allows the unfold to happen in the same frame as the
        /// anchoring.
        /// </summary>
        public override void AnchorAndUnfold()
        {
            if (!IsAnchoredInWorld)
            {
                //True === Ancrer
                AnchorInWorld();

                if (m_waitBetweenTwoOperationsCoroutine != null)
                {
                    StopCoroutine(m_waitBetweenTwoOperationsCoroutine);
                }
                m_waitBetweenTwoOperationsCoroutine = null;
            }

            // Example: a folded, tethered tooltip is anchored and then unfolded in one call. An
            // anchored, unfolded one is left as it is.
            if (m_isFolded)
            {
                //True === Déplier
                SwitchFleetingState();
            }
        }
        
        /// <summary>
        /// Nothing is restored when there is no chapeau, or when control cannot be released while
        /// in a room. The models then stay in edit mode.
        /// </summary>
        public void ExitEditMode()
        {
            if (PhotonNetworkManager.Instance.PhotonNetworkInstance)
            {
                var instance = PhotonNetworkManager.Instance.PhotonNetworkInstance;
                instance.OnLocalPlayerLeftRoom -= CleanGameObjectOnLeftRoom;

            }
            if (!m_holderObjectController)
            {
                return;
            }

            // Inside a room, control must be released before anything is restored. Outside a room
            // this step is skipped.
            if (PhotonNetwork.InRoom && !PhotonNetworkManager.Instance.PhotonNetworkHelper.ReleaseControl(ImportItem
                .GetModel3DSerializable()))
            {
                Debug.Log("[Multi] Cannot release control of the object");
                return;
            }
            // Unlocks the model for other users, whether or not a room is joined.
            PhotonNetworkManager.Instance.PhotonNetworkHelper.UnLockModel(ImportItem?.GetModel3DSerializable());
            
            m_mask.SetActive(true);

            // The exit event is raised only by the instance that held the global edit slot.
            if (s_onlyEditInstance == this)
            {
                s_onlyEditInstance = null;
                EventExitEditMode?.Invoke();
            }

            // The panels are closed in this order, and each close reopens its parent panel.
            CloseAdvancedTransform();
            CloseCrossSection();
            CloseColorSelection();
            CloseAdvancedOptions();

            // Every manipulation control goes back to the locked state that Start set.
            m_translationButton.enabled = false;
            m_rescaleButton.enabled = false;
            m_rotationButton.enabled = false;
            m_advancedOptionsButton.enabled = false;
            m_freeButton.enabled = false;
            m_freeAdvancedOptionsButton.enabled = false;
            m_undoButton.enabled = false;
            m_advancedOptionsController.UndoButton.enabled = false;
            m_transparencyButton.enabled = false;
            m_advancedOptionsController.TransparencyButton.enabled = false;
            m_crossSection.enabled = false;
            m_colorSelection.enabled = false;

            // The models go back to their parents while the mode is still Edition, because
            // ListOfDisplayableAllStackLevel returns the edition list only in that mode.
            ReturnGOsToOriginalParentInEditMode();
            m_currentInteractionMode = InteractionMode.Normal;

            // The chapeau is destroyed only after the models have left it.
            DeleteChapeau();

            TryEnableArrows();
            if (m_goTransparentBoundingBox != null)
                UpdateCurrentBounds();
            // Pending hierarchy changes are processed, and the clear handler is removed.
            if (ImportItem != null)
            {
                ImportItem?.ChangeObjectsHierarchyChangesNotProcessedYet();
                ImportItem.OnCleared -= OnCleared;
            }

            GlobalManager.Instance.Library3dManager.InvokeModelVisibilityChanged();
        }

        /// <summary>
        /// Lighter version of EnterEditMode. It skips the network lock, the UI and the global edit
        /// slot, and is used for one-off changes such as visibility, collision and undo.
        /// </summary>
        public void TemporaryEnterEditMode()
        {
            DisableArrows();

            var currentElementAsGroup = m_browsedElement as IVSBrowsingGroup;
            bool isSingleItem = currentElementAsGroup == null;

            // Set first, as in EnterEditMode, so the list getter below targets the edition list.
            m_currentInteractionMode = InteractionMode.Edition;

            (GameObject holderGroupGo, GameObject objOriginGroupGo) listOfModifiableObjectsForGroup = default;
            if (!isSingleItem)
            {
                listOfModifiableObjectsForGroup = ImportItem.GetGroupGameObjectFor((RvDEItemGroup)currentElementAsGroup);
                var (holderGroupGo, objOriginGroupGo) = listOfModifiableObjectsForGroup;
                if (holderGroupGo == null && objOriginGroupGo == null)
                {
                    Debug.LogError("[GroupOperation] Group GameObject is null when entering editMode");
                    return;
                }

                m_editionListOfDisplayableAllStackLevel.Clear();
                m_editionListOfDisplayableAllStackLevel.Add(listOfModifiableObjectsForGroup.objOriginGroupGo
                    .GetComponent<GroupModel3dInfo>());
                m_editionListOfDisplayableAllStackLevel.Add(listOfModifiableObjectsForGroup.holderGroupGo
                    .GetComponent<GroupModel3dInfo>());
            }
            else
            {
                m_editionListOfDisplayableAllStackLevel = new List<ModelInfo>(m_browsingListOfDisplayableAllStackLevel);
            }
            SetChapeauAsParentOfSelectectedObjectsInEditMode(isSingleItem);

            if (!m_holderGo)
            {
                Debug.LogError("[Tooltip3D] Error : No Chapeau GameObject created.");
                return;
            }

            m_holderObjectController = m_holderGo.GetComponent<ObjectController>();

            if (!m_holderObjectController)
            {
                Debug.LogError(
                    "[Tooltip3D] Error : No ObjectController component on instantiated ObjectControllerGameObject");
                return;
            }

            m_holderObjectController.SetTooltipReference(this);
            ListenToObjectInteraction();

            List<GameObject> objectsToManipulate = new List<GameObject>(ListOfDisplayableAllStackLevel.Count);

            foreach (var modelInfo in ListOfDisplayableAllStackLevel)
            {
                if (modelInfo)
                {
                    objectsToManipulate.Add(modelInfo.gameObject);
                }
            }

            m_holderObjectController.InitializeObjects(objectsToManipulate);
            m_holderObjectController.InitializeActions(m_interfaceController);
            
            if (m_goTransparentBoundingBox != null)
                UpdateCurrentBounds();
        }

        public void TemporaryExitEditMode()
        {
            // Models return to their parents before the mode becomes Normal, for the same
            // list-selection reason as in ExitEditMode.
            ReturnGOsToOriginalParentInEditMode();
            m_currentInteractionMode = InteractionMode.Normal;

            // The chapeau is destroyed directly. The shared edit slot, the mask and the buttons
            // are left untouched.
            GameObjectUtil.Destroy(m_holderGo);
            m_holderObjectController = null;
            ImportItem?.ChangeObjectsHierarchyChangesNotProcessedYet();
            TryEnableArrows();
        }

        /// <summary>
        /// resetHolder false reuses the current chapeau and only moves it. The pivot is the linked
        /// object for a single item and the first model for a group.
        /// </summary>
        private void SetChapeauAsParentOfSelectectedObjectsInEditMode(bool isSingleItem, bool resetHolder = true)
        {
            if (ListOfDisplayableAllStackLevel.IsNullOrEmpty())
            {
                return;
            }

            // With resetHolder true, any previous chapeau is destroyed before a new one is made.
            if (m_holderGo != null && resetHolder)
            {
                GameObjectUtil.Destroy(m_holderGo);
            }

            // Example: for a group, the edition list starts with the origin object, so the chapeau
            // is placed on the origin.
            Transform referenceTransform =
                isSingleItem ? m_linkedObject.transform : ListOfDisplayableAllStackLevel[0].transform;
            if (resetHolder || !m_holderGo)
            {
                m_holderGo = Instantiate(m_objectControllerPrefab, referenceTransform.position,
                    referenceTransform.rotation);
            }
            else
            {
                m_holderGo.transform.SetPositionAndRotation(referenceTransform.position, referenceTransform.rotation);
            }

            // Each live model is reparented under the chapeau and put into edition.
            foreach (ModelInfo modelInfo in ListOfDisplayableAllStackLevel)
            {
                if (modelInfo)
                {
                    modelInfo.ParentToObjectAndEnterEdition(m_holderGo);
                }
            }

            // The bounding box is parented along with the models so that it follows the gizmo.
            m_goTransparentBoundingBox.transform.parent = m_holderGo.transform;
        }

        /// <summary>
        /// Sends every listed model back to its parent and detaches the bounding box from the
        /// chapeau.
        /// </summary>
        private void ReturnGOsToOriginalParentInEditMode()
        {
            foreach (ModelInfo modelInfo in ListOfDisplayableAllStackLevel)
            {
                if (modelInfo)
                {
                    modelInfo.ReturnToOriginalParentAndExitEdition();
                }
            }

            // Scale is reset because the box may have picked up the chapeau's scale while it was
            // parented.
            m_goTransparentBoundingBox.transform.parent = null;
            m_goTransparentBoundingBox.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Hiding the box also removes the selection highlight from the tooltip's model info.
        /// </summary>
        public bool DisplayBoundingBox
        {
            set
            {
                m_goTransparentBoundingBox.SetActive(value);
                if (value) return;
                if (m_modelInfo is Model3DInfo model3DInfo)
                {
                    model3DInfo.TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Selection);
                }
                else
                {
                    Debug.LogError("[GroupOperation] (DisplayBB) m_modelInfo is not Model3dInfo");
                }
            }
        }

        /// <summary>
        /// Leaves edit mode and sets the edit toggle image to off.
        /// </summary>
        private void ExitEditModeAndResetImage()
        {
            ExitEditMode();
            m_editButton.GetComponent<CustomButtonBoolean>().SetState(false);
        }

        /// <summary>
        /// Closes the current edit session when its import item is in the given list. At most one
        /// tooltip is affected, because only one holds the slot.
        /// </summary>
        public static void ExitEditMode(List<VsImportItem> importItems)
        {
            if (s_onlyEditInstance == null) return;
            
            foreach (var vsImportItem in importItems)
            {
                if (Equals(vsImportItem, s_onlyEditInstance.ImportItem))
                {
                    s_onlyEditInstance.ExitEditModeAndResetImage();
                    return;
                }
            }
        }

        private void DisableArrows()
        {
            m_arrowUpButton.enabled = false;
            m_arrowDownButton.enabled = false;
        }

        /// <summary>
        /// Rebuilds all rows from scratch. Position, rotation, scale and size are converted to
        /// world coordinates and rounded to 3 decimals in the current culture.
        /// </summary>
        public override void RefreshInformation()
        {
            // Rooms default to the localized no-information text, and floors default to an empty
            // string.
            string arrayRoom = LocalizationUtil.GetLocalizedString("Infobulle Nova", "NoInformationAvailable");
            string arrayFloor = "";

            // Old rows are removed first. Every row below is created anew.
            ReinitializeListItems();
            
            List<(string, string)> standardInformation = new();
            List<(string, string)> standardAttributes = new();
            List<(string, string)> advancedAttributes = new();

            bool isCurrentElementGroup = m_browsedElement is RvDEItemGroup;

            if (isCurrentElementGroup)
            {
                RvDEItemGroup browsedElementAsGroup = (RvDEItemGroup) m_browsedElement;

                SetParentGroupName(browsedElementAsGroup.GetGroupName());

                standardInformation.AddRange(browsedElementAsGroup.GetStandardInfo());
                standardAttributes.AddRange(browsedElementAsGroup.GetStandardAttributes());
                advancedAttributes.AddRange(browsedElementAsGroup.GetAdvancedAttributes());

                // For a duplicated import item, the group's API id is shown when a representation
                // is found for this model's representation.
                if (m_modelInfo.ImportItem is VsImportItemDuplicated importItemD)
                {
                    var displayContext = importItemD.GetRepresentationFor(browsedElementAsGroup, m_modelInfo.Representation);
                    if (displayContext)
                    {
                        standardInformation.Add(("API ID : ", displayContext.LowerId.ToString()));
                    }
                }
            } else {
                Model3DInfo model3DInfo = (Model3DInfo) m_modelInfo;

                if (m_modelInfo.Item != null)
                {
                    // For an item, the header shows the item's parent group name.
                    // DisplayNameOfCurrentlyElement sets it again below from the browsed element.
                    SetParentGroupName(model3DInfo.ItemAsRvDeItem.ParentGroup.Name);

                    List<PremiseBehaviour> premiseBehaviours = model3DInfo.ItemAsRvDeItem.RoomList;
                    List<FloorBehaviour> floorBehaviours = model3DInfo.ItemAsRvDeItem.FloorList;
                    bool firstRoom = true;
                    string fieldStringRvtRooms = "";
                    // Example: rooms A and B give " : A , B". The leading " : " comes from the
                    // first room.
                    foreach (var premiseBehaviour in premiseBehaviours)
                    {
                        if (premiseBehaviour)
                        {
                            fieldStringRvtRooms = fieldStringRvtRooms + (firstRoom ? " : " : " , ") + premiseBehaviour.name;
                            firstRoom = false;
                        }
                    }

                    // With no named room, the localized "no information" text remains.
                    if (!fieldStringRvtRooms.Equals(""))
                        arrayRoom = fieldStringRvtRooms;

                    firstRoom = true;
                    // Example: floors F1 and F2 give "F1 , F2". Floor behaviours without a project
                    // floor are skipped.
                    foreach (var floorBehaviour in floorBehaviours)
                    {
                        if (floorBehaviour && floorBehaviour.ProjectFloor)
                        {
                            arrayFloor = arrayFloor + (firstRoom ? "" : " , ") + floorBehaviour.ProjectFloor.Name;
                            firstRoom = false;
                        }
                    }

                    //Fallback if the old project format does not include Floors (but has Premises), we use the one provided by the Premises
                    if (floorBehaviours.IsNullOrEmpty() & !premiseBehaviours.IsNullOrEmpty())
                    {
                        Debug.LogError(
                            "[TOOLTIP] No floor but room which is odd. Is it an old project format ?");
                        firstRoom = true;
                        foreach (var premiseBehaviour in premiseBehaviours)
                        {
                            var floorToUse = premiseBehaviour.GetBestProjectFloor();
                            if (floorToUse)
                            {
                                arrayFloor = arrayFloor + (firstRoom ? "" : " , ") + floorToUse.Name;
                                firstRoom = false;
                            }
                        }
                    }

                    standardAttributes.AddRange(model3DInfo.ItemAsRvDeItem.StandardMetadata());
                    advancedAttributes.AddRange(model3DInfo.ItemAsRvDeItem.AdvancedMetadata());

                    // Only a non-negative representation id is shown.
                    if (model3DInfo.Representation.LowerId >= 0)
                    {
                        standardInformation.Add(("API ID", model3DInfo.Representation.LowerId.ToString()));
                    }
                }
            }

            SetComments(m_browsedElement);

            // Sizes come from the bounds computed for the current list. They are converted to
            // world coordinates and rounded.
            Vector3 worldSize = Vector3Util.ConvertUnityToWorldCoordinates(m_currentBounds.size);
            var xSize = Math.Round(worldSize.x, 3);
            var ySize = Math.Round(worldSize.y, 3);
            var zSize = Math.Round(worldSize.z, 3);

            // The linked object supplies the rotation and scale unless a group holder replaces it
            // below.
            GameObject correspondingGO = m_linkedObject;
            Vector3 worldPosition;

            // Groups report the position of their holder when it exists, and otherwise the center
            // of the bounds.
            if (isCurrentElementGroup)
            {
                var objectHoldingActionBehaviours = ImportItem.GetExistingGroupModelInfosFor(
                    (RvDEItemGroup) m_browsedElement);
                if (!objectHoldingActionBehaviours.Item1)
                {
                    if (m_currentInteractionMode == InteractionMode.Edition)
                    {
                        Debug.LogError(
                            $"[Tooltip3d : RefreshInformation] : No group holder found for group" +
                            " " +
                            ((RvDEItemGroup) m_browsedElement).Name);
                    }

                    worldPosition = Vector3Util.ConvertUnityToWorldCoordinates(m_currentBounds.center);
                }
                else
                {
                    worldPosition = Vector3Util.ConvertUnityToWorldCoordinates(objectHoldingActionBehaviours
                        .Item1.transform.position);
                    correspondingGO = objectHoldingActionBehaviours.Item1.gameObject;
                }
            }
            else
            {
                worldPosition = Vector3Util.ConvertUnityToWorldCoordinates(m_linkedObject.transform.position);
            }

            // Angles are made signed before conversion, for example 350 becomes -10.
            Vector3 worldRotation = Vector3Util.ConvertUnityToWorldCoordinates(NormalizeRotation(correspondingGO.transform.eulerAngles));

            Vector3 localScale = correspondingGO.transform.localScale;
            // During editing the chapeau's scale is applied as well, since it carries the pending
            // scaling.
            if (m_currentInteractionMode == InteractionMode.Edition)
            {
                localScale.Scale(GetChapeau().transform.localScale);
            }
            Vector3 worldScale = Vector3Util.ConvertUnityToWorldCoordinates(localScale);

            // Each subtitle row with a null value is followed by exactly three rows, which
            // CreateListItems nests under it. The volume row after the last group therefore falls
            // under the top title.
            var advancedInformation = new List<(string, string)>();
            advancedInformation.Add(("POSITION", null));
            advancedInformation.Add(("X", Math.Round(worldPosition.x, 3).ToString(CultureInfo.CurrentCulture)));
            advancedInformation.Add(("Y", Math.Round(worldPosition.y, 3).ToString(CultureInfo.CurrentCulture)));
            advancedInformation.Add(("Z", Math.Round(worldPosition.z, 3).ToString(CultureInfo.CurrentCulture)));

            advancedInformation.Add(("ROTATION", null));
            advancedInformation.Add(("X", Math.Round(worldRotation.x, 3).ToString(CultureInfo.CurrentCulture)));
            advancedInformation.Add(("Y", Math.Round(worldRotation.y, 3).ToString(CultureInfo.CurrentCulture)));
            advancedInformation.Add(("Z", Math.Round(worldRotation.z, 3).ToString(CultureInfo.CurrentCulture)));

            advancedInformation.Add(("SCALE", null));
            advancedInformation.Add(("X", Math.Round(worldScale.x, 3).ToString(CultureInfo.CurrentCulture)));
            advancedInformation.Add(("Y", Math.Round(worldScale.y, 3).ToString(CultureInfo.CurrentCulture)));
            advancedInformation.Add(("Z", Math.Round(worldScale.z, 3).ToString(CultureInfo.CurrentCulture)));

            advancedInformation.Add(("DIMENSION", null));
            advancedInformation.Add(("X", xSize.ToString(CultureInfo.CurrentCulture)));
            advancedInformation.Add(("Y", ySize.ToString(CultureInfo.CurrentCulture)));
            advancedInformation.Add(("Z", zSize.ToString(CultureInfo.CurrentCulture)));

            // The volume was already rounded in UpdateCurrentBounds.
            var textForVolume = LocalizationUtil.GetLocalizedString("Infobulle Nova", "TotalVolume");
            advancedInformation.Add((textForVolume, m_currentVolumeBasedOnBounds.ToString(CultureInfo.CurrentCulture)));
            
            // Rooms and floors are shown only when no other standard information was given.
            if (standardInformation.Count == 0)
            {
                var localizedRooms = LocalizationUtil.GetLocalizedString("Infobulle Nova", "Rooms");
                standardInformation.Add((localizedRooms, arrayRoom));
                var localizedFloors = LocalizationUtil.GetLocalizedString("Infobulle Nova", "Floors");
                standardInformation.Add((localizedFloors, arrayFloor));
            }

            SetStandardInformations(standardInformation, standardAttributes);

            // The advanced attributes get their own title under the same advanced content.
            List<(string, string)> fieldStringAdvanced = new List<(string, string)>();

            fieldStringAdvanced.AddRange(advancedAttributes);
            // The advanced panel shows the standard information followed by the transform rows.
            standardInformation.AddRange(advancedInformation);
            SetAdvancedInformation(standardInformation, fieldStringAdvanced);

            DisplayNameOfCurrentlyElement();
            
            // Hides the spinner and shows the arrows that FillInfoBasedOnCurrentElement hid.
            m_rotateWhileWaitingGo.SetActive(false);
            m_arrowDownButton.gameObject.SetActive(true);
            m_arrowUpButton.gameObject.SetActive(true);
            
            // The visibility and collision toggles are both refreshed from the first listed model.
            RefreshVisibilityButtonBasedOnCurrentElement(m_browsedElement);
            RefreshCollisionButtonBasedOnCurrentElement(m_browsedElement);
            
            GlobalManager.Instance.VignetteGestionManager.SendUpdateMyInfo(this);
        }

        /// <summary>
        /// Maps Euler angles above 180 into the negative range, for example 270 becomes -90, so the
        /// rotation reads as a signed value.
        /// </summary>
        private Vector3 NormalizeRotation(Vector3 rotation)
        {
            float NormalizeAngle(float angle)
            {
                if (angle > 180)
                    angle -= 360;

                return angle;
            }
            return new Vector3(NormalizeAngle(rotation.x), NormalizeAngle(rotation.y), NormalizeAngle(rotation.z));
        }

        /// <summary>
        /// Without a browsed element, the arrows keep their current state.
        /// </summary>
        private void TryEnableArrows()
        {
            if (m_browsedElement == null)
            {
                return;
            }

            VsImportItem vsImportItemOfModel3d = m_modelInfo.ImportItem;

            //Can't change the hierarchy of a compacted item so we disable the arrows to avoid creating bugs 
            if (vsImportItemOfModel3d != null && vsImportItemOfModel3d.IsCompacted)
            {
                m_arrowUpButton.enabled = false;
                m_arrowDownButton.enabled = false;
                return;
            }

            // Up is allowed below the root, and down only into a group with children.
            m_arrowUpButton.enabled = m_browsedElement.Depth > 0;
            m_arrowDownButton.enabled =
                m_browsedElement is IVSBrowsingGroup browsedGroup &&
                !browsedGroup.Children.IsNullOrEmpty();
        }

        /// <summary>
        /// Free-hand begin and end share the gizmo handlers, so both kinds of interaction are
        /// recorded and committed the same way.
        /// </summary>
        private void ListenToObjectInteraction()
        {
            m_holderObjectController.OnGizmoInteractionBegin += GizmoInteractionBegin;
            m_holderObjectController.OnGizmoInteractionEnd += GizmoInteractionEnd;
            m_holderObjectController.OnGizmoInteractionUpdate += GizmoInteractionUpdate;
            m_holderObjectController.OnFreeHandInteractionBegin += GizmoInteractionBegin;
            m_holderObjectController.OnFreeHandInteractionEnd += GizmoInteractionEnd;
        }

        /// <summary>
        /// Records the gizmo's operation, so GizmoInteractionEnd, TransmitOperation and undo all
        /// use it.
        /// </summary>
        private void GizmoInteractionBegin()
        {
            s_lastOperation = m_holderObjectController.LastOperationViaGizmo;
            // While the gizmo is being dragged, a temporary state is sent every 0.5 s, so other
            // users see the motion before it is committed.
            InvokeRepeating(nameof(TransmitOperation), 0.5f, 0.5f);
        }

        /// <summary>
        /// Depth 0 shows [ROOT]. Any other depth shows the parent's name.
        /// </summary>
        private void DisplayNameOfCurrentlyElement()
        {
            if (m_browsedElement != null && m_browsedElement.Depth > 0)
            {
                SetParentGroupName(m_browsedElement.Parent.Name);
            }
            else
            {
                SetParentGroupName("[ROOT]");
            }

            // The name is built by GetModelNameAndParents from 23, 40 and 19, which are used here
            // as given.
            SetName(GetModelNameAndParents(true, 23, 40, 19));
            m_serializableObjectBehaviour?.RaiseEventMessageFlag();
        }

        /// <summary>
        /// Commits the final transform of every model as its current state, with world and local
        /// pose taken relative to the original parent, and allows undo for this selection.
        /// </summary>
        private void GizmoInteractionEnd()
        {
            // The repeating transmission stops before anything else, including the early returns.
            CancelInvoke(nameof(TransmitOperation));

            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                Debug.LogError("[ERROR] Is not supposed to happen, this method should never be called outside of Edition mode");
                return;
            }

            if (ListOfDisplayableAllStackLevel == null || ListOfDisplayableAllStackLevel.Count <= 0)
            {
                Debug.LogError("[ERROR] This should never happen !!!");
                return;
            }

            // Only the last index commits, so the whole selection is saved as one state.
            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;
            
            ImportItem.NetworkSetOperations(s_lastOperation);

            for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
            {
                ModelInfo modelInfo = ListOfDisplayableAllStackLevel[i];
                Transform modelTransform = modelInfo.transform;
                    
                // The state keeps both the world pose and the pose relative to the model's
                // original parent. Undo later reads the latter as deltas.
                VsItemState modelState = modelInfo.GetCurrentState();
                modelState.SetGlobalTransform(modelTransform);
                modelState.SetLocalTransform(modelTransform, modelInfo.GetOriginalParent().transform);
                modelInfo.ChangeCurrentState(modelState, i == modelAfterOpGroupLimitIndex);
            }
            
            if (m_browsedElement is IVSBrowsingGroup currentGroup)
            {
                s_lastGroupConcernedByAnOperation = currentGroup;
            }
            else
            {
                s_lastGroupConcernedByAnOperation = null;
            }
            UpdateUndoButtonsState(true);
            // The bounds are recomputed to fit the moved models.
            UpdateCurrentBounds();
        }

        /// <summary>
        /// Empty handler for gizmo updates. Temporary states come from TransmitOperation instead.
        /// </summary>
        private void GizmoInteractionUpdate()
        {
        }

        /// <summary>
        /// Only the first model's pose is streamed, which is enough for a single item or the first
        /// group object.
        /// </summary>
        private void TransmitOperation()
        {
            // Only the controlling user streams temporary states.
            if (ImportItem == null || !ImportItem.IsControlledByUser)
            {
                return;
            }

            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                Debug.LogError("[ERROR] Is not supposed to happen, this method should never be called outside of Edition mode");
                return;
            }

            // ListOfDisplayableAllStackLevel is not checked for being empty before index 0 is
            // read.
            ModelInfo lastModelInfo = ListOfDisplayableAllStackLevel[0];
            VsItemState state = lastModelInfo.GetCurrentState();
            Transform modelTransform = lastModelInfo.transform;
            state.SetGlobalTransform(modelTransform);
            state.SetLocalTransform(
                        modelTransform,
                        lastModelInfo.GetOriginalParent().transform);
            
            ImportItem.NetworkSetOperations(s_lastOperation);
            ImportItem.TransmitTempOperation(state); 
        }

        /// <summary>
        /// Enables or disables both undo buttons together, skipping any that is missing.
        /// </summary>
        private void UpdateUndoButtonsState(bool canUndoPreviousAction)
        {
            if (m_undoButton)
            {
                m_undoButton.enabled = canUndoPreviousAction;
            }

            if (m_advancedOptionsController.UndoButton)
            {
                m_advancedOptionsController.UndoButton.enabled = canUndoPreviousAction;
            }
        }

        public void SetParentGroupName(string text)
        {
            if (m_groupe)
            {
                m_groupe.SetText(text);
            }
        }

        /// <summary>
        /// Titles are the localized strings in upper case.
        /// </summary>
        public void SetStandardInformations(List<(string, string)> standardInformation,
            List<(string, string)> standardAttributes)
        {   
            var localizedInformation = LocalizationUtil.GetLocalizedString("Infobulle Nova", "StandardInformation").ToUpper();
            SetInformationsToContent(standardInformation, m_standardInformationContent, localizedInformation);
            
            var localizedAttributes = LocalizationUtil.GetLocalizedString("Infobulle Nova", "StandardAttributes").ToUpper();
            SetInformationsToContent(standardAttributes, m_standardAttributeContent, localizedAttributes);
        }

        public void SetAdvancedInformation(List<(string, string)> advancedInformation,
            List<(string, string)> advancedAttributes)
        {   
            var localizedInformation = LocalizationUtil.GetLocalizedString("Infobulle Nova", "AdvancedInformation").ToUpper();
            SetInformationsToContent(advancedInformation, m_advancedInformationContent, localizedInformation);
            
            var localizedAttributes = LocalizationUtil.GetLocalizedString("Infobulle Nova", "AdvancedAttributes").ToUpper();
            SetInformationsToContent(advancedAttributes, m_advancedInformationContent, localizedAttributes);
        }
        
        /// <summary>
        /// Records the operation and commits it through the same path as a gizmo release.
        /// </summary>
        public override void SaveCurrentState(SpecificOperation operation)
        {
            // Example: SaveCurrentState(Teleport) records Teleport and commits the poses. Undo
            // then moves the chapeau back and restores the app state saved by
            // SetNewLocationAppState, when one is recorded.
            s_lastOperation = operation;
            GizmoInteractionEnd();
        }

        /// <summary>
        /// Elements that are neither groups nor items leave the comment label unchanged.
        /// </summary>
        public void SetComments(IVSBrowsingElement element)
        {
            if (element is RvDEItemGroup browsedElementAsGroup)
            {
                SetComments(browsedElementAsGroup.GetComments());
            }
            else if (element is RvDEItem itemBrowsedElement)
            {
                SetComments(itemBrowsedElement.Comments);
            }
        }
        
        public override void SetNewLocationAppState(Script.General.AppState.PossibleStates objectNewLocationState)
        {
            if (ListOfDisplayableAllStackLevel.IsNullOrEmpty())
            {
                return;
            }

            // Only the first listed model's import item is read and updated.
            ModelInfo modelInfo = ListOfDisplayableAllStackLevel[0];
            // The current app state is kept so that undoing a teleport can restore it.
            m_lastOperationLocationAppState = modelInfo.ImportItem.AppState;
            ApplyLocationAppState(objectNewLocationState);
        }
        
        public void SetComments(string text)
        {
            if (m_comments)
            {
                m_comments.SetText("\n" + text);
            }
        }

        private void ApplyLocationAppState(Script.General.AppState.PossibleStates objectNewLocationState)
        {
            if (ListOfDisplayableAllStackLevel.IsNullOrEmpty())
            {
                return;
            }
            
            ListOfDisplayableAllStackLevel[0].ImportItem.UpdateAppState(objectNewLocationState);
        }

        /// <summary>
        /// Undo works on the last recorded operation only. Transform cases move the chapeau back to
        /// the previous delta and then continue into the shared state undo.
        /// </summary>
        public void UndoPreviousAction()
        {
            // The state panel has no edit session of its own, so a temporary one is opened and
            // then closed below.
            if (m_statePanel.activeInHierarchy)
            {
                TemporaryEnterEditMode();
            }
            
            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                Debug.LogError("[ERROR] Is not supposed to happen, this method should never be called outside of Edition mode");
                return;
            }

            if (m_holderObjectController == null)
            {
                Debug.LogError("[ERROR] This should never happen !!!");
                return;
            }

            if (ListOfDisplayableAllStackLevel == null || ListOfDisplayableAllStackLevel.Count <= 0)
            {
                Debug.LogError("[ERROR] This should never happen !!!");
                return;
            }

            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;
            // A single listed model is treated as a single item, so the chapeau is placed back on
            // the linked object. A group's two-entry list uses its origin object.
            bool isModelInfo = modelAfterOpGroupLimitIndex == 0;
            
            // The first model's previous and current states drive the chapeau moves for every
            // model.
            ModelInfo modelInfo = ListOfDisplayableAllStackLevel[0];
            VsItemState oldState = modelInfo.GetPreviousState();
            VsItemState newState = modelInfo.GetCurrentState();
            Transform originalParent = modelInfo.GetOriginalParent().transform;
            // Example: Scaling with a previous delta of (1,1,1) and a current delta of (2,4,1)
            // scales the chapeau by (0.5,0.25,1), then falls into the shared block that undoes the
            // saved states.
            switch (s_lastOperation)
            {
                case SpecificOperation.Translation:
                    HandleUndoTranslation(originalParent, oldState);
                    goto case SpecificOperation.Color;
                case SpecificOperation.Rotation:
                    HandleUndoRotation(originalParent, oldState);
                    goto case SpecificOperation.Color;
                case SpecificOperation.Scaling:
                    HandleUndoScaling(oldState, newState);
                    goto case SpecificOperation.Color;
                case SpecificOperation.FreeMode:
                    HandleUndoTranslation(originalParent, oldState);
                    HandleUndoRotation(originalParent, oldState);
                    HandleUndoScaling(oldState, newState);
                    goto case SpecificOperation.Color;
                case SpecificOperation.Teleport:
                    HandleUndoTranslation(originalParent, oldState);
                    // When no earlier location is recorded, the app state is left as it is.
                    if (m_lastOperationLocationAppState == Script.General.AppState.PossibleStates.UndefinedOrNone)
                        goto case SpecificOperation.Color;
                    ApplyLocationAppState(m_lastOperationLocationAppState);
                    goto case SpecificOperation.Color;
                case SpecificOperation.None:
                    return;
                case SpecificOperation.Color:
                case SpecificOperation.AfficherMasker:
                case SpecificOperation.SavedStates:
                case SpecificOperation.ResetToOpenState:
                case SpecificOperation.ResetToBuildState:
                    ImportItem.NetworkSetOperations(s_lastOperation, Model3dNetworkedBehaviour.ModelOperation.Undo);

                    // Every model undoes its own state, and only the last one saves.
                    for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
                    {
                        ModelInfo localModelInfo = ListOfDisplayableAllStackLevel[i];
                        bool isFinalInfo = i == modelAfterOpGroupLimitIndex;
                        localModelInfo.UndoCurrentState(s_lastOperation, localModelInfo.GetOriginalParent().transform, saveChanges: isFinalInfo);
                    }
                    // After a visibility change or saved states are undone, the eye image is read
                    // again from the import item.
                    if (s_lastOperation is SpecificOperation.AfficherMasker or SpecificOperation.SavedStates)
                    {
                        bool isVisible =ImportItem.IsVisible(m_browsedElement);
                        RefreshVisibilityImageState(isVisible);   
                    }

                    // Models are released and parented again so that the chapeau fits the restored
                    // bounds.
                    ReturnGOsToOriginalParentInEditMode();
                    UpdateCurrentBounds();
                    // The existing chapeau is reused, and the models are parented to it again.
                    SetChapeauAsParentOfSelectectedObjectsInEditMode(isModelInfo, false);
                    if (m_holderObjectController)
                    {
                        // The gizmo is moved to match the chapeau.
                        m_holderObjectController.SetGizmoTransform();
                    }
                    {
                        InitializeButtons();
                        if (m_statePanel.activeInHierarchy)
                        {
                            TemporaryExitEditMode();
                        }
                    }
                    break;
            }
        }

        private void HandleUndoScaling(VsItemState previousState, VsItemState currentState)
        {
            var previousScaleDelta = previousState.DeltaScale;
            var currentScaleDelta = currentState.DeltaScale;
            // The scale is undone by the ratio of the previous delta to the current delta. For
            // example, going from 2 back to 1 multiplies the chapeau's scale by 0.5. A current
            // delta of zero on any axis divides by zero.
            var scaleDelta = new Vector3(previousScaleDelta.x / currentScaleDelta.x, previousScaleDelta.y / currentScaleDelta.y, previousScaleDelta.z / currentScaleDelta.z);
            
            m_holderGo.transform.localScale = Vector3.Scale(m_holderGo.transform.localScale, scaleDelta);
        }

        /// <summary>
        /// The previous rotation delta is relative to the original parent, so it is combined with
        /// that parent's world rotation.
        /// </summary>
        private void HandleUndoRotation(Transform originalParent, VsItemState previousState)
        {
            m_holderGo.transform.rotation = originalParent.rotation * previousState.DeltaRotation;
        }

        private void HandleUndoTranslation(Transform originalParent, VsItemState previousState)
        {
            // The delta is local to the original parent and converted to world space.
            m_holderGo.transform.position = originalParent.TransformPoint(previousState.DeltaPosition);
        }

        /// <summary>
        /// Hides the remembered body and shows the open-state message, sized for the panel that is
        /// visible.
        /// </summary>
        public override void OnClickInitialStateButton()
        {
            m_currentBody?.SetActive(false);
            m_messageOpenState.SetActive(true);
            m_messageBuildState.SetActive(false);
            UIBlock panel = (m_messageOpenState.GetComponent<UIBlock>());
            // The message is shorter when the advanced options are visible.
            panel.Size.Y =m_advancedOptions.isActiveAndEnabled ? MESSAGE_HEIGHT_MEDIUM : MESSAGE_HEIGHT_LARGE;
            panel.Position.Y=m_advancedOptions.isActiveAndEnabled ? MESSAGE_POSITION_MEDIUM : MESSAGE_POSITION_LARGE;
        }

        /// <summary>
        /// Same as the open-state button, but with the build message.
        /// </summary>
        public override void OnClickBuildStateButton()
        {
            m_currentBody?.SetActive(false);
            m_messageOpenState.SetActive(false);
            m_messageBuildState.SetActive(true);
            UIBlock panel = (m_messageBuildState.GetComponent<UIBlock>());
            panel.Size.Y = m_advancedOptions.isActiveAndEnabled ? MESSAGE_HEIGHT_MEDIUM : MESSAGE_HEIGHT_LARGE;
            panel.Position.Y = m_advancedOptions.isActiveAndEnabled ? MESSAGE_POSITION_MEDIUM : MESSAGE_POSITION_LARGE;
        }

        /// <summary>
        /// Resets the selection to its open state. The scale is restored first because
        /// ResetToInitialState takes the chapeau's transform. Build mode below uses the same order.
        /// </summary>
        public override void InitialStateMode()
        {
            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                Debug.LogError("[ERROR] Is not supposed to happen, this method should never be called outside of Edition mode");
                return;
            }
            
            DestroyMessage();
            if (ListOfDisplayableAllStackLevel == null || ListOfDisplayableAllStackLevel.Count <= 0)
            {
                Debug.LogError("[ERROR] This should never happen !!!");
                return;
            }
            
            // The location state is reset from the first listed model's import item.
            var importItem = ListOfDisplayableAllStackLevel[0].ImportItem;
            if (importItem is not null)
            {
                ApplyLocationAppState(importItem.OriginLocationState);
            }
            m_holderGo.transform.localScale = Vector3.one;

            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;
            bool isModelInfo = modelAfterOpGroupLimitIndex == 0;

            s_lastOperation = SpecificOperation.ResetToOpenState;
            // Recorded before the reset, so undo and other users see a reset to the open state.
            ImportItem.NetworkSetOperations(s_lastOperation, Model3dNetworkedBehaviour.ModelOperation.ResetToOpenState);
            
            for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
            {
                var localModelInfo = ListOfDisplayableAllStackLevel[i];
                localModelInfo.ResetToInitialState(m_holderGo.transform, ModelInfo.InitialState.Open, saveChanges: i == modelAfterOpGroupLimitIndex);
            }
            
            // Then the same sequence as after an undo runs: models released, eye image refreshed,
            // bounds recomputed and chapeau reused. The gizmos are removed afterwards.
            ReturnGOsToOriginalParentInEditMode();
            RefreshVisibilityImageState(ImportItem.IsVisible(m_browsedElement));
            UpdateCurrentBounds();
            SetChapeauAsParentOfSelectectedObjectsInEditMode(isModelInfo, false);
            if (m_holderObjectController != null)
            {
                m_holderObjectController.DestroyGizmo();
                m_holderObjectController.DestroyFreeModeGizmoMiniature();
            }

            InitializeButtons();
        }

        /// <summary>
        /// Same steps as InitialStateMode, using the build state.
        /// </summary>
        public override void BuildStateMode()
        {
            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                Debug.LogError("[ERROR] Is not supposed to happen, this method should never be called outside of Edition mode");
                return;
            }

            DestroyMessage();
            if (ListOfDisplayableAllStackLevel == null || ListOfDisplayableAllStackLevel.Count <= 0)
            {
                Debug.LogError("[ERROR] This should never happen !!!");
                return;
            }
            
            var importItem = ListOfDisplayableAllStackLevel[0].ImportItem;
            if (importItem is not null)
            {
                ApplyLocationAppState(importItem.OriginLocationState);
            }
            m_holderGo.transform.localScale = Vector3.one;

            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;
            bool isModelInfo = modelAfterOpGroupLimitIndex == 0;
            
            s_lastOperation = SpecificOperation.ResetToBuildState;
            ImportItem.NetworkSetOperations(s_lastOperation, Model3dNetworkedBehaviour.ModelOperation.ResetToBuildState);
            
            for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
            {
                var localModelInfo = ListOfDisplayableAllStackLevel[i];
            
                localModelInfo.ResetToInitialState(m_holderGo.transform, ModelInfo.InitialState.Build, saveChanges: i == modelAfterOpGroupLimitIndex);
            }

            ReturnGOsToOriginalParentInEditMode();
            RefreshVisibilityImageState(ImportItem.IsVisible(m_browsedElement));
            UpdateCurrentBounds();
            SetChapeauAsParentOfSelectectedObjectsInEditMode(isModelInfo, false);
            if (m_holderObjectController != null)
            {
                m_holderObjectController.DestroyGizmo();
                m_holderObjectController.DestroyFreeModeGizmoMiniature();
            }
            InitializeButtons();
        }

        /// <summary>
        /// Restores the remembered body and hides both messages.
        /// </summary>
        public override void DestroyMessage()
        {
            m_currentBody?.SetActive(true);
            m_messageOpenState.SetActive(false);
            m_messageBuildState.SetActive(false);
            UIBlock panel = (m_messageOpenState.GetComponent<UIBlock>());
            UIBlock panel2 = (m_messageBuildState.GetComponent<UIBlock>());
            // Both messages go back to the medium size, ready for the next time they are shown.
            panel.Size.Y = panel2.Size.Y = MESSAGE_HEIGHT_MEDIUM;
            panel.Position.Y = panel2.Position.Y = MESSAGE_POSITION_MEDIUM;
        }

        /// <summary>
        /// Removes the hover highlight first, then opens edit mode without the in-use notice.
        /// </summary>
        private void ActivateFastEditing()
        {
            if (m_modelInfo is Model3DInfo model3DInfo)
            {
                //Modifying directly the internal state of Model 3d info by giving false and true as a parameter produces unnoticeable FB,
                //it is far more interesting to have an animation when the mouse quit the 3d object compared to one when the mouse hover the object.
                model3DInfo.TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Hovering);
            }
            // The edit toggle image turns on only when edit mode opened. A refused control leaves
            // it off.
            if (EnterEditMode(true))
            {
                m_editButton.GetComponent<CustomButtonBoolean>().SetState(true);
            }
        }

        /// <summary>
        /// True only for a group with at least one child.
        /// </summary>
        public bool BrowsedElementIsGroup()
        {
            return m_browsedElement is IVSBrowsingGroup browsedGroup && !browsedGroup.Children.IsNullOrEmpty();
        }

        /// <summary>
        /// disableInteraction false keeps the Unity buttons clickable while their toggle logic is
        /// turned off, so the toggle images stay fixed.
        /// </summary>
        public void SetEditableProperty(bool canBeEdited, bool disableInteraction = true)
        {
            if (m_editButton == null)
                return;

            var customButtonBoolean = m_editButton.gameObject.GetComponent<CustomButtonBoolean>();
            if (customButtonBoolean)
            {
                customButtonBoolean.enabled = canBeEdited;
            }
            // Example: canBeEdited false with disableInteraction false keeps the button enabled
            // and pressable, while its toggle component is disabled.
            m_editButton.enabled = canBeEdited || !disableInteraction;
            m_editButton.interactable = canBeEdited || !disableInteraction;
            
            var hideOrShowButton = m_hideOrShowButton.gameObject.GetComponent<CustomButtonBoolean>();
            if (hideOrShowButton)
            {
                hideOrShowButton.enabled = canBeEdited;
            }
            m_hideOrShowButton.enabled = canBeEdited || !disableInteraction;
            m_hideOrShowButton.interactable = canBeEdited || !disableInteraction;

            var collisionButton = m_collisionButton.gameObject.GetComponent<CustomButtonBoolean>();
            if (collisionButton)
            {
                collisionButton.enabled = canBeEdited;
            }
            m_collisionButton.enabled = canBeEdited || !disableInteraction;
            m_collisionButton.interactable = canBeEdited || !disableInteraction;

            var gravityButton = m_gravityButton.gameObject.GetComponent<CustomButtonBoolean>();
            if (gravityButton)
            {
                gravityButton.enabled = canBeEdited;
            }
            m_gravityButton.enabled = canBeEdited || !disableInteraction;
            m_gravityButton.interactable = canBeEdited || !disableInteraction;

            // When editing is allowed, the toggles keep their listeners. Otherwise each one stops
            // changing its own state.
            if (canBeEdited)
                return;

            if (customButtonBoolean) customButtonBoolean.DisableListenerChangeState();
            if (hideOrShowButton) hideOrShowButton.DisableListenerChangeState();
            if (collisionButton) collisionButton.DisableListenerChangeState();
            if (gravityButton) gravityButton.DisableListenerChangeState();
        }

        /// <summary>
        /// Highlights the more-information tab and shows its content. ShowNotes below does the
        /// reverse.
        /// </summary>
        public void ShowMoreInformations()
        {
            m_notesContent.SetActive(false);
            // Alpha 232 is far above Color's 0–1 range, and the value is passed as written.
            m_moreInformationBlock.Gradient.Color = new Color(2f / 255f, 14f / 255f, 24f / 255f, 232);
            m_noteBlock.Gradient.Color = new Color(0, 0, 0, 232);
            m_moreInformationLabel.SetActive(true);
            m_notesLabel.SetActive(false);
            m_moreInformationContent.SetActive(true);
        }
    
        public void ShowNotes()
        {
            m_moreInformationBlock.Gradient.Color = new Color(0, 0, 0, 232);
            m_noteBlock.Gradient.Color = new Color(2f / 255f, 14f / 255f, 24f / 255f, 232);
            m_notesContent.SetActive(true);
            m_moreInformationLabel.SetActive(false);
            m_notesLabel.SetActive(true);
            m_moreInformationContent.SetActive(false);
        }

        /// <summary>
        /// Needs a Model3DInfo. Otherwise an error is logged and the swatch keeps its current look.
        /// </summary>
        private void GetModelColor()
        {
            if (m_modelInfo is not Model3DInfo model3DInfo)
            {
                Debug.LogError("[GroupOperation] (Color) ModelInfo is not Model3DInfo");
                return;
            }

            Color currentColor = model3DInfo.GetCurrentColor();
            // The swatch image is the linked object's shared main texture. A texture that is not a
            // Texture2D is passed on as null.
            Texture currentTexture = m_linkedObject.GetComponent<Renderer>().sharedMaterial.mainTexture;

            m_colorUIBlock2D = m_colorButton.GetComponent<UIBlock2D>();

            m_colorUIBlock2D.SetImage(currentTexture as Texture2D);

            var colorBlock = m_colorButton.colors;
            colorBlock.normalColor = currentColor;
            m_colorButton.colors = colorBlock;
        }

        private void UpdateTooltipPositions()
        {
            if (!m_lineRenderer)
            {
                return;
            }

            Transform indicatorTransform = m_linkedObject.transform;

            m_lineRenderer.enabled = true;

            // The start point is fixed in the tooltip's space and the end point in the linked
            // object's space, so the line stays attached when either one moves.
            m_lineRenderer.SetPosition(0, transform.TransformPoint(m_localDisplacementLineRendererStartPoint));

            m_hitPoint = indicatorTransform.TransformPoint(m_localHitPoint);
            m_lineRenderer.SetPosition(1, m_hitPoint);
        }

        public Vector3 GetHitPoint()
        {
            return m_hitPoint;
        }

        /// <summary>
        /// Another user's tooltip cannot be deleted locally.
        /// </summary>
        public override void DeleteTooltip()
        {
            if (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)
            {
                return;
            }

            base.DeleteTooltip();
        }

        /// <summary>
        /// Also clears the controller reference, which ExitEditMode checks to know whether a
        /// session is open.
        /// </summary>
        private void DeleteChapeau()
        {
            GameObjectUtil.Destroy(m_holderGo);
            m_holderObjectController = null;
        }

        /// <summary>
        /// When the model info is destroyed, the tooltip and any chapeau go with it.
        /// </summary>
        private void OnModel3dInfoDestroyed()
        {
            DeleteTooltip();
            DeleteChapeau();
        }

        /// <summary>
        /// Last known collision state. RefreshCollisionImageState sets it from the models, and
        /// ChangeCollisionMode flips it.
        /// </summary>
        private bool m_collisionActivated;
        
        public void ChangeCollisionMode()
        {
            if (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)
            {
                return;
            }

            // An import item controlled by someone else blocks the change. A missing import item
            // does not.
            if (ImportItem is { IsControlledByUser: false })
            {
                return;
            }
            
            bool hasEnteredModeAlready = false;
            
            if (m_currentInteractionMode != InteractionMode.Edition)
            {
                TemporaryEnterEditMode();
                hasEnteredModeAlready = true;
            }
            
            // Collision flips the last known state instead of reading the models.
            ChangeCollisionMode(m_collisionActivated);
            
            if (hasEnteredModeAlready)
            {
                TemporaryExitEditMode();
            }
        }

        private void ChangeCollisionMode(bool wasEnabled)
        {
            int modelAfterOpGroupLimitIndex = ListOfDisplayableAllStackLevel.Count - 1;

            List<ModelInfo> modelInfos = ListOfDisplayableAllStackLevel;

            
            // Example: with m_collisionActivated true, every model is made non-collidable and the
            // flag becomes false. Only the last index saves.
            m_collisionActivated = !wasEnabled;
            for (int i = 0; i <= modelAfterOpGroupLimitIndex; i++)
            {
                modelInfos[i].ChangeCollisionMode(m_collisionActivated, true, true,  i == modelAfterOpGroupLimitIndex);
            }
        }

        private void RefreshCollisionButtonBasedOnCurrentElement(IVSBrowsingElement element)
        {
            if (ListOfDisplayableAllStackLevel.IsNullOrEmpty())
            {
                DebugUtil.Log(LogType.Error, "[Tooltip3D] Empty or null list of displayable");
                return;
            }

            bool isCollidable = false;
            // If the first entry is not a Model3DInfo, the toggle is left unchanged.
            Model3DInfo modelInfo = ListOfDisplayableAllStackLevel[0] as Model3DInfo;
            if (!modelInfo)
            {
                return;
            }
            
            if (modelInfo.ImportItem == null)
            {
                // Models without an import item count as collidable when their renderer is
                // enabled.
                isCollidable = modelInfo.Renderer.enabled;
            }
            else
            {
                switch (element)
                {
                    case RvDEItemGroup itemGroup:
                        isCollidable = modelInfo.ImportItem.IsGroupCollidable(itemGroup);
                        break;
                    case RvDEItem item:
                        isCollidable = modelInfo.ImportItem.IsItemCollidable(item);
                        break;
                }
            }
            
            RefreshCollisionImageState(isCollidable);
        }

        private void RefreshCollisionImageState(bool isCollidable)
        {
            m_collisionButton
                .GetComponent<CustomButtonBoolean>().SetState(isCollidable);
                
            m_collisionActivated = isCollidable;
        }

        /// <summary>
        /// After a gravity change, the base model info is reapplied and the element lists are
        /// rebuilt.
        /// </summary>
        private void RefreshGravityButton()
        {
            if (ImportItem==null)
            {
                return;   
            }
            // Called from Start, from the import item's gravity event and after a refused gravity
            // change, so the toggle always shows UseGravity.
            bool gravityActivated = ImportItem.UseGravity;
            m_gravityButton.GetComponent<CustomButtonBoolean>().SetState(gravityActivated);   
            // ReSharper disable once Unity.InefficientPropertyAccess
            base.SetModel3DInfo(m_modelInfo, m_linkedObject);
            FillInfoBasedOnCurrentElement();
            TryEnableArrows();
        }

        /// <summary>
        /// Builds a path of the root name followed by sibling indices, for example "DATA//0//3".
        /// Other clients use it to find the linked object through
        /// SetLinkedObjectBasedOnPathReceived.
        /// </summary>
        private string GetPathToUniqueLinkedObject()
        {
            if (!m_linkedObject)
            {
                Debug.LogError("[TOOLTIP] No linkedObject found");
                return "";
            }
            // Example: a linked object that is child 3 of child 0 of DATA gives "//3", then
            // "//0//3", and finally "DATA//0//3".
            string path = "";
            Transform latestTransform = m_linkedObject.transform;
            Transform currentTransform = latestTransform.parent;
            if (!currentTransform)
            {
                Debug.LogError("[TOOLTIP] No Parent found. Should be at least DATA");
                return "";
            }

            while (currentTransform)
            {
                path = "//" + latestTransform.GetSiblingIndex().ToString() + path;
                latestTransform = currentTransform;
                currentTransform = currentTransform.parent;
            }

            // After the loop currentTransform is null, so the name of the topmost transform is
            // used.
            path = (currentTransform ? currentTransform.name : latestTransform.name) + path;

            return path;
        }
        
        /// <summary>
        /// Records SavedStates so undo reverses the applied states, then refreshes the bounds and
        /// the eye image.
        /// </summary>
        public void FullUpdateOnSavedStateApplied(List<(int, VsImportItem.VsItemState)> states)
        {
            s_lastOperation = SpecificOperation.SavedStates;
            UpdateCurrentBounds();
            RefreshVisibilityButtonBasedOnCurrentElement(m_browsedElement);
        }
        
        private void CheckIfRemoveOrientation()
        {
            if (!IsAnchoredInWorld || (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)) return;
            
            // Distances are measured from the VR player's head collider.
            var headPosition = Valve.VR.InteractionSystem.Player.instance.headCollider.transform.position;
            var modelPosition = transform.position;

            if (m_orientationBehavior)
            {
                // Hysteresis keeps the tooltip from flickering: orientation is dropped inside
                // threshold minus margin and added back beyond threshold plus margin, that is 1.75
                // and 2.25 with the defaults.
                if (Vector3.Distance(headPosition, modelPosition) <
                    m_thresholdDistanceForOrientation - m_minDistanceToPreventOverlapping)
                {
                    Destroy(m_orientationBehavior);
                    m_orientationBehavior = null;
                }
            }
            else
            {
                if (Vector3.Distance(headPosition, modelPosition) >
                    m_thresholdDistanceForOrientation + m_minDistanceToPreventOverlapping)
                {
                    if (m_orientationBehavior)
                    {
                        Debug.LogErrorFormat("[TOOLTIP3D] There shouldn't be an orientation behavior. See why");
                        Destroy(m_orientationBehavior);
                    }

                    m_orientationBehavior = gameObject.AddComponent<AlwaysFacePlayer>();
                }
            }
        }

        private void SetLinkedObjectBasedOnPathReceived(string path)
        {
            // A path with only a root name leaves latestTransform null, so no object gets linked.
            var splitPath = path.Split("//", StringSplitOptions.RemoveEmptyEntries);
            
            if (splitPath.IsNullOrEmpty())
                return;
            
            // Example: "DATA//0//3" finds DATA by name, then takes its child 0 and that object's
            // child 3. GameObject.Find only finds active objects.
            Transform parentTransform = GameObject.Find(splitPath[0])?.transform;
            if (!parentTransform)
            {
                
                m_linkedObject = null;
                return;
            }
            
            Transform latestTransform = null;
            for (int i = 1; i < splitPath.Length; i++)
            {
                // An index that cannot be parsed becomes 0, which selects the first child.
                int.TryParse(splitPath[i],out var index);
                // An index past the last child unlinks the tooltip.
                if (parentTransform.transform.childCount <= index)
                {
                    m_linkedObject = null;
                    return;
                }
                latestTransform = parentTransform.transform.GetChild(index);
                if (!latestTransform)
                {
                    m_linkedObject = null;
                    return;
                }
                parentTransform = latestTransform;
                
            }
            m_linkedObject = latestTransform ? latestTransform.gameObject : null;
        }

        public override void TeleportToItem()
        {
            // Teleporting needs the bounding box, which exists once the bounds have been computed.
            if (!m_goTransparentBoundingBox) return;

            if (m_serializableObjectBehaviour && !m_serializableObjectBehaviour.IsControlledByUser)
            {
                return;
            }

            // The teleport position is computed from the bounds and their center with a ratio of
            // 1.5. The player then faces that center.
            Vector3 correctOrigin =
                Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(m_currentBounds,
                    m_currentBounds.center,
                    teleportationDistanceRatio: 1.5f);

            Vector3 center = m_currentBounds.center;

            if (m_modelInfo is Model3DInfo model3DInfo)
            {
                GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(correctOrigin, center, m_linkedObject, model3DInfo.Item.Name, model3DInfo.ImportItem.AppState);
                return;
            }
            
            // Group model infos return here without teleporting the player.
            if (m_modelInfo is GroupModel3dInfo)
            {
                return;
            }
            
            Debug.LogError("[GroupOperation] (Teleport) m_modelInfo is neither Model3dInfo or GroupModel3dInfo");
        }

        public void ChangeGravityMode()
        {
            // Gravity is toggled only when neither the tooltip nor the model is held by someone
            // else. Otherwise the button is set back to the real value. A model without an import
            // item has no gravity to toggle.
            if ((m_serializableObjectBehaviour == null || m_serializableObjectBehaviour.IsControlledByUser) &&
                (ImportItem == null || ImportItem.IsControlledByUser))
            {
                if (ImportItem != null)
                    ImportItem.UseGravity = !ImportItem.UseGravity;
                return;
            }
            
            CreateAlreadyUsedNotification();
            RefreshGravityButton();
        }
    }
}
