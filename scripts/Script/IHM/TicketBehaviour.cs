/*
 * Runs a grabbable VR ticket annotation that shows a title, a comment and a priority, and switches
 * between folded, unfolded, edit and delete views. Tickets are built from session metadata and
 * written back to it. Title and comment are stored base64-encoded behind a prefix, next to the
 * priority text, an application state and a serialized rotation. Each change is pushed to the
 * session manager. The serializable-event properties keep a history of LearningSerializedValues:
 * the Content setter opens an entry, the other setters fill the last in-progress entry, and the
 * Visibility setter applies an entry, or steps back one entry when replaying a learning step. Most
 * user actions run only when IsMultiAndMine allows them, and they raise a message flag on the
 * serializable object so other users receive the new state.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Nova;
using Nova.TMP;
using Script.General.Managers;
using Script.Interaction;
using NORRINO.Scripts;
using Script.General;
using Script.Learning;
using Script.Serialization.Objects;
using static Script.Serialization.StandardSerialization;
using TMPro;
using UnityEngine;

using Valve.VR.InteractionSystem;
using Script._3DModelDisplay;
using Script.Interaction.SelectionSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using WebSocketSharp;

#endregion

namespace Script.IHM
{
    /// <summary>
    /// A grabbable ticket that can also be exported as a session item; the Annotation interface's
    /// gameObject member is implemented explicitly at the end of the class.
    /// </summary>
    public class TicketBehaviour : Throwable, NORRINO.Scripts.Annotation, IExportToDEItem
    {
        [SerializeField] private TextMeshProTextBlock m_title;
        [SerializeField] private TMP_InputField m_content;
        [SerializeField] private TextMeshProTextBlock m_priority;
        [SerializeField] private UIBlock2D m_background;
        [SerializeField] private Color32 m_highColor;
        [SerializeField] private Color32 m_mediumColor;
        [SerializeField] private Color32 m_lowColor;
        [SerializeField] private Color32 m_defaultColor;
        [SerializeField] private FleetingBehaviour m_fleetingBehaviour;
        [SerializeField] private Animator m_animator;
        /// <summary>
        /// The trigger name is hashed once and shared by all instances; SwitchFleetingState fires
        /// this trigger on direct commands.
        /// </summary>
        private static readonly int OnClick = Animator.StringToHash("OnClick");

        [SerializeField] private GameObject m_tabletAnnotation;

        [SerializeField] private GameObject m_defaultView;

        [SerializeField] private GameObject m_editView;

        [SerializeField] private TextMeshProUGUI m_editTitlePlaceHolder;

        [SerializeField] private TextMeshProUGUI m_editCommentPlaceHolder;

        [SerializeField] private GameObject m_editButton;

        [SerializeField] private GameObject m_defaultViewButton;

        // FIELDS
        [SerializeField] private TMP_InputField m_editTitle;

        [SerializeField] private TMP_InputField m_editCommentary;
        [SerializeField] private TextMeshProUGUI m_priorityEditField;
        [SerializeField] private TMP_Dropdown m_priorityDropdown;

        [SerializeField] private GameObject m_priorityDropdownGo;
        [SerializeField] private GameObject m_deleteView;

        /// <summary>
        /// Its IsLearning, IsLearningMine and IsControlledByUser flags decide whether the property
        /// setters record history, apply a history entry, or do nothing.
        /// </summary>
        [SerializeField] protected SerializableObjectBehaviour m_serializableObject;

        [SerializeField] private Collider m_collider;
        private DefaultSelectionnable m_defaultSelectionnable;
        private SessionManager m_sessionManager;
        /// <summary>
        /// Holds the WaitBetweenTwoOperations coroutine started by each SwitchFleetingState call;
        /// the coroutine clears this field again at the end of that frame.
        /// </summary>
        private IEnumerator m_waitBetweenTwoOperationsCoroutine;

        /// <summary>
        /// Tickets start folded; m_previousFolded keeps the last fold state that the Visibility
        /// setter applied, so that it toggles the view only when the fold state really changes.
        /// </summary>
        private bool m_isFolded = true;
        private bool m_previousFolded = true;


        /// <summary>
        /// Tracks both fold and anchoring; SwitchFleetingState flips only the folded/unfolded half
        /// and keeps the anchored half, and Unknown makes it throw.
        /// </summary>
        enum TooltipParamStatus
        {
            FoldedNotAnchored,
            FoldedAnchored,
            UnfoldedNotAnchored,
            UnfoldedAnchored,
            Unknown
        };

        /// <summary>
        /// One snapshot of the ticket per recorded change. The byte fields hold 0 or 1, and
        /// Priority holds the numeric value 0 to 3, which replay turns back into a dropdown index
        /// by subtracting 1.
        /// </summary>
        private struct LearningSerializedValues
        {
            public string Content;
            public byte IsEditMode;
            public byte Folded;
            public int Priority;
            public string Title;
            public byte IsVisible;
            public bool InProgress;

            /// <summary>
            /// The constructor sets InProgress to true, so the IsEditMode, Folded, Priority, Title
            /// and Visibility setters may fill in the entry after Content has created it.
            /// </summary>
            public LearningSerializedValues(string content, byte isEditMode, byte folded, int priority, string title,
                byte isVisible)
            {
                Content = content;
                IsEditMode = isEditMode;
                Folded = folded;
                Priority = priority;
                Title = title;
                IsVisible = isVisible;
                InProgress = true;
            }
        }

        /// <summary>
        /// Defaults to FoldedNotAnchored, the first enum member, which matches the initial
        /// m_isFolded value of true.
        /// </summary>
        private TooltipParamStatus m_currentTooltipStatus;

        /// <summary>
        /// Created lazily by ToItem on first export and reused afterwards, with only its position
        /// and metadata refreshed.
        /// </summary>
        public RvAnnotation3DItem Item { get; set; }

        /// <summary>
        /// Becomes true after the first Visibility assignment or the first value-changing toggle;
        /// before that, the Visibility setter toggles only to unfold a ticket.
        /// </summary>
        private bool m_hasStarted;
        private bool m_hasBeenBackward;

        private bool m_isUnfolding;
        /// <summary>
        /// StartAnimDelete waits a frame at a time until this becomes true before it shows the
        /// delete view.
        /// </summary>
        [SerializeField] private bool m_finishedUnfolding;

        public DefaultSelectionnable DefaultSelectionnable => m_defaultSelectionnable;
        /// <summary>
        /// Read from the "state" metadata on load and overwritten by the current application mode
        /// in ToItem.
        /// </summary>
        private byte m_appState;

        [SerializableEvent]
        public string Content
        {
            // The getter reads the displayed comment. The setter does not write the text; it only
            // opens a history entry, unless another user's learning step is being replayed
            // backward.
            get { return m_content.text; }
            set
            {
                if (!(m_serializableObject.IsLearning && !m_serializableObject.IsLearningMine && !StepEditionMenu.Instance.IsForward))
                {
                    // Example: the list is empty and the index is -1, so the index moves to 0, 0
                    // >= Count 0, and entry 0 is appended. If the index had been moved back
                    // earlier, it only advances onto the existing entry and nothing is appended.
                    m_currentIndexOfChange++;
                    if (m_currentIndexOfChange >= m_listOfOrderedChanges.Count)
                    {
                        m_listOfOrderedChanges.Add(new LearningSerializedValues(value, 0, 0, 0, null, 0));
                    }
                }
            }
        }

        private const string Prefix = "[ENC-B64]";
        private List<LearningSerializedValues> m_listOfOrderedChanges = new List<LearningSerializedValues>();
        /// <summary>
        /// -1 means no entry exists yet; the first Content assignment moves it to 0.
        /// </summary>
        private int m_currentIndexOfChange = -1;

        [SerializableEvent]
        public byte IsEditMode
        {
            // Reports the edit state as 0 or 1.
            get
            {
                if (!m_isEdited)
                {
                    return 0;
                }

                return 1;
            }
            set
            {
                if (m_serializableObject.IsLearning && !m_serializableObject.IsLearningMine && !StepEditionMenu.Instance.IsForward)
                {
                    return;
                }

                // The value is kept only when the index sits on the last entry and that entry is
                // still in progress; after a step back the index is behind the end, and the value
                // is dropped.
                if (m_currentIndexOfChange != m_listOfOrderedChanges.Count - 1 ||
                    !m_listOfOrderedChanges[m_currentIndexOfChange].InProgress)
                {
                    return;
                }

                // The list indexer returns a copy of the struct, so the copy is changed and then
                // written back; changing the indexer result directly would not change the stored
                // entry.
                LearningSerializedValues tempItem = m_listOfOrderedChanges[m_currentIndexOfChange];
                tempItem.IsEditMode = value;
                m_listOfOrderedChanges[m_currentIndexOfChange] = tempItem;
            }
        }

        private bool m_isEdited;
        private bool m_isHiding;
        private bool m_isShowing;

        [SerializableEvent]
        public byte Folded
        {
            // Reports the fold state as 0 or 1. The setter follows the same record-only rules as
            // IsEditMode.
            get
            {
                if (!m_isFolded)
                {
                    return 0;
                }

                return 1;
            }
            set
            {
                if (m_serializableObject.IsLearning && !m_serializableObject.IsLearningMine && !StepEditionMenu.Instance.IsForward)
                {
                    return;
                }

                if (m_currentIndexOfChange != m_listOfOrderedChanges.Count - 1 ||
                    !m_listOfOrderedChanges[m_currentIndexOfChange].InProgress)
                {
                    return;
                }

                LearningSerializedValues tempItem = m_listOfOrderedChanges[m_currentIndexOfChange];
                tempItem.Folded = value;
                m_listOfOrderedChanges[m_currentIndexOfChange] = tempItem;
            }
        }

        private int m_priorityValue;

        [SerializableEvent]
        public int Priority
        {
            // Returns the numeric priority (0 none, 1 low, 2 medium, 3 high), not the displayed
            // label.
            get { return m_priorityValue; }
            set
            {
                if (m_serializableObject.IsLearning && !m_serializableObject.IsLearningMine && !StepEditionMenu.Instance.IsForward)
                {
                    return;
                }

                if (m_currentIndexOfChange != m_listOfOrderedChanges.Count - 1 ||
                    !m_listOfOrderedChanges[m_currentIndexOfChange].InProgress)
                {
                    return;
                }

                LearningSerializedValues tempItem = m_listOfOrderedChanges[m_currentIndexOfChange];
                tempItem.Priority = value;
                m_listOfOrderedChanges[m_currentIndexOfChange] = tempItem;
            }
        }


        [SerializableEvent]
        public string Title
        {
            // Reads the displayed title. The setter only stores the value into the last
            // in-progress history entry.
            get { return m_title.text; }
            set
            {
                if (m_serializableObject.IsLearning && !m_serializableObject.IsLearningMine && !StepEditionMenu.Instance.IsForward)
                {
                    return;
                }

                if (m_currentIndexOfChange != m_listOfOrderedChanges.Count - 1 ||
                    !m_listOfOrderedChanges[m_currentIndexOfChange].InProgress)
                {
                    return;
                }

                LearningSerializedValues tempItem = m_listOfOrderedChanges[m_currentIndexOfChange];
                tempItem.Title = value;
                m_listOfOrderedChanges[m_currentIndexOfChange] = tempItem;
            }
        }

        [SerializableEvent]
        public byte Visibility
        {
            get
            {
                // Visible means the GameObject itself is active, whatever the state of its
                // parents.
                if (!gameObject.activeSelf)
                {
                    return 0;
                }

                return 1;
            }
            set
            {
                // True while another user's learning step is replayed backward; in that case the
                // setter steps back one history entry instead of applying the current one.
                bool isLearningStep = m_serializableObject.IsLearning && !m_serializableObject.IsLearningMine && !StepEditionMenu.Instance.IsForward;
                // ********* Undo/Redo Learning Step *********
                if (!!m_serializableObject && !m_serializableObject.IsControlledByUser)
                {
                    if (isLearningStep)
                    {
                        // The index must point inside the history before it is decremented, and
                        // must be at least 1 so that the decremented index still points inside
                        // the history.
                        if (m_currentIndexOfChange < 1 || m_currentIndexOfChange >= m_listOfOrderedChanges.Count)
                        {
                            return;
                        }

                        m_currentIndexOfChange--;
                        SetDeserializedTextValue(m_listOfOrderedChanges[m_currentIndexOfChange].Content, m_content);
                        // The stored value 0 to 3 minus 1 gives the dropdown index: 3 gives 2,
                        // which is High, and 0 gives -1, which falls to the default case, None.
                        SetPriorityFromDropDown(m_listOfOrderedChanges[m_currentIndexOfChange].Priority - 1);
                        SetDeserializedTextValue(m_listOfOrderedChanges[m_currentIndexOfChange].Title, m_title);
                        gameObject.SetActive(m_listOfOrderedChanges[m_currentIndexOfChange].IsVisible == 1);
                        m_isEdited = m_listOfOrderedChanges[m_currentIndexOfChange].IsEditMode == 1;
                        // Applies the edit state to the buttons and collider; leaving edit mode
                        // here calls TurnOffEditMode without raising a flag.
                        SetEditModeVrAndMulti(m_isEdited);
                        m_isFolded = m_listOfOrderedChanges[m_currentIndexOfChange].Folded == 1;

                        // m_isFolded already holds the entry's value, so the view is toggled with
                        // changeValue false, which leaves that flag untouched.
                        if (m_hasStarted || !m_isFolded)
                        {
                            SwitchFleetingStateAndRaiseEventMulti(false);
                        }
                    }
                    else
                    {
                        // Record actual step in the learning list if it corresponds to last index
                        if (m_currentIndexOfChange == m_listOfOrderedChanges.Count - 1 &&
                            m_listOfOrderedChanges[m_currentIndexOfChange].InProgress)
                        {
                            // Only the newest in-progress entry takes the visibility value; older
                            // entries stay as they were recorded.
                            LearningSerializedValues tempItem = m_listOfOrderedChanges[m_currentIndexOfChange];
                            tempItem.IsVisible = value;
                            m_listOfOrderedChanges[m_currentIndexOfChange] = tempItem;
                        }

                        // Force the typing so other users can have the right comment before receiving the other values.
                        SetDeserializedTextValue(m_listOfOrderedChanges[m_currentIndexOfChange].Content, m_content);
                        SetPriorityFromDropDown(m_listOfOrderedChanges[m_currentIndexOfChange].Priority - 1);
                        SetDeserializedTextValue(m_listOfOrderedChanges[m_currentIndexOfChange].Title, m_title);
                        gameObject.SetActive(m_listOfOrderedChanges[m_currentIndexOfChange].IsVisible == 1);
                        // Lets the session's item list refresh its visibility icon for this
                        // ticket.
                        m_sessionManager.OnRefreshItemListEye.Invoke(this);
                        m_isFolded = m_listOfOrderedChanges[m_currentIndexOfChange].Folded == 1;
                        m_isEdited = m_listOfOrderedChanges[m_currentIndexOfChange].IsEditMode == 1;
                        SetEditModeVrAndMulti(m_isEdited);

                        // After start, the view toggles only when the fold state differs from the
                        // last one applied, so repeated syncs of the same state do not flip it
                        // back and forth.
                        if (m_hasStarted && m_previousFolded != m_isFolded)
                        {
                            SwitchFleetingStateAndRaiseEventMulti(false);
                            m_previousFolded = m_isFolded;
                        }

                        // Before the first start the view is still in its initial folded state, so
                        // only an unfolded entry needs a toggle.
                        if (!m_hasStarted && !m_isFolded)
                        {
                            SwitchFleetingStateAndRaiseEventMulti(false);
                            m_previousFolded = m_isFolded;
                        }
                    }
                }
                // Set in every case, including the early return paths above, which is why later
                // assignments use the change check.
                m_hasStarted = true;
            }
        }

        /// <summary>
        /// Writes only when the text differs, so equal values leave the component untouched.
        /// </summary>
        private void SetDeserializedTextValue(string value, TMP_Text field)
        {
            if (field.text != value)
            {
                field.text = value;
            }
        }

        private void SetDeserializedTextValue(string value, TMP_InputField field)
        {
            if (field.text != value)
            {
                field.text = value;
            }
        }

        /// <summary>
        /// Instantiates the ticket prefab from the global resources, places it, and fills it from
        /// the metadata; the path argument is not read here.
        /// </summary>
        public static TicketBehaviour Create(GlobalManager gParams, string path, Vector3 position,
            RvMetadataSet metadata)
        {
            GameObject gObject = Instantiate(gParams.GetResources().ticketPrefab);
            gObject.transform.position = position;

            TicketBehaviour obj = gObject.GetComponent<TicketBehaviour>();
            obj.InitializeAnnotationByReference(metadata);

            return obj;
        }

        public void InitializeAnnotationByReference(RvMetadataSet metadata)
        {
            // The priority is first converted to the current locale's wording; SetPriority then
            // derives the color and the numeric value from that text.
            m_priority.text = GetPriorityDependingFromLocale(metadata.getMetadata("priority").ToString());
            m_content.text = DecodeNewlines(metadata.getMetadata("commentary").ToString());
            m_title.text = DecodeNewlines(metadata.getMetadata("title").ToString());
            // int.Parse throws on non-numeric state text, and the unchecked cast keeps only the
            // low byte, so 300 becomes 44.
            m_appState = (byte)int.Parse(metadata.getMetadata("state").ToString());
            SetPriority(m_priority.text);
            
            // The rotation is optional; without "lockedRotation" the instantiated rotation is
            // kept.
            var lockedRotation = metadata.getMetadata("lockedRotation");
            if (lockedRotation != null)
            {
                var serializableQuaternion = new SerializableQuaternion(lockedRotation.ToString());
                transform.rotation = serializableQuaternion.ToQuaternion();
            }
            InitializeAnnotation();
        }


        private void InitializeAnnotation()
        {
            // Gives the selection component a one-element array whose entry is null.
            gameObject.GetComponent<DefaultSelectionnable>().hideHighlight = new GameObject[1];
        }

        /// <summary>
        /// Caches the session manager and the selection component here, because Start, the setters
        /// and most public methods use them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (!m_sessionManager)
            {
                m_sessionManager = GlobalManager.Instance.SessionManager;
            }

            if (!m_defaultSelectionnable)
            {
                m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();
            }
        }

        /// <summary>
        /// Tickets owned by a learning session are not registered with the session manager and do
        /// not listen for hide, show or locale events.
        /// </summary>
        private void Start()
        {
            if (m_defaultSelectionnable.SerializableBehaviour && m_defaultSelectionnable.SerializableBehaviour.IsLearning)
            {
                return;
            }
            
            m_sessionManager.AddToAnnotationList(this);
            m_sessionManager.OnHideAnnotation.AddListener(OnAnnotationHidden);
            m_sessionManager.OnShowAnnotation.AddListener(OnAnnotationShown);
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        /// <summary>
        /// Hide and show requests are broadcast for any annotation; this ticket acts only on those
        /// addressed to itself.
        /// </summary>
        private void OnAnnotationHidden(NORRINO.Scripts.Annotation annotation)
        {
            if ((TicketBehaviour)annotation == this)
            {
                HideAnnotation();
            }
        }

        private void OnAnnotationShown(NORRINO.Scripts.Annotation annotation)
        {
            if ((TicketBehaviour)annotation == this)
            {
                ShowAnnotation();
            }
        }

        /// <summary>
        /// Relabels the priority with an entry from the "TabletteAnnotation" table, chosen by which
        /// word the current label contains; a label matching none of them gets the "Aucune" entry.
        /// Only the label changes; color and numeric value stay as they are.
        /// </summary>
        private void OnLocaleChanged(Locale obj)
        {
            if (obj.name.Contains("French"))
            {
                if (m_priority.text.Contains("High"))
                {
                    m_priority.text = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Elevée");
                }
                else if (m_priority.text.Contains("Medium"))
                {
                    m_priority.text = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Moyenne");
                }
                else if (m_priority.text.Contains("Low"))
                {
                    m_priority.text = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Faible");
                }
                else
                {
                    m_priority.text = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Aucune");
                }
            }
            else if (obj.name.Contains("English"))
            {
                if (m_priority.text.Contains("Elevée"))
                {
                    m_priority.text = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Elevée");
                }
                else if (m_priority.text.Contains("Moyenne"))
                {
                    m_priority.text = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Moyenne");
                }
                else if (m_priority.text.Contains("Faible"))
                {
                    m_priority.text = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Faible");
                }
                else
                {
                    m_priority.text = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Aucune");
                }
            }
        }

        /// <summary>
        /// Converts a priority word from one language into the localized entry for the selected
        /// locale. The input comes back unchanged if the locale name has neither "French" nor
        /// "English", or if no word matches. Example: French locale and "High" give the "Elevée"
        /// entry.
        /// </summary>
        private string GetPriorityDependingFromLocale(string priority)
        {
            if (LocalizationSettings.SelectedLocale.name.Contains("French"))
            {
                if (priority.Contains("High"))
                {
                    return LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Elevée");
                }

                if (priority.Contains("Medium"))
                {
                    return LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Moyenne");
                }

                if (priority.Contains("Low"))
                {
                    return LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Faible");
                }

                if (priority.Contains("None"))
                {
                    return LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Aucune");
                }
            }
            else if (LocalizationSettings.SelectedLocale.name.Contains("English"))
            {
                if (priority.Contains("Elevée"))
                {
                    return LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Elevée");
                }

                if (priority.Contains("Moyenne"))
                {
                    return LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Moyenne");
                }

                if (priority.Contains("Faible"))
                {
                    return LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Faible");
                }

                if (priority.Contains("Aucune"))
                {
                    return LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Aucune");
                }
            }

            return priority;
        }


        /// <summary>
        /// Applies the new values, decoding any prefixed text, and then pushes the ticket to the
        /// session.
        /// </summary>
        public void InitializeTicket(string priority, string title, string content)
        {
            SetPriority(priority);
            m_title.text = DecodeNewlines(title);
            m_content.text = DecodeNewlines(content);
            TryUpdateSession();
        }


        /// <summary>
        /// Called when taking control fails: tells the user the ticket is already in use and leaves
        /// edit mode.
        /// </summary>
        private void OnFailedTryToTakeControl()
        {
            CreateAlreadyUsedNotification();
            ExitEditModeAndResetImage();
        }

        private static void CreateAlreadyUsedNotification()
        {
            string message = LocalizationUtil.GetLocalizedString("Infobulle Nova", "AlreadyUsed");
            NotificationManager.Get().CreateNotification(message);
        }

        private void ExitEditModeAndResetImage()
        {
            TurnOffEditMode();
            // Resets the edit toggle button as well, so it no longer shows the edit state.
            m_editButton.GetComponent<CustomButtonBoolean>().SetState(false);
        }


        /// <summary>
        /// Change la couleur du background et la valeur du texte en fonction de la priorité
        /// </summary>
        /// <param name="priority">L'index de la priorité dans la liste déroulante</param>
        private void SetPriorityFromDropDown(int priority)
        {
            // Dropdown index 0 is low, 1 medium and 2 high; any other index, including -1, means
            // none. The numeric value is index + 1, or 0 for none, and the label is English only
            // when the locale name has "English".
            switch (priority)
            {
                case 2:
                    m_background.Color = m_highColor;
                    m_priority.text = LocalizationSettings.SelectedLocale.name.Contains("English")
                        ? "High"
                        : "Elevée";
                    m_priorityValue = 3;
                    break;
                case 1:
                    m_background.Color = m_mediumColor;
                    m_priority.text = LocalizationSettings.SelectedLocale.name.Contains("English")
                        ? "Medium"
                        : "Moyenne";
                    m_priorityValue = 2;
                    break;
                case 0:
                    m_background.Color = m_lowColor;
                    m_priority.text = LocalizationSettings.SelectedLocale.name.Contains("English")
                        ? "Low"
                        : "Faible";
                    m_priorityValue = 1;
                    break;
                default:
                    m_background.Color = m_defaultColor;
                    m_priority.text = LocalizationSettings.SelectedLocale.name.Contains("English")
                        ? "None"
                        : "Aucune";
                    m_priorityValue = 0;
                    break;
            }
        }

        /// <summary>
        /// Change la couleur du background et la valeur du texte en fonction de la priorité
        /// </summary>
        /// <param name="priority">La priorité en chaine de caractère</param>
        private void SetPriority(string priority)
        {
            // Needs an exact English or French word; anything else, localized variants included,
            // gives the default color and value 0.
            switch (priority)
            {
                case "High":
                    m_background.Color = m_highColor;
                    m_priorityValue = 3;
                    break;
                case "Medium":
                    m_background.Color = m_mediumColor;
                    m_priorityValue = 2;
                    break;
                case "Low":
                    m_background.Color = m_lowColor;
                    m_priorityValue = 1;
                    break;
                case "Elevée":
                    m_background.Color = m_highColor;
                    m_priorityValue = 3;
                    break;
                case "Moyenne":
                    m_background.Color = m_mediumColor;
                    m_priorityValue = 2;
                    break;
                case "Faible":
                    m_background.Color = m_lowColor;
                    m_priorityValue = 1;
                    break;
                default:
                    m_background.Color = m_defaultColor;
                    m_priorityValue = 0;
                    break;
            }

            // The label always shows the given string, even when it matched no case.
            m_priority.text = priority;
        }

        public string GetTitle()
        {
            return m_title.text;
        }

        public string GetContent()
        {
            return m_content.text;
        }

        public int GetPriority()
        {
            return m_priorityValue;
        }

        public string GetPriorityAsString()
        {
            return m_priority.text;
        }

        /// <summary>
        /// Enable ou disable les colliders
        /// </summary>
        /// <param name="val">true/false</param>
        public void SetAllCollidersEnabled(bool val)
        {
            // Toggles the first BoxCollider on this GameObject.
            GetComponent<BoxCollider>().enabled = val;
        }


        /// <summary>
        /// Writes the same metadata keys that InitializeAnnotationByReference reads, so a ticket
        /// can be exported and rebuilt: title and comment encoded, priority label, a "ticket"
        /// marker, the application mode and the rotation.
        /// </summary>
        public RvDEItem ToItem()
        {
            if (Item == null)
            {
                Item = RvAnnotation3DItem.Create(this, transform.position, m_title.text, "/unknown.png");
            }
            else
            {
                Item.SetPosition(transform.position);
            }

            // The stored state is replaced by the current application mode on every export.
            m_appState = (byte)AppState.GetApplicationMode();
            int appState = m_appState;
            Item.setMetadata("title", EncodeNewlines(m_title.text));
            Item.setMetadata("priority", m_priority.text);
            Item.setMetadata("commentary", EncodeNewlines(m_content.text));
            Item.setMetadata("ticket", "True");
            Item.setMetadata("state", appState.ToString());
            var serializableQuaternion = new SerializableQuaternion(transform.rotation);
            Item.setMetadata("lockedRotation", serializableQuaternion.ToString());
            return Item;
        }

        /// <summary>
        /// Base64 uses only letters, digits, '+', '/' and '=', so line breaks survive storage.
        /// Example: "Hi" gives the bytes 0x48 0x69, then "SGk=", then the prefix followed by
        /// "SGk=".
        /// </summary>
        private static string EncodeNewlines(string input)
        {
            var bytes = Encoding.UTF8.GetBytes(input);
            StringBuilder str = new StringBuilder(Prefix);
            str.Append(Convert.ToBase64String(bytes));
            return str.ToString();
        }

        public void TryUpdateSession()
        {
            // Tickets created during learning skip the session notification; others are sent as
            // REMOVE once destroyed and as UPDATE otherwise.
            if (!m_defaultSelectionnable.SerializableBehaviour || 
                !m_defaultSelectionnable.SerializableBehaviour.WasCreatedDuringLearning)
            {
                GlobalManager.Instance.SessionManager.OnEditableUpdate(ToItem(),
                    m_defaultSelectionnable.IsDestroyed()
                        ? SessionManager.ActionType.REMOVE
                        : SessionManager.ActionType.UPDATE);
            }

            // A destroyed ticket leaves the annotation list whether or not it was notified.
            if (m_defaultSelectionnable.IsDestroyed())
            {
                GlobalManager.Instance.SessionManager.RemoveAnnotation(this);
            }
        }

        private static string DecodeNewlines(string input)
        {
            // Text without the prefix is returned as it is, so older plain values still load.
            if (!input.StartsWith(Prefix))
            {
                return input;
            }

            // Convert.FromBase64String throws a FormatException if the text after the prefix is
            // not valid base64.
            byte[] bytes = Convert.FromBase64String(input.Substring(Prefix.Length));
            return Encoding.UTF8.GetString(bytes);
        }

        public virtual void RemoveFromSessionManager(bool saveSession = true)
        {
            // Learning tickets are left out of the session; all other tickets are exported one
            // last time as REMOVE and then removed from the annotation list.
            if (!m_defaultSelectionnable.SerializableBehaviour || !m_defaultSelectionnable.SerializableBehaviour.IsLearning)
            { 
                m_sessionManager.OnEditableUpdate(ToItem(), SessionManager.ActionType.REMOVE);
                m_sessionManager.RemoveAnnotation(this);
            }
        }

        public void DeleteTicket()
        {
            RemoveFromSessionManager(saveSession: true);
            // Removal happens first, while ToItem can still read this object's components.
            Destroy(gameObject);
        }

        public void SwitchFleetingStateAndRaiseEvent(bool changeValue = true)
        {
            // Only the owner may toggle; the animator plays at normal speed and the flag tells
            // others to follow.
            if (!IsMultiAndMine())
            {
                return;
            }

            if (m_animator)
            {
                m_animator.speed = 1;
            }

            SwitchFleetingState(true, changeValue);
            m_serializableObject?.RaiseEventMessageFlag();
        }

        public bool IsMultiAndMine()
        {
            // True when no view exists or the view is ours, so a ticket without networking counts
            // as owned.
            if (m_defaultSelectionnable.GetPhotonView() != null && !m_defaultSelectionnable.GetPhotonView().IsMine)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Has no ownership check, so replayed or remote state can be applied; speed 1000 makes the
        /// animation finish almost at once.
        /// </summary>
        public void SwitchFleetingStateAndRaiseEventMulti(bool changeValue = true)
        {
            if (m_animator)
            {
                m_animator.speed = 1000;
            }

            SwitchFleetingState(true, changeValue);
            m_serializableObject?.RaiseEventMessageFlag();
        }

        public void SwitchFleetingState(bool isDirectCommand = true, bool changeValue = true)
        {
            m_waitBetweenTwoOperationsCoroutine = WaitBetweenTwoOperations();
            StartCoroutine(m_waitBetweenTwoOperationsCoroutine);
            // Flips folded to unfolded or back; folding also restores the default view and hides
            // the edit and delete views.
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
                    m_defaultView.SetActive(true);
                    m_editView.SetActive(false);
                    m_deleteView.SetActive(false);
                    break;
                case TooltipParamStatus.UnfoldedAnchored:
                    m_currentTooltipStatus = TooltipParamStatus.FoldedAnchored;
                    m_defaultView.SetActive(true);
                    m_editView.SetActive(false);
                    m_deleteView.SetActive(false);
                    break;
                case TooltipParamStatus.Unknown:
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Callers that have already set m_isFolded pass false, so the view follows that flag
            // and does not invert it.
            if (changeValue)
            {
                m_isFolded = !m_isFolded;
                m_previousFolded = m_isFolded;
                m_hasStarted = true;
            }

            if (m_fleetingBehaviour)
            {
                // The fleeting component receives the fold state after any inversion above.
                m_isUnfolding = !m_isFolded;
                m_fleetingBehaviour.SetState(m_isFolded);
            }

            // Indirect commands change the state without firing the click animation.
            if (isDirectCommand)
            {
                m_animator?.SetTrigger(OnClick);
            }
        }

        private IEnumerator WaitBetweenTwoOperations()
        {
            yield return new WaitForEndOfFrame();
            m_waitBetweenTwoOperationsCoroutine = null;
        }

        /// <summary>
        /// Releasing the ticket pushes its new position to the session before it is marked
        /// detached.
        /// </summary>
        protected override void OnDetachedFromHand(Hand hand)
        {
            base.OnDetachedFromHand(hand);
            TryUpdateSession();
            m_defaultSelectionnable.attached = false;
        }

        /// <summary>
        /// Spawns the tablet under the player, half a unit in front of the head, with a rotation
        /// derived from the direction from this ticket to the head and its y component negated.
        /// </summary>
        public void OpenTablet()
        {
            Transform hmdTransform = VSPlayer.Instance.hmdTransform;
            GameObject tableAnnotation = Instantiate(m_tabletAnnotation, VSPlayer.Instance.transform);
            tableAnnotation.transform.position = hmdTransform.position + hmdTransform.forward * 0.5f;
            Quaternion lookRotation = Quaternion.LookRotation(hmdTransform.position - transform.position);
            lookRotation.y = -lookRotation.y;
            tableAnnotation.transform.rotation = lookRotation;
        }

        public byte GetAppState()
        {
            return m_appState;
        }

        /// <summary>
        /// Only the owner may edit. The current title, comment and priority are copied into both
        /// the input fields and the placeholders, which TurnOffEditMode falls back on.
        /// </summary>
        public void TurnOnEditMode()
        {
            if (!IsMultiAndMine())
            {
                return;
            }

            m_isEdited = true;
            m_editView.SetActive(true);
            m_editButton.SetActive(false);
            m_defaultView.SetActive(false);
            m_defaultViewButton.SetActive(true);
            m_editTitlePlaceHolder.text = m_title.text;
            m_editTitle.text = m_title.text;
            m_editCommentPlaceHolder.text = m_content.text;
            m_editCommentary.text = m_content.text;
            m_priorityDropdownGo.SetActive(true);
            m_priorityEditField.text = m_priority.text;
            int index = 0;
            // Selects the first option whose text contains the current label; if none matches, the
            // dropdown keeps its previous value.
            foreach (var option in m_priorityDropdown.options)
            {
                if (option.text.Contains(m_priority.text))
                {
                    m_priorityDropdown.value = index;
                    break;
                }

                index++;
            }

            m_serializableObject?.RaiseEventMessageFlag();
        }

        public void HideAnnotation()
        {
            if (!IsMultiAndMine())
            {
                return;
            }

            // The flag blocks re-entry while this call runs, for example if the session manager's
            // hide leads back here through OnAnnotationHidden.
            if (m_isHiding)
            {
                return;
            }

            m_isHiding = true;
            m_sessionManager.HideAnnotation(this);
            gameObject.SetActive(false);
            TryUpdateSession();
            m_serializableObject?.RaiseEventMessageFlag();
            m_isHiding = false;
        }

        public void ShowAnnotation()
        {
            if (!IsMultiAndMine())
            {
                return;
            }

            // Same re-entry guard as HideAnnotation, for showing.
            if (m_isShowing)
            {
                return;
            }

            m_isShowing = true;
            m_sessionManager.ShowAnnotation(this);
            gameObject.SetActive(true);
            TryUpdateSession();
            m_serializableObject?.RaiseEventMessageFlag();
            m_isShowing = false;
        }

        /// <summary>
        /// While editing, the collider is off and the return-to-default button replaces the edit
        /// button; leaving edit mode commits the fields without raising a flag.
        /// </summary>
        public void SetEditModeVrAndMulti(bool isEditMode)
        {
            m_editButton.SetActive(!isEditMode);
            m_defaultViewButton.SetActive(isEditMode);

            if (!isEditMode)
            {
                TurnOffEditMode(false);
                m_collider.enabled = true;
            }
            else
            {
                m_collider.enabled = false;
            }
        }

        public void TurnOffEditMode(bool raiseFlag = true)
        {
            if (!IsMultiAndMine())
            {
                return;
            }

            // A ticket with a serializable object that the user does not control cannot be
            // committed from here.
            if (!!m_serializableObject && !m_serializableObject.IsControlledByUser)
            {
                return;
            }

            // An empty title is replaced by the stored title, or by the placeholder when the
            // stored title is also empty, so the ticket never ends up with a blank title.
            if (IsNullOrEmptyOrZwsp(m_editTitle.text))
            {
                // Check the original text and not what the user wrote
                if (IsNullOrEmptyOrZwsp(Title))
                {
                    // If there is no text there, put the placeholder instead of having nothing in there
                    m_editTitle.text = m_editTitlePlaceHolder.text;
                }
                else
                {
                    // Otherwise put the actual text in there
                    m_editTitle.text = Title;
                }
            }

            if (IsNullOrEmptyOrZwsp(m_editCommentary.text))
            {
                // Check the original text and not what the user wrote
                if (IsNullOrEmptyOrZwsp(Content))
                {
                    // If there is no text there, put the placeholder instead of having nothing in there
                    m_editCommentary.text = m_editCommentPlaceHolder.text;
                }
                else
                {
                    // Otherwise put the actual text in there
                    m_editCommentary.text = Content;
                }
            }

            m_isEdited = false;
            m_editView.SetActive(false);
            m_editButton.SetActive(true);
            m_defaultView.SetActive(true);
            m_defaultViewButton.SetActive(false);
            // Commits the edit fields through InitializeTicket; SetPriorityFromDropDown then
            // overrides the color, value and label with the dropdown choice, so the dropdown
            // decides the final priority.
            InitializeTicket(m_priorityEditField.text, m_editTitle.text,
                m_editCommentary.text);
            SetPriorityFromDropDown(m_priorityDropdown.value);
            m_priorityDropdownGo.SetActive(false);
            // Informs listeners of the session manager that this ticket's values changed.
            m_sessionManager.AnnotationChanged.Invoke(this);

            if (raiseFlag)
            {
                m_serializableObject?.RaiseEventMessageFlag();
            }
        }

        private bool IsNullOrEmptyOrZwsp(string str)
        {
            // A lone zero-width space (U+200B) counts as empty, the same as null or "".
            return str.IsNullOrEmpty() || str.Equals("\u200B");
        }

        /// <summary>
        /// Returns from the delete confirmation to the default view without deleting anything.
        /// </summary>
        public void CancelDelete()
        {
            m_defaultView.SetActive(true);
            m_deleteView.SetActive(false);
        }

        public void StartDelete()
        {
            if (!IsMultiAndMine())
            {
                return;
            }

            // Deletion is shown only to the owner, and runs as a coroutine so it can wait for the
            // unfold to finish.
            StartCoroutine(StartAnimDelete());
        }

        private IEnumerator StartAnimDelete()
        {
            // A folded ticket that is not anchored is unfolded first; the coroutine then waits
            // each frame until unfolding has finished before it shows the delete view.
            if (m_currentTooltipStatus == TooltipParamStatus.FoldedNotAnchored)
            {
                SwitchFleetingStateAndRaiseEvent();
            }

            while (!m_finishedUnfolding)
            {
                yield return null;
            }

            m_defaultView.SetActive(false);
            m_editView.SetActive(false);
            m_deleteView.SetActive(true);
        }

        /// <summary>
        /// Marks the selection as held so that other code can tell the ticket is in a hand.
        /// </summary>
        protected override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);
            m_defaultSelectionnable.attached = true;
        }

        /// <summary>
        /// Explicit implementation, so the Annotation interface exposes this component's
        /// GameObject.
        /// </summary>
        GameObject NORRINO.Scripts.Annotation.gameObject => gameObject;
    }
}
