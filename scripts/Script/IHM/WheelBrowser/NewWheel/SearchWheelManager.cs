/*
 * Drives a browsing wheel of 3D models and groups: it builds the first-level lists, follows the
 * wheel behaviour's select and highlight events up and down the tree, and after a delay shows a
 * scaled copy of the highlighted model or group inside a miniature placeholder. Copies are
 * instantiated from each item's world object and parented under one reused holder. The holder's
 * EncapsulationBoundsBehaviour collects real and copy bounds, which drive the holder's scale, the
 * plan outline, the bounding box and group teleport. Each new highlight stops the pending wait and
 * copy coroutines and destroys the earlier copies before anything new is shown. The current
 * folder, current list and first-level list are shared by navigation, keyboard search and tree
 * switching. The wheel's events are handled only if InitializationOfReferences succeeds in Start.
 */
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.BrowsingWheel;
using Script.General;
using Script.General.Managers;
using Script.IHM.Plan;
using Script.Interaction;
using Script.Interaction.UI;
using Script.Licensing.Cryptlex;
using Script.Util;
using Sirenix.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System.Security.Cryptography;
using VS;
using VS.Util;
using Sirenix.Utilities;
using static Model3DManager;
using Script.Pov;
using System.Linq;
using Sirenix.OdinInspector;
using Script.Pov.IO;


namespace Script.IHM.WheelBrowser.NewWheel
{
    /// <summary>
    /// One instance per scene is expected: Instance finds it by type, and both Start and
    /// InitializeWheel resolve the same shared references before the wheel is used.
    /// </summary>
    public class SearchWheelManager : MonoBehaviour
    {
        #region Debug & Test
        private float startTime;
        #endregion
        /// <summary>
        /// Chooses the tree that SwitchToAnotherBrowsingTree builds as the new first level. A value
        /// outside these three falls back to the same tree as MSZ_TREE.
        /// </summary>
        public enum WheelTreeType
        {
            MSZ_TREE = 0,
            RF_TREE  = 1,
            FLOOR_ROOM_TREE = 2
        }

        /// <summary>
        /// Lazily finds the scene's manager, including one on an inactive object because
        /// FindObjectOfType is given true, and caches it. The lock with a second null check keeps
        /// two threads from searching at once. While no instance exists the cache stays null, so
        /// every later get searches again.
        /// </summary>
        public static SearchWheelManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    lock (Padlock)
                    {
                        if (s_instance == null)
                        {
                            s_instance = FindObjectOfType<SearchWheelManager>(true);                           
                        }
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// The setter skips a value equal to the current one, so the placeholder is not toggled
        /// again. Otherwise it activates the placeholder for a non-null object and deactivates it
        /// for null, through UnityEngine.Object's implicit bool conversion.
        /// </summary>
        public GameObject CurrentDisplayedMiniature
        {
            get => m_currentDisplayedMiniature;
            set
            {
                if (value == m_currentDisplayedMiniature)
                {
                    return;
                }

                m_miniaturePlaceHolder.gameObject.SetActive(value);
                m_currentDisplayedMiniature = value;
                
            }
        }

        /// <summary>
        /// Looked up among the children when left empty. Its three events carry the parent
        /// selections, child selections and highlights that drive navigation and miniature display.
        /// </summary>
        [SerializeField] private SearchWheelBehaviour m_searchWheelBehaviour;

        /// <summary>
        /// Must be assigned in the inspector, because no lookup is tried for it. The holder and the
        /// transparent bounding box are parented under it, and its first child's local scale is
        /// copied onto the box.
        /// </summary>
        [SerializeField] private Transform m_miniaturePlaceHolder;
        /// <summary>
        /// Its world bounds give the target size: their diagonal is the size the copies in the
        /// holder are scaled to fit.
        /// </summary>
        [SerializeField] private BoxCollider m_miniaturePlaceHolderCollider;
        /// <summary>
        /// Enabled in VR and disabled on desktop by OnDesktopVrModeSwitch. DisplayGroupMiniature
        /// destroys it for large groups, and AddThrowableToMiniatureHolder adds a new one in VR
        /// only.
        /// </summary>
        [SerializeField] private ThrowableWithFixPlaceInSpaceBehaviour m_miniaturePlaceHolderThrowable;
        /// <summary>
        /// Optional. It takes the throwable's place on desktop, where OnDesktopVrModeSwitch enables
        /// it.
        /// </summary>
        [SerializeField] private RotableWithFixPlaceInSpaceBehaviour m_miniaturePlaceHolderRotable;
        /// <summary>
        /// Optional. Without it, highlighting an item that has a project floor changes no plan.
        /// </summary>
        [SerializeField] private AnchorPlan m_anchorPlan;
        [SerializeField] private GameObject m_teleportButton;

        /// <summary>
        /// These sprites are returned by GetSpriteAccordingToBrowsableType. If m_unknownItemSprite
        /// is empty, that method returns null for every item, whatever the other sprites hold.
        /// </summary>
        [SerializeField] private Sprite m_fileSprite;
        [SerializeField] private Sprite m_folderSprite;
        [SerializeField] private Sprite m_groupItem3dSprite;
        [SerializeField] private Sprite m_item3dSprite;
        [SerializeField] private Sprite m_unknownItemSprite;

        /// <summary>
        /// Released before teleporting and when the wheel is disabled, in desktop mode only.
        /// </summary>
        [SerializeField] private DesktopAnchorageBehaviour m_desktopAnchorage;
        /// <summary>
        /// Optional. When set, it draws the real world bounds of the displayed model or group on
        /// the plan, and it is destroyed on every new highlight or loss of focus.
        /// </summary>
        [SerializeField] private OutlineOnPlan m_outlineOnPlanBehaviour;
        /// <summary>
        /// When true, a displayed single model is focused by the ortho plan camera, and losing
        /// focus calls that camera's LoseFocusOnObject.
        /// </summary>
        [SerializeField] private bool m_centerModelOnPlan;
        
        [SerializeField] private UnityEngine.Color m_colorForSelectedModels = UnityEngine.Color.cyan;
      
        /// <summary>
        /// Seconds between a highlight and the building of its miniature. Every new highlight stops
        /// the pending wait, so scrolling past items builds no copies for them.
        /// </summary>
        [SerializeField] private float m_waitingTimeBeforeDisplayingMiniatures = 2f;
      
        /// <summary>
        /// When false, groups show no teleport button and TeleportToHighlightedObject ignores them.
        /// </summary>
        [SerializeField] private bool m_allowTeleportationOnGroup;
      
        /// <summary>
        /// When false, highlighting a group only drops the focus, and no miniature is built.
        /// </summary>
        [SerializeField] private bool m_workOnGroupAlso = true;
        
        /// <summary>
        /// Enables the [PERF TIME] logs and the timers summed in the fields below.
        /// </summary>
        [SerializeField] private bool m_debugTimePerf;
        [SerializeField] private bool m_destroyAsyncViaDisplayManager = true;
        /// <summary>
        /// Instantiated once under the placeholder. Its first child is scaled to the size of the
        /// copy bounds.
        /// </summary>
        [SerializeField] private GameObject m_transparentBoundingBoxPrefab;
        
        /// <summary>
        /// When set, the holder's throwable is kept or removed according to the group's child count
        /// in DisplayGroupMiniature.
        /// </summary>
        [SerializeField] private bool m_disableInteractionWithMiniatureHolder = true;
        /// <summary>
        /// Child-count limit used twice. A group at or below it keeps its throwable, or gets a new
        /// one in VR, while above it the throwable is destroyed. A group strictly below it also has
        /// LOD disabled on its copies. For example, with 1000, a group of exactly 1000 keeps its
        /// throwable but keeps LOD.
        /// </summary>
        [SerializeField] private int m_maxChildrenForCapabilityOfInteractionWithMiniature = 1000;
        /// <summary>
        /// When a group's cached child count is zero, the children are counted again recursively
        /// and the result is stored before the group is treated as empty.
        /// </summary>
        [SerializeField] private bool m_useHardChildrenFind = true;

        /// <summary>
        /// Created lazily by DisplayBoundingBoxWithDimensions. ResetBoundingBox hides it by setting
        /// its scale to zero, and it is never deactivated.
        /// </summary>
        private GameObject m_goTransparentBoundingBox;
        

        /// <summary>
        /// Timestamps and sums for the performance logs, reset at the start of each group display
        /// when m_debugTimePerf is on.
        /// </summary>
        private double m_timeBeforeFirstModelHandling;
        private double m_timeDisplayingModelForSearchingIndex;
        private double m_timeDisplayingModelsForHandlingAlreadyDisplayedModels;
        private double m_timeDisplayingModelsForHandlingToBeDisplayedModels;
        
        /// <summary>
        /// Stays true until a group is first opened and found to have children. Until then,
        /// highlight events are ignored, so nothing is displayed from the initial list.
        /// </summary>
        private bool m_isFirstInteraction = true;
            
        /// <summary>
        /// The parent of the items shown in the wheel. It is null at the first level and for search
        /// results.
        /// </summary>
        private IBrowsableItem m_currentFolder;
        /// <summary>
        /// The list currently handed to the wheel behaviour.
        /// </summary>
        private List<IBrowsableItem> m_currentPlainFolder;
        
        private Model3DManager m_model3DManager;
        private RoomManager m_roomManager;
        private TourManager m_tourManager;
        
        /// <summary>
        /// The list restored by ResetToNormalHierarchy and by going up from a first-level item.
        /// Keyboard search walks it and Remove scans it. InitializeWheel and the tree switches
        /// replace it.
        /// </summary>
        private List<IBrowsableItem> m_firstLevelList;
        /// <summary>
        /// A flat list of keyboard matches. It becomes the wheel's list with no current folder.
        /// </summary>
        private List<IBrowsableItem> m_keyboardSearchingResultList;
        
        /// <summary>
        /// Real world objects tinted for the current highlight. Highlight sends them
        /// LockingHovered, and UnHighlight sends UnlockingHovered and then empties the list.
        /// </summary>
        private List<GameObject> m_highlightedObjects = new List<GameObject>();
        /// <summary>
        /// Copies instantiated for the current miniature. DestroyDisplayedCopies destroys them all
        /// before the next single or group display.
        /// </summary>
        private List<GameObject> m_currentListOfDisplayGo = new List<GameObject>();
        
        private GameObject m_currentDisplayedMiniature;
        private static SearchWheelManager s_instance;
        public const float WHEEL_PANEL_MAX_INTER_WHEEL_PANEL_MAX_INTERVAL = 15f;
        /// <summary>
        /// The pending delay before a miniature display. Every new highlight stops it, and it is
        /// set to null once the wait ends.
        /// </summary>
        private IEnumerator m_waitBeforeDisplayingCoroutine;
        private IEnumerator m_displayingCoroutine;
        /// <summary>
        /// Names of the two first-level groups. SwitchToMSZTree also passes them as keys to
        /// GetLocalizedString.
        /// </summary>
        public const string MAIN_PROJECT_WHEEL_PARENT = "Modèles 3D du projet";
        public const string MAIN_IMPORTED_WHEEL_PARENT = "Modèles 3D importés";
        
        private OrthoPlanBehaviour m_orthoPlanCamera;
        /// <summary>
        /// Created once by ResetParentHolder and reused for every miniature. All copies are
        /// parented under it.
        /// </summary>
        private GameObject m_parentGroupHolder;
        /// <summary>
        /// The bounds accumulator on the holder, reset before each display. The plan outline, the
        /// bounding box and group teleport read what it has collected.
        /// </summary>
        private EncapsulationBoundsBehaviour m_encapsulationBounds;
        /// <summary>
        /// The last highlighted item. It makes a repeated highlight a no-op, and EnableWheel
        /// redisplays it.
        /// </summary>
        private IBrowsableItem m_highlightedBrowsableItem;

        private static readonly object Padlock = new object();
        /// <summary>
        /// Set once every required reference resolves, so later calls return at once.
        /// </summary>
        private bool m_isFullyReferenced;
        /// <summary>
        /// True from OnEnteringWheel until the first exit or teleport, so each entry adds the wheel
        /// usage metric at most once.
        /// </summary>
        private bool m_hasEnteredButNotExited;

        /// <summary>
        /// Handlers are added only when references resolve, so a misconfigured wheel stays inert.
        /// OnDestroy removes the same handlers.
        /// </summary>
        private void Start()
        {
            if (!InitializationOfReferences())
            {
                Debug.LogError("[SearchWheelManager] Start : Something went wrong during the references initialization. Aborting SearchWheel behaviour.");
                return;
            }

            m_searchWheelBehaviour.OnSelectedBrowsableParentElement += OnSelectedBrowsableParentElement;
            m_searchWheelBehaviour.OnSelectedBrowsableChildElement += OnSelectedBrowsableChildElement;
            m_searchWheelBehaviour.OnHighlightedBrowsableChildElement += OnHighlightedBrowsableChildElement;
            VSPlayer.OnAfterSwitchingToDesktop += OnDesktopVrModeSwitch;
            VSPlayer.OnAfterSwitchingToVr += OnDesktopVrModeSwitch;

            LocalizationSettings.SelectedLocaleChanged += EventWheelSelectedLocaleChanged;
            
        }

        /// <summary>
        /// Initializes manualy set references if necessary
        /// </summary>
        private bool InitializationOfReferences()
        {
            if (m_isFullyReferenced) return true;

            // A missing wheel behaviour is fatal: none of the navigation works without its events.
            if (!m_searchWheelBehaviour)
            {
                m_searchWheelBehaviour = GetComponentInChildren<SearchWheelBehaviour>();
                if (!m_searchWheelBehaviour)
                {
                    Debug.LogError("SearchWheelManager :: No SearchWheelBehaviour found in children nor referenced");
                    return false;
                }
            }

            // The anchor plan is optional. If the lookup finds none, plans are simply not shown.
            if (!m_anchorPlan)
            {
                m_anchorPlan = FindObjectOfType<AnchorPlan>();
            }

            if (!m_miniaturePlaceHolder)
            {
                Debug.LogError("[SearchWheelManager] Start : No miniaturePlaceHolder referenced");
                return false;
            }

            // The collider and the throwable are looked for on the placeholder when not assigned.
            // Either one missing aborts initialization.
            if (!m_miniaturePlaceHolderCollider)
            {
                m_miniaturePlaceHolderCollider = m_miniaturePlaceHolder.GetComponent<BoxCollider>();
                if (!m_miniaturePlaceHolderCollider)
                {
                    Debug.LogError("[SearchWheelManager] Start : No miniaturePlaceHolderCollider referenced nor found on the miniaturePlaceHolder");
                    return false;
                }
            }

            if (!m_miniaturePlaceHolderThrowable)
            {
                m_miniaturePlaceHolderThrowable = m_miniaturePlaceHolder
                    .GetComponent<ThrowableWithFixPlaceInSpaceBehaviour>();
                if (!m_miniaturePlaceHolderThrowable)
                {
                    Debug.LogError("[SearchWheelManager] Start : No m_miniaturePlaceHolderThrowable referenced nor found on the miniaturePlaceHolder");
                    return false;
                }
            }

            // The three managers are read from GlobalManager. GetModelManager and GetRoomManager
            // fetch them again later if they are still missing.
            var gm = GlobalManager.Instance;

            m_model3DManager = gm.Manager3D;
            m_roomManager = gm.RoomManager;
            m_orthoPlanCamera = gm.UserManager.OrthoPlanBehaviour;

            m_isFullyReferenced = true;
            return true;
        }
        
        private void OnDestroy()
        {
            // Removes the handlers Start added, so the static VSPlayer and LocalizationSettings
            // events keep no reference to a destroyed manager.
            m_searchWheelBehaviour.OnSelectedBrowsableParentElement -= OnSelectedBrowsableParentElement;
            m_searchWheelBehaviour.OnSelectedBrowsableChildElement -= OnSelectedBrowsableChildElement;
            m_searchWheelBehaviour.OnHighlightedBrowsableChildElement -= OnHighlightedBrowsableChildElement;
            VSPlayer.OnAfterSwitchingToDesktop -= OnDesktopVrModeSwitch;
            VSPlayer.OnAfterSwitchingToVr -= OnDesktopVrModeSwitch;
            LocalizationSettings.SelectedLocaleChanged -= EventWheelSelectedLocaleChanged;
        }

        /// <summary>
        /// After each mode switch, VR uses the throwable on the miniature and desktop uses the
        /// rotable. Each component is toggled only when it exists.
        /// </summary>
        private void OnDesktopVrModeSwitch()
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                if (m_miniaturePlaceHolderThrowable)
                {
                    m_miniaturePlaceHolderThrowable.enabled = true; 
                }

                if (m_miniaturePlaceHolderRotable)
                {
                    m_miniaturePlaceHolderRotable.enabled = false;
                }
            }
            else
            {
                if (m_miniaturePlaceHolderThrowable)
                {
                    m_miniaturePlaceHolderThrowable.enabled = false; 
                }

                if (m_miniaturePlaceHolderRotable)
                {
                    m_miniaturePlaceHolderRotable.enabled = true;
                }
            }
        }

        private void OnDisable()
        {
            DisableWheel();
        }

        /// <summary>
        /// Does nothing when there is no VSPlayer instance. Otherwise it releases the desktop
        /// anchorage in desktop mode, then drops plan focus, the outline and the real-object tints.
        /// </summary>
        public void DisableWheel()
        {
            if (!VSPlayer.Instance)
            {
                return;
            }
            
            if (!VSPlayer.Instance.IsVRMode() && m_desktopAnchorage)
            {
                m_desktopAnchorage.ReleaseAnchorage();
            }

            LoseFocusOnModel();
        }

        private void OnEnable()
        {
            EnableWheel();
        }
        
        /// <summary>
        /// The flag records that this entry has not yet been counted in the wheel usage metric.
        /// </summary>
        public void OnEnteringWheel()
        {
            EnableWheel();
            m_hasEnteredButNotExited = true;
        }

        public void OnExitingWheel()
        {
            DisableWheel();

            // Counted on exit only if a teleport has not already counted this entry.
            if (m_hasEnteredButNotExited)
            {
                m_hasEnteredButNotExited = false;
                LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.Wheel);
            }
        }

        /// <summary>
        /// Highlight relocks any real objects still listed. Then a highlighted model or group has
        /// its plan focus, outline and bounding box redone through OnModelDisplayed. Files and
        /// folders need nothing.
        /// </summary>
        public void EnableWheel()
        {
            Highlight();
            switch (m_highlightedBrowsableItem)
            {
                case Browsable3dItem highlightedBrowsable3dItem:
                    OnModelDisplayed(highlightedBrowsable3dItem);
                    break;
                case BrowsableFile highlightedBrowsableFile:
                case BrowsableFolder highlightedBrowsableFolder:
                    break;
                case BrowsableGroup3dItem highlightedBrowsableGroup3dItem:
                    OnModelDisplayed(highlightedBrowsableGroup3dItem);
                    break;
            }
        }

        /// <summary>
        /// Initialize the wheel itself.
        /// </summary>
        /// <returns> Return true if it manages to initialize </returns>
        public async Task<bool> InitializeWheel()
        {
            if (!InitializationOfReferences())
            {
                Debug.LogError("[SearchWheelManager] Initialization : Something went wrong during the references initialization. Aborting SearchWheel behaviour.");
                return false;
            }

            if(!m_searchWheelBehaviour) return false;
            
            // Builds two first-level holders, one wrapping each project import item and one
            // wrapping each file imported in this session. Each child is a BrowsableGroup3dItem
            // whose parent is its holder.
            m_currentFolder = null;
            m_currentPlainFolder = new List<IBrowsableItem>();

            Debug.Log("[SEARCH WHEEL] Initialization of Wheel");
            var mainProjectBrowsableGroupHolder = new BrowsableGroupHolder(new RvDEItemGroup{Name = MAIN_PROJECT_WHEEL_PARENT});
            var fullBrowsable3dItemsMainProject = new List<IBrowsableItem>();
            foreach (var vsImportItem in m_model3DManager.GetProjectImportItems())
            {
                var browsable3dItemMainProject = new BrowsableGroup3dItem(vsImportItem, mainProjectBrowsableGroupHolder);
                fullBrowsable3dItemsMainProject.Add(browsable3dItemMainProject);
            }
            // The holders get no parent, which makes them first-level items when
            // OnSelectedBrowsableParentElement goes up from them.
            mainProjectBrowsableGroupHolder.InitializeWithChildrenAndParent(null,
                fullBrowsable3dItemsMainProject);
            
            m_currentPlainFolder.Add(mainProjectBrowsableGroupHolder);
            
            var mainImportedFilesHolder = new BrowsableGroupHolder(new RvDEItemGroup{Name = MAIN_IMPORTED_WHEEL_PARENT});
            var fullBrowsable3dItemsMainImportedFilesHolder = new List<IBrowsableItem>();
            foreach (var vsImportItem in GlobalManager.Instance.Library3dManager.AllImportedFilesInSession)
            {
                var browsable3dItemMainImportedFilesHolder = new BrowsableGroup3dItem(vsImportItem, mainImportedFilesHolder);
                fullBrowsable3dItemsMainImportedFilesHolder.Add(browsable3dItemMainImportedFilesHolder);
            }
            
            mainImportedFilesHolder.InitializeWithChildrenAndParent(null,
                fullBrowsable3dItemsMainImportedFilesHolder);
            m_currentPlainFolder.Add(mainImportedFilesHolder);

            // A null folder with these holders shows them as the first level.
            m_searchWheelBehaviour.Initialize(m_currentFolder, m_currentPlainFolder, true);
            // The first-level list and the current list are the same list object here.
            m_firstLevelList = m_currentPlainFolder;
            
            // Sets the first-level list on the wheel again through SetWheelLists.
            ResetToNormalHierarchy();

            return true;
        }

        private void OnHighlightedBrowsableChildElement(IBrowsableItem highlightedElement)
        {
            // A repeat of the current highlight returns early, so its pending display is not
            // restarted. All highlights before the first opened group are ignored.
            if (m_highlightedBrowsableItem == highlightedElement || m_isFirstInteraction)
            {
                return;
            }

            if (highlightedElement == null)
            {
                Debug.LogError("[Wheel Manager] Highlighted element is null.");
                return;
            }
            
            // Tears down everything left by the previous highlight first: the real-object tints,
            // the miniature (which hides the placeholder), the pending wait and copy coroutines,
            // and the plan outline.
            UnHighlight();
            CurrentDisplayedMiniature = null;
            
            if (m_waitBeforeDisplayingCoroutine is not null)
            {
                StopCoroutine(m_waitBeforeDisplayingCoroutine);
            }

            if (m_displayingCoroutine is not null)
            {
                StopCoroutine(m_displayingCoroutine);
            }

            // Set to null after stopping, so a later display does not stop an old handle again.
            if (m_duplicatingGoCoroutine is not null)
            {
                StopCoroutine(m_duplicatingGoCoroutine);
                m_duplicatingGoCoroutine = null;
            }

            if (m_outlineOnPlanBehaviour)
            {
                m_outlineOnPlanBehaviour.DestroyOutline();
            }
            
            // The button comes back only once a model, or a group when allowed, has been
            // displayed.
            m_teleportButton.SetActive(false);

            // Containers without a model lose focus at once. A group (when m_workOnGroupAlso is
            // set) and a single model wait m_waitingTimeBeforeDisplayingMiniatures before their
            // miniature is built. The unguarded group case catches groups when m_workOnGroupAlso
            // is false.
            switch (highlightedElement)
            {
                case BrowsableDefaultGroup:
                case BrowsableFolder:
                case BrowsableFile:
                case BrowsableGroupHolder:
                    LoseFocusOnModel();
                    break;
                case BrowsableGroup3dItem browsableGroup3dItem
                    when m_workOnGroupAlso:
                    m_waitBeforeDisplayingCoroutine = WaitCoroutine(m_waitingTimeBeforeDisplayingMiniatures,
                        () => DisplayGroupOnHighlight(browsableGroup3dItem));
                    StartCoroutine(m_waitBeforeDisplayingCoroutine);
                    break;
                case BrowsableGroup3dItem _:
                    LoseFocusOnModel();
                    break;
                case Browsable3dItem browsableItem3d:
                    m_waitBeforeDisplayingCoroutine = WaitCoroutine(m_waitingTimeBeforeDisplayingMiniatures,
                        () => DisplaySingleOnHighlight(browsableItem3d));
                    StartCoroutine(m_waitBeforeDisplayingCoroutine);
                    break;
            }

            // Recorded even when the display is deferred, so the repeat check and EnableWheel see
            // the new item.
            m_highlightedBrowsableItem = highlightedElement;
        }


        /// <summary>
        /// Called when a wheel is closed, replacing it with its parent
        /// </summary>
        /// <param name="openedElement">Element to display now as main element</param>
        private void OnSelectedBrowsableParentElement(IBrowsableItem openedElement)
        {
            if (openedElement == null)
            {
                Debug.LogWarning(
                    "[Wheel Manager] Selected parent is null. It should only mean that we're already at the first level of the info (ie : the highest folder we could find)");
                return;
            }

            // Going up: the wheel shows the opened element's siblings, or the first-level list
            // when it has no parent, positioned on that element. Example: closing B from the list
            // [A, B, C] shows that list at index 1.
            m_currentFolder = openedElement.BrowsableParent;
            m_currentPlainFolder =
                m_currentFolder == null ? m_firstLevelList : m_currentFolder.BrowsableChildren;

            // IndexOf gives -1 when the element is not in the list, and that value is passed on
            // unchanged.
            var newMainIndex = m_currentPlainFolder.IndexOf(openedElement);
            m_searchWheelBehaviour.SetWheelListsAtSpecificIndex(m_currentFolder, m_currentPlainFolder, false, newMainIndex);
            // Hides the placeholder, because the miniature belongs to the level that was left.
            CurrentDisplayedMiniature = null;

        }

        /// <summary>
        /// Callback for when clicking on elements inside the wheel
        /// </summary>
        /// <param name="openedElement"> element clicked </param>
        private void OnSelectedBrowsableChildElement(IBrowsableItem openedElement)
        {
            if (openedElement == null)
            {
                Debug.LogError("Selected element is null. Should not happen");
                return;
            }

            List<IBrowsableItem> newItem = null;
            switch (openedElement)
            {
                case IBrowsableGroup:
                    // Children are created on demand when a group is opened. Every kind of group
                    // in the inner switch gets the same created list.
                    var createdChildren = (openedElement as IBrowsableGroup)!.TryToCreateChildrenAndGet();
                    switch (openedElement)
                    {       
                        case BrowsableGroup3dItem:
                        case BrowsableFolder:
                        case BrowsableDefaultGroup:    
                        default:
                            newItem = createdChildren;
                            break;
                    }

                    break;
                // Models and files cannot be opened, so selecting them leaves the wheel unchanged.
                case Browsable3dItem _:
                    return;
                case BrowsableFile _:
                    return;
            }

            // An element whose BrowsableChildren is null or empty after creation is not entered,
            // so the wheel never switches to an empty list.
            if (openedElement.BrowsableChildren.IsNullOrEmpty())
            {
                return;
            }

            // The first successful open enables highlight handling.
            m_isFirstInteraction = false;

            //We change lists
            m_currentPlainFolder = newItem;
            m_currentFolder = openedElement;
            
                m_searchWheelBehaviour.SetWheelLists(m_currentFolder, m_currentPlainFolder, true);
        }

        private void DisplaySingleOnHighlight(Browsable3dItem item)
        {
            // Clears the previous copies, since a fresh copy of the item is always made for the
            // new display.
            UnDisplayAllOtherItems(item.Item);
            
            // Runs after the highlight delay. The holder is reset first, so its scale, bounds and
            // position start fresh for this one copy.
            ResetParentHolder();

            // The callback runs at the end of HandleGameObjectOnDisplay, once the copy is placed,
            // so focus, outline and box use the new bounds. If no world object can be resolved,
            // DisplaySingleItem returns early and the callback never runs.
            DisplaySingleItem(item, m_parentGroupHolder.transform, true, null, () => OnModelDisplayed(item));
            
            // Shows the plan of the item's first floor, if it has one.
            var projectFloor = item.GetFirstFloor();
            if (projectFloor)
            {
                DisplayPlanBasedOnProjectFloor(projectFloor);
            }
            
            // WorldRepresentation was cached by DisplaySingleItem. It is tracked here so
            // UnHighlight can unlock the real object later.
            m_highlightedObjects.Add(item.WorldRepresentation);
            item.HighlightRealItem(m_colorForSelectedModels);
            // Clears the wait handle, since the wait has ended. WaitCoroutine also clears it after
            // this returns.
            m_waitBeforeDisplayingCoroutine = null;
            m_teleportButton.SetActive(true);
        }

        private void DisplayGroupOnHighlight(BrowsableGroup3dItem group3dItem)
        {
            var time = Time.realtimeSinceStartupAsDouble;
            // Same teardown and reset as for a single model, with each step timed when
            // m_debugTimePerf is on. The copies are made by a coroutine that DisplayGroupMiniature
            // starts, so the last timing covers only starting it.
            UnDisplayAllItemsWhichAreNotPartOfTheGroup(group3dItem);
            if(m_debugTimePerf)
            {
                Debug.LogFormat("[PERF TIME] Undisplaying all items which are not part of the group :: took {0:F6} seconds.", Time.realtimeSinceStartupAsDouble - time);
                time = Time.realtimeSinceStartupAsDouble;
            }
            
            ResetParentHolder();
            if(m_debugTimePerf)
            {
                Debug.LogFormat("[PERF TIME] Resetting parent holder :: took {0:F6} seconds.", Time.realtimeSinceStartupAsDouble - time);
                time = Time.realtimeSinceStartupAsDouble;
            }

            DisplayGroupMiniature(group3dItem, m_parentGroupHolder.transform);
            if(m_debugTimePerf)
            {
                Debug.LogFormat("[PERF TIME] Starting to display group miniatures :: took {0:F6} seconds.", Time.realtimeSinceStartupAsDouble - time);
                time = Time.realtimeSinceStartupAsDouble;
            }
        }

        /// <summary>
        /// Copies one model into the holder. It resolves and caches the item's world object,
        /// instantiates it, copies its renderer property block and places the copy through
        /// HandleGameObjectOnDisplay. Then it strips LOD, collider and Model3DInfo from the copy.
        /// It returns the parent's GameObject, or null when no world object is found.
        /// </summary>
        private GameObject DisplaySingleItem(Browsable3dItem browsable3dItem, Transform parent, bool removeLod, IProgress<int> progress = null, Action actionOnEndOfLoading = null)
        {
            // Hides the previous box by scaling it to zero until new bounds are drawn.
            ResetBoundingBox();
            
            var item = browsable3dItem.Item;

            if (!browsable3dItem.WorldRepresentation)
            {
                // An item under a group that has an import item gets its object directly from that
                // import item.
                if (browsable3dItem.BrowsableParent is BrowsableGroup3dItem browsableGroup3dItemParent)
                {
                    browsable3dItem.WorldRepresentation = browsableGroup3dItemParent.VsImportItem.GetGameObjectForItem((RvDEItem) item);
                }
                else
                {
                    // for the moment, it's a workaround. Since the import items from the PROJECT are originally displayed from the main RVT group 
                    // (RvDEImportWithFullTypeGroup), we can't find the import item from the project only if we start with this class...
                    // Instead, we head to the first group parent, which is an RvDEItemGroup (normally), and hop directly to parse the info for it

                    IVSBrowsingElement headGroup = null;
                    // Only RvDEItem is handled. The loop climbs to the first ancestor with Depth 1
                    // or less, or to one with no parent. Any other item leaves headGroup null,
                    // which fails the RvDEItemGroup check below and returns null.
                    switch (item)
                    {
                        case RvDEItem rvDeItem:
                            headGroup = rvDeItem.ParentGroup;
                            for (;
                                 headGroup.Depth > 1 && headGroup.Parent is not null;
                                 headGroup = headGroup.Parent) ;
                            break;
                        default:
                            break;
                    }

                    if (headGroup is not RvDEItemGroup headRvDeItemGroup)
                    {
                        DebugUtil.Log(LogType.Error, "[SearchWheel] Can't find main group of item " + item.Name, null);
                        return null;
                    }

                    var importBase = GlobalManager.Instance.SessionManager
                        .GetVsImportItemInImportedOrProject(headRvDeItemGroup);
                    // When the head group has no import item, one level higher is tried once
                    // before giving up.
                    if (importBase == null)
                    {
                        if (headGroup.Parent != null)
                        {
                            headGroup = headGroup.Parent;
                            if (headGroup is not RvDEItemGroup parentRvDeItemGroup)
                            {
                                DebugUtil.Log(LogType.Error, "[SearchWheel] Can't find main group of item " + item.Name, null);
                                return null;
                            }

                            importBase = GlobalManager.Instance.SessionManager
                                .GetVsImportItemInImportedOrProject(parentRvDeItemGroup);
                            if (importBase == null)
                            {
                                DebugUtil.Log(LogType.Error, "[SearchWheel] Can't find an importItem for main group " +
                                                   parentRvDeItemGroup.Name, null);
                                return null;
                            }
                        }
                        else
                        {
                            DebugUtil.Log(LogType.Error, "[SearchWheel] Can't find an importItem for main group " +
                                               headRvDeItemGroup.Name, null);
                            return null;
                        }
                    }


                    // Cached on the browsable item, so later displays and teleports skip this
                    // lookup.
                    browsable3dItem.WorldRepresentation = importBase.GetGameObjectForItem((RvDEItem) item);
                }
            }

            var fakeGo = browsable3dItem.WorldRepresentation;

            var realTime = Time.realtimeSinceStartupAsDouble;
            if (m_debugTimePerf)
            {
                var current = Time.realtimeSinceStartupAsDouble;
                m_timeDisplayingModelForSearchingIndex += current - realTime;
                realTime = current;
            }

            // The real renderer's property block is read and set on the copy's renderer, so the
            // copy keeps the same per-renderer overrides.
            var renderProperties = new MaterialPropertyBlock();
            if (!fakeGo)
            {
                return null;
            }

            var fakeRenderer = fakeGo.GetComponent<Renderer>();
            if (fakeRenderer)
            {
                fakeRenderer.GetPropertyBlock(renderProperties);
            }
            // The copy is made with no parent. HandleGameObjectOnDisplay parents it under the
            // holder.
            var instantiatedFakeGo = Instantiate(fakeGo);
            var instantiatedRenderer = instantiatedFakeGo.GetComponent<Renderer>();
            if (instantiatedRenderer)
            {
                instantiatedRenderer.SetPropertyBlock(renderProperties);
            }

            // Tracked so the next display destroys it.
            m_currentListOfDisplayGo.Add(instantiatedFakeGo);
            
            // The real object is passed as realGo, so its renderer bounds join the real bounds
            // used by the plan outline and group teleport.
            HandleGameObjectOnDisplay(item, parent, instantiatedFakeGo, fakeGo, true, progress, actionOnEndOfLoading);
            // Disabling the copy's LODGroup stops LOD switching on the miniature.
            if (removeLod)
            {
                var lodGroup = instantiatedFakeGo.GetComponent<LODGroup>();
                if (lodGroup)
                {
                    lodGroup.enabled = false;
                }
            }

            // The collider and Model3DInfo are removed from the copy, so raycasts and code that
            // looks for Model3DInfo do not pick it up. Destroy takes effect at the end of the
            // frame.
            var collider = instantiatedFakeGo.GetComponent<Collider>();
            if (collider)
            {
                Destroy(collider);
            }
            
            var model3DInfo = instantiatedFakeGo.GetComponent<Model3DInfo>();
            if (model3DInfo)
            {
                Destroy(model3DInfo);
            }
                
            if (m_debugTimePerf)
            {
                var current = Time.realtimeSinceStartupAsDouble;
                m_timeDisplayingModelsForHandlingAlreadyDisplayedModels += current - realTime;
                realTime = current;
            }

            return parent.gameObject;
        }

        private void DisplayGroupMiniature(BrowsableGroup3dItem browsableGroup3d, Transform parent)
        {
            ResetBoundingBox();

            startTime = Time.realtimeSinceStartup;

            var time = Time.realtimeSinceStartupAsDouble;

            // TotalNumberOfChildren can be zero for a group whose count was never filled. With
            // m_useHardChildrenFind the count is redone recursively and stored. A confirmed zero
            // ends in OnModelDisplayed with hide set, which drops focus and outline and shows no
            // miniature.
            var childCount = browsableGroup3d.TotalNumberOfChildren;
            
            if(childCount == 0)
            {
                Debug.LogWarningFormat("[SearchWheelManager] Displaying Group : While trying to display the group {0}, we've found that the info about it's children count is set to zero. Is it an empty group ?", browsableGroup3d.BrowsableName);
                if (m_useHardChildrenFind)
                {
                    childCount = browsableGroup3d.HardCountChildrenRecursive();
                    browsableGroup3d.TotalNumberOfChildren = childCount;
                    if(childCount == 0)
                    {
                        Debug.LogWarningFormat("[SearchWheelManager] Displaying Group : [WARNING] HardFind method : While trying to display the group {0}, we've found that the info about it's children count is set to zero. Is it an empty group ?", browsableGroup3d.BrowsableName);
                        OnModelDisplayed(browsableGroup3d, true);
                        return;
                    }
                }
                else
                {
                    OnModelDisplayed(browsableGroup3d, true);
                    return;
                }
            }

            // Example with the default limit of 1000: a group of 800 keeps the holder's throwable,
            // or gets a new one in VR. A group of 1200 destroys it and clears the field, so the
            // holder has none until a smaller group is shown.
            if (m_disableInteractionWithMiniatureHolder)
            {
                if (childCount <= m_maxChildrenForCapabilityOfInteractionWithMiniature)
                {
                    if (!m_miniaturePlaceHolderThrowable)
                    {
                        AddThrowableToMiniatureHolder();
                    }
                }
                else
                {
                    if (m_miniaturePlaceHolderThrowable)
                    {
                        Destroy(m_miniaturePlaceHolderThrowable);
                        m_miniaturePlaceHolderThrowable = null;
                    }
                }
            }
            
            m_timeBeforeFirstModelHandling = Time.realtimeSinceStartupAsDouble;
            if(m_debugTimePerf)
            {
                Debug.LogFormat("[PERF TIME] Starting to display group miniatures : Process before displaying them :: took {0:F6} seconds.", m_timeBeforeFirstModelHandling - time);
                time = Time.realtimeSinceStartupAsDouble;
                m_timeDisplayingModelForSearchingIndex = 0;
                m_timeDisplayingModelsForHandlingAlreadyDisplayedModels = 0;
                m_timeDisplayingModelsForHandlingToBeDisplayedModels = 0;
            }

            // The list of Browsable3dItem descendants to copy.
            var listFakeGo = browsableGroup3d.ReturnAllBrowsableChildren();

            // A copy coroutine from an earlier group is stopped, so two never fill the holder at
            // once.
            if(m_duplicatingGoCoroutine is not null)
                StopCoroutine(m_duplicatingGoCoroutine);

            m_duplicatingGoCoroutine = DuplicateGameObjectsAndHighlightReal(listFakeGo, browsableGroup3d, parent);
            
            StartCoroutine(m_duplicatingGoCoroutine);
        }

        /// <summary>
        /// Hides the box by setting its scale to zero. It stays active and parented, and
        /// DisplayBoundingBoxWithDimensions sets its scale again.
        /// </summary>
        private void ResetBoundingBox()
        {
            if (m_goTransparentBoundingBox)
            {
                m_goTransparentBoundingBox.transform.localScale = Vector3.zero;

            }

        }

        /// <summary>
        /// Handle of the running group copy coroutine. It is stopped on each new highlight and each
        /// new group display.
        /// </summary>
        private IEnumerator m_duplicatingGoCoroutine;

        /// <summary>
        /// Copies the children in time-sliced batches. maxWaitingTime is 5 ms in ticks (50,000
        /// ticks of 100 ns). Once a batch passes that budget, the coroutine waits for the end of
        /// the frame and starts a new budget. Example: 3,000 children at 0.02 ms each give about
        /// 250 copies per frame, so about 12 frames.
        /// </summary>
        private IEnumerator DuplicateGameObjectsAndHighlightReal(List<Browsable3dItem> browsable3dItems, BrowsableGroup3dItem browsableGroup3d, Transform parent)
        {
            var ticks = DateTime.Now.Ticks;
            var maxWaitingTime = new TimeSpan(0, 0, 0, 0, 5).Ticks;

            var currentTimeInTicks = ticks + maxWaitingTime;
            
            // Strict less-than, while the throwable check uses less-or-equal. At exactly the
            // limit, the throwable is kept but LOD stays enabled.
            var removeLod = browsable3dItems.Count < m_maxChildrenForCapabilityOfInteractionWithMiniature;
            
            foreach (var browsable3dItem in browsable3dItems)
            {
                
                if (!browsable3dItem.WorldRepresentation)
                {
                    // Casts the parent to BrowsableGroup3dItem to fetch the object from its import
                    // item, and caches it on the item.
                    browsable3dItem.WorldRepresentation = ((BrowsableGroup3dItem)browsable3dItem.BrowsableParent).VsImportItem.GetGameObjectForItem((RvDEItem) browsable3dItem.Item);
                }

                // The item is looked up again among the group's descendants by its world object,
                // and that match is what gets copied.
                DisplaySingleItem(FindBrowsable3dForGo(browsable3dItem.WorldRepresentation, browsableGroup3d), parent, removeLod);
                
                // Tints the real object and tracks it, so the next highlight or loss of focus
                // unlocks it.
                browsable3dItem.HighlightRealItem(m_colorForSelectedModels);
                m_highlightedObjects.Add(browsable3dItem.WorldRepresentation);
                
                if (DateTime.Now.Ticks >= currentTimeInTicks)
                {
                    yield return new WaitForEndOfFrame();
                    currentTimeInTicks = DateTime.Now.Ticks + maxWaitingTime;
                }
            }
            
            // Runs after the last child: it focuses the plan, outlines and draws the box. An empty
            // list hides instead.
            OnModelDisplayed(browsableGroup3d, browsable3dItems.Count == 0);
            
        }

        private void UnDisplayAllOtherItems(VsBaseItem item)
        {
            var _ = GlobalManager.Instance.DisplayManager;
            
            // A single item always gets a fresh copy, so no previous copy is in common with it.
            DestroyDisplayedCopies();
        }

        /// <summary>
        /// Calls Destroy() on every copy made by DisplaySingleItem, then empties the list so the
        /// next display starts with none.
        /// </summary>
        private void DestroyDisplayedCopies()
        {
            for (var i = 0; i < m_currentListOfDisplayGo.Count; i++)
            {
                m_currentListOfDisplayGo[i].Destroy();
            }

            m_currentListOfDisplayGo.Clear();
        }

        /// <summary>
        /// Matches by reference equality on WorldRepresentation. If the group's descendant list is
        /// empty it is built first. Returns null when it cannot be built or when no descendant's
        /// object matches.
        /// </summary>
        private Browsable3dItem FindBrowsable3dForGo(GameObject go, BrowsableGroup3dItem group)
        {
            if (group.AllBrowsable3dItemChildren.IsNullOrEmpty() && !group.TryCreateAllBrowsableChildrenRecursive())
            {
                return null;
            }

            return group.AllBrowsable3dItemChildren.Find(browsable3dItem => browsable3dItem.WorldRepresentation == go);
        }

        private void UnDisplayAllItemsWhichAreNotPartOfTheGroup(BrowsableGroup3dItem group3dItem)
        {
            var _ = GlobalManager.Instance.DisplayManager;
            // Every child of the group gets a fresh copy too, so no previous copy is in common
            // with it.
            DestroyDisplayedCopies();
        }

        /// <summary>
        /// Runs after a single copy is placed. It focuses the plan camera, outlines on the plan the
        /// real world bounds collected in m_encapsulationBounds, and sizes the bounding box.
        /// </summary>
        private void OnModelDisplayed(Browsable3dItem item)
        {
            CenterKeyPlanCameraOnTheObject(item);
            
            if (m_outlineOnPlanBehaviour)
            {
                m_outlineOnPlanBehaviour.OutlineObjectOnPlanBasedOnRealObjectsBoundsInWorld(m_encapsulationBounds.GetWorldBounds());
            }
            DisplayBoundingBoxWithDimensions();
        }
        
        /// <summary>
        /// hide is true for an empty group: focus and outline are dropped and nothing else is
        /// shown.
        /// </summary>
        private void OnModelDisplayed(BrowsableGroup3dItem browsableGroup3dItem, bool hide = false)
        {
            var currentTime = Time.realtimeSinceStartup;
            if (hide)
            {
                LoseFocusOnModel();
                if (m_outlineOnPlanBehaviour)
                {
                    m_outlineOnPlanBehaviour.DestroyOutline();
                }
                return;
            }
            
            // The teleport button is shown for a group only when group teleport is allowed.
            if (m_allowTeleportationOnGroup)
            {
                m_teleportButton.SetActive(true);
            }

            // For a group this only logs a warning, because CenterKeyPlanCameraOnTheObject focuses
            // single models only.
            CenterKeyPlanCameraOnTheObject(browsableGroup3dItem);
            
            if (m_outlineOnPlanBehaviour)
            {
                m_outlineOnPlanBehaviour.OutlineObjectOnPlanBasedOnRealObjectsBoundsInWorld(m_encapsulationBounds.GetWorldBounds());
            }

            var projectFloor = browsableGroup3dItem.GetFirstFloor();
            if (projectFloor)
            {
                DisplayPlanBasedOnProjectFloor(projectFloor);
            }

            DisplayBoundingBoxWithDimensions();
        }
        
        /// <summary>
        /// Sets the box content's local scale to the world size of the copy bounds. The box root
        /// copies the local scale of the placeholder's first child. Then the placeholder and that
        /// child are reset to identity rotation, so the box lines up with the miniature. The box is
        /// instantiated under the placeholder, so GetChild(0) always finds a child.
        /// </summary>
        private void DisplayBoundingBoxWithDimensions()
        {
            var (_, withAtLeastOneFakeObject, bounds) = m_encapsulationBounds.GetResultingFakeBounds();

            if (!m_goTransparentBoundingBox)
            {
                m_goTransparentBoundingBox = Instantiate(
                    m_transparentBoundingBoxPrefab, m_miniaturePlaceHolder);
            }
            
            var itemTransform = m_miniaturePlaceHolder.GetChild(0);

            var content = m_goTransparentBoundingBox.transform.GetChild(0).gameObject;

            content.transform.localScale = bounds.size;

            var boxCollider = content.GetComponent<BoxCollider>();
            if (boxCollider)
            {
                boxCollider.enabled = true;
            }
            
            m_goTransparentBoundingBox.transform.localPosition = Vector3.zero;
            m_goTransparentBoundingBox.transform.localScale = itemTransform.localScale;

            m_miniaturePlaceHolder.localRotation = Quaternion.identity;
            itemTransform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Places a copy under the holder. It records the copy's transform and reparents it,
        /// keeping its world pose. It forces the copy opaque and adds the real and copy bounds to
        /// the accumulator, which may rescale the holder. It then restores the recorded local
        /// values and reports progress and the end callback.
        /// </summary>
        private void HandleGameObjectOnDisplay(VsBaseItem item, Transform parent, 
                                               GameObject fakeGo, GameObject realGo, 
                                               bool needToReposition,
                                               IProgress<int> progress = null,
                                               Action actionOnEndOfLoading = null)
        {
            
            if (!fakeGo || !realGo)
            {
                return;
            }
            
            var itemTr = fakeGo.transform;
            var localPos = itemTr.localPosition;
            var localScale = itemTr.localScale;
            var localRot = itemTr.localRotation;
            
            // The copy comes from Instantiate with no parent, so its local and world values are
            // equal here. The recorded locals are reapplied under the holder at the end of
            // HandleGameObjectAsPartOfAGroup, placing the copy in holder space as it was in world
            // space.
            if (needToReposition)
            {
                itemTr.SetPositionAndRotation(localPos, localRot);
            }

            itemTr.SetParent(parent, true);
            var objectMeshR = realGo.GetComponent<MeshRenderer>();
            var fakeObjectMeshR = fakeGo.GetComponent<MeshRenderer>();

            // A copy is still parented when it or the real object has no MeshRenderer, but its
            // bounds are not added and the holder is not rescaled.
            if (objectMeshR && fakeObjectMeshR)
            {
                //We force the opacity and the rendering
                ForceOpacityAndRendering(fakeObjectMeshR);

                var realBounds = objectMeshR.bounds;
                var fakeBounds = fakeObjectMeshR.bounds;

                // Looked up on the holder once and cached. ResetParentHolder normally sets it
                // already.
                if (!m_encapsulationBounds)
                {
                    m_encapsulationBounds = parent.GetComponent<EncapsulationBoundsBehaviour>();
                }

                if (m_encapsulationBounds)
                {
                    HandleGameObjectAsPartOfAGroup(parent, m_encapsulationBounds, fakeBounds, realBounds, 
                                                            itemTr, localPos, localRot, localScale);
                }
                else
                {
                    // Without an accumulator the copy keeps its world pose, and neither progress
                    // nor the callback is reported.
                    Debug.LogErrorFormat("[SearchWheelManager] handling gameObject {0} on display : No encapsulationBounds found on parent {1}", fakeGo.name, parent.name);
                    return;
                }
                
            }
            else
            {
                Debug.LogWarning("[SearchWheelManager] GameObject '" + fakeGo.name + "' has no MeshRenderer");
            }

            if (progress is not null)
            {
                // Reports one finished copy to the progress listener.
                progress.Report(1);

            }

            if (actionOnEndOfLoading is not null)
            {
                actionOnEndOfLoading.Invoke();
            }
        }

        /// <summary>
        /// Reading .material gives this renderer its own material instance. Switching it to opaque
        /// therefore changes only the copy, not objects that share the original material.
        /// </summary>
        private void ForceOpacityAndRendering(MeshRenderer objectMeshR)
        {
            // Make the object visible and opaque
            objectMeshR.enabled = true;
            var material = objectMeshR.material;
            objectMeshR.material = material.ChangeRenderMode(RendererUtil.BlendMode.Opaque);
        }

        /// <summary>
        /// Created in order to handle the gameObject as part of a group display. This function indirectly calls to reposition the global group gameObject.
        /// </summary>
        /// <param name="parent"> the <see cref="Transform"/> parent under which we'll find the group gameObject </param>
        /// <param name="encapsulationBoundsBehaviour"> the <see cref="EncapsulationBoundsBehaviour"/> script on which we'll use the bounds </param>
        /// <param name="fakeObjectBounds"> current fake object bounds in world </param>
        /// <param name="realObjectBounds"> current real object bounds in world </param>
        /// <param name="itemTr"> object's transform </param>
        /// <param name="localPos"> object's local position </param>
        /// <param name="localRot"> object's local rotation </param>
        /// <param name="localScale"> object's local scale </param>
        private void HandleGameObjectAsPartOfAGroup(Transform parent, EncapsulationBoundsBehaviour encapsulationBoundsBehaviour, 
                                                    Bounds fakeObjectBounds, Bounds realObjectBounds,
                                                    Transform itemTr, Vector3 localPos, Quaternion localRot, Vector3 localScale)
        {
            // We update the bounds encapsulating the global object
            encapsulationBoundsBehaviour.EncapsulateRealBounds(realObjectBounds);
            // Both boxes only grow as copies are added, until ResetParentHolder resets them.
            encapsulationBoundsBehaviour.EncapsulateFakeBounds(fakeObjectBounds);

            // We move and scale properly global object depending on boundaries
            var (problem, withAtLeastOneFakeObject, newBoundsFakeObjects) = encapsulationBoundsBehaviour.GetResultingFakeBounds();
            if (problem)
            {
                Debug.LogError("Error");
            }
            else
            {
                var realColliderBounds = m_miniaturePlaceHolderCollider.bounds;
                var fakeChildBounds = newBoundsFakeObjects;

                // Sizes are the diagonals of the bounds. Example: a placeholder diagonal of 0.5
                // and a copies' diagonal of 20 give a goalScale of 0.025. A zero copy diagonal
                // makes goalScale infinite by float division.
                var sizeBox = Vector3.Distance(realColliderBounds.max, realColliderBounds.min);
                var sizeFake = Vector3.Distance(fakeChildBounds.max, fakeChildBounds.min);

                // Reading x alone is enough, because the holder's scale is only ever set
                // uniformly.
                var fakeScale = parent.localScale.x;

                //If ScaleBox = block, sizeFake = ItemInBlock, & scaleItemInBlock = MyOriginalItem, then goalScale = MyOriginalItem/ItemInBlock
                var goalScale = sizeBox / sizeFake;

                // The holder is rescaled when withAtLeastOneFakeObject is false, or when its x
                // scale is above the new goal. Once that flag is true, adding copies can only
                // shrink the holder. The offset is -goalScale times the copies' bounds center.
                if (!withAtLeastOneFakeObject || fakeScale > goalScale)
                {
                    parent.localScale = Vector3.one * goalScale;
                    parent.localPosition = -goalScale * fakeChildBounds.center;
                }
            }

            // ResetParentHolder deactivated the holder, and it is shown again once a copy has been
            // handled.
            if (!parent.gameObject.activeInHierarchy)
            {
                parent.gameObject.SetActive(true);
            }


            // Reapplies the values recorded before reparenting, now relative to the holder.
            itemTr.localPosition = localPos;
            itemTr.localRotation = localRot;
            itemTr.localScale = localScale;


        }

        /// <summary>
        /// Counts finished copies. currentCount is passed by value, so the caller must feed
        /// exitCount back in. Example: 4 children with currentCount 3 and value 1 reach 4 and
        /// finish the display, while reaching 5 only logs an error.
        /// </summary>
        [Obsolete]
        private void OnProgressChanged(object sender, int value, int countOfChildren, int currentCount, BrowsableGroup3dItem browsableGroup3dItem, out int exitCount)
        {
            currentCount += value;
            exitCount = currentCount;

            if (exitCount < countOfChildren)
            {
                return;
            }
            if (exitCount == countOfChildren)
            {
                OnModelDisplayed(browsableGroup3dItem, countOfChildren == 0);
                if (m_debugTimePerf)
                {
                    Debug.LogFormat("[PERF TIME] Display all models : Index search :: took {0:F6} seconds.", m_timeDisplayingModelForSearchingIndex);
                    Debug.LogFormat("[PERF TIME] Display all models : Handling already displayed models :: took {0:F6} seconds.", m_timeDisplayingModelsForHandlingAlreadyDisplayedModels);
                    Debug.LogFormat("[PERF TIME] Display all models : Handling To be displayed models :: took {0:F6} seconds.", m_timeDisplayingModelsForHandlingToBeDisplayedModels);
                    Debug.LogFormat("[PERF TIME] Display all models :: took {0:F6} seconds.", Time.realtimeSinceStartupAsDouble - m_timeBeforeFirstModelHandling);
                }
                if (m_allowTeleportationOnGroup)
                {
                    m_teleportButton.SetActive(true);
                }

                return;
            }

            if (exitCount > countOfChildren)
            {
                Debug.LogErrorFormat("[SearchWheelManager] Group displaying : OnProgress : the number of displayed object is superior to the number of children the displayed group has. Ref group = {0}", browsableGroup3dItem.BrowsableName);
                
            }
        }


        /// <summary>
        /// Waits in scaled time, runs the action, then clears the wait handle. Stopping the
        /// coroutine during the wait skips both.
        /// </summary>
        private IEnumerator WaitCoroutine(float timeToWaitInSeconds, UnityAction actionOnEnd)
        {
            yield return new WaitForSeconds(timeToWaitInSeconds);

            actionOnEnd?.Invoke();
            m_waitBeforeDisplayingCoroutine = null;
        }

        /// <summary>
        /// Creates the holder and its accumulator once. Each call resets the bounds, hides the
        /// holder until the first copy arrives and parents it under the placeholder. It then sets
        /// the holder's world scale to 1, its world position to the origin and its rotation to
        /// identity.
        /// </summary>
        private void ResetParentHolder()
        {
            if (!m_parentGroupHolder)
            {
                m_parentGroupHolder = new GameObject("Holder");
                m_encapsulationBounds = m_parentGroupHolder.AddComponent<EncapsulationBoundsBehaviour>();
            }

            m_encapsulationBounds.Reset();

            m_parentGroupHolder.SetActive(false);

            var localParent = m_parentGroupHolder.transform;

            localParent.parent = m_miniaturePlaceHolder;

            var globalScale = localParent.lossyScale.x;

            // Example: with a placeholder world scale of 0.1 and a holder local scale of 0.025
            // left from a previous display, lossyScale is 0.0025, goalScale is 400 and the local
            // scale becomes 10, which is a world scale of 1.
            var goalScale = 1 / globalScale;

            localParent.localScale *= goalScale;
            localParent.position = Vector3.zero;
            localParent.rotation = Quaternion.identity;

            // Assigning the holder activates the placeholder through the property setter, unless
            // the holder is already the current miniature.
            CurrentDisplayedMiniature = m_parentGroupHolder;
        }

        /// <summary>
        /// Adds a throwable only in VR. On desktop the holder stays without one.
        /// </summary>
        private void AddThrowableToMiniatureHolder()
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                m_miniaturePlaceHolderThrowable = m_miniaturePlaceHolder.gameObject.AddComponent<ThrowableWithFixPlaceInSpaceBehaviour>();
                m_miniaturePlaceHolderThrowable.restoreOriginalParent = true;
            }
        }

        /// <summary>
        /// Returns the wheel to the first-level list with no current folder. InitializeWheel calls
        /// this at its end.
        /// </summary>
        public void ResetToNormalHierarchy()
        {
            m_currentFolder = null;
            m_currentPlainFolder = m_firstLevelList;
            
            m_searchWheelBehaviour.SetWheelLists(m_currentFolder, m_currentPlainFolder, true);
        }

        #region Screen Keyboard

        /// <summary>
        /// Turns all desktop input off while the on-screen keyboard is selected, and the deselect
        /// handler turns it back on, so typed keys are not also read as desktop input.
        /// </summary>
        public void DeactivateInputWhenKeyboardSelected()
        {
            InputManager.ActivateAllDesktopInput(false);
        }

        public void ActivateInputWhenKeyboardDeselected()
        {
            InputManager.ActivateAllDesktopInput(true);
        }

        public void ItemSearchingByKeyboardFromTmpInputField(TMP_InputField inputField)
        {
            ItemSearchingByKeyboard(inputField.text);
        }

        public void ItemSearchingByKeyboardFromTextUi(Text textUi)
        {
            ItemSearchingByKeyboard(textUi.text);
        }

        /// <summary>
        /// Rebuilds the results from scratch on each search and shows them as one flat list with no
        /// current folder. Matching ignores case, so 'wall' matches both 'Wall' and 'Curtain wall'.
        /// </summary>
        public void ItemSearchingByKeyboard(string searchValue)
        {
            var wheelListToShow = m_firstLevelList;
            m_keyboardSearchingResultList?.Clear();
            m_keyboardSearchingResultList = new List<IBrowsableItem>();
            
            foreach (var item in wheelListToShow)
            {
                ItemSearchingByKeyboardRecursive(item, searchValue, m_keyboardSearchingResultList);
            }

            m_currentFolder = null;
            m_currentPlainFolder = m_keyboardSearchingResultList;

            m_searchWheelBehaviour.SetWheelLists(m_currentFolder, m_currentPlainFolder, true);

        }
        
        /// <summary>
        /// Recursive function which will search in each contained item of item's group list
        /// </summary>
        private static void ItemSearchingByKeyboardRecursive(IBrowsableItem element, string stringSearched, List<IBrowsableItem> keyboardSearchingResultList)
        {
            // Children are created on demand while walking, so searching expands the whole tree. A
            // group and its children can both match and both be listed. A model not loaded (still
            // loading, or failed) has no name nor children yet, and is passed over.
            if (element.BrowsableName == null) return;
            // Both sides are lowered with the current culture, then matched by substring.
            if (element.BrowsableName.ToLower().Contains(stringSearched.ToLower()))
            {
                keyboardSearchingResultList.Add(element);
            }

            // Only groups are walked further. Models and files end the recursion.
            if (element is not IBrowsableGroup browsableItemGroup)
            {
                return;
            }
            
            foreach (var child in browsableItemGroup.TryToCreateChildrenAndGet())
            {
                ItemSearchingByKeyboardRecursive(child, stringSearched, keyboardSearchingResultList);
            }
        }

        #endregion

        #region File Tree Select

        /// <summary>
        /// Fetches the manager from GlobalManager and caches it when missing. Returns false and
        /// logs when it is still absent.
        /// </summary>
        private bool GetModelManager()
        {
            if (!m_model3DManager)
            {
                var gm = GlobalManager.Instance;
                m_model3DManager = gm.Manager3D;
                if (!m_model3DManager)
                {
                    Debug.LogError(this.name + ": No 3DObjectManager be found"); 
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same fetch-and-cache pattern for the room manager, used by the floor tree and by plan
        /// display.
        /// </summary>
        private bool GetRoomManager()
        {
            if (!m_roomManager)
            {
                var gm = GlobalManager.Instance;
                m_roomManager = gm.RoomManager;
                if (!m_roomManager)
                {
                    Debug.LogError(this.name + ": No RoomManager could be found");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same fetch-and-cache pattern for the tour manager, which plan display requires.
        /// </summary>
        private bool GetTourManager()
        {
            if (!m_tourManager)
            {
                var gm = GlobalManager.Instance;
                m_tourManager = gm.TourManager;
                if (!m_tourManager)
                {
                    Debug.LogError(this.name + ": No TourManager could be found");
                    return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Each case rebuilds the first-level list and shows it with no current folder.
        /// </summary>
        public void SwitchToAnotherBrowsingTree(WheelTreeType treeType)
        {
            switch (treeType)
            {
                case WheelTreeType.RF_TREE:
                    SwitchToRFTree();
                    break;
                case WheelTreeType.MSZ_TREE:
                    SwitchToMSZTree();
                    break;
                case WheelTreeType.FLOOR_ROOM_TREE:
                    SwitchToFloorPremiseTree();
                    break;
                default:
                    SwitchToMSZTree();
                    break;
            }
        }

        /// <summary>
        /// Does nothing until the initial loading has ended. Builds two first-level groups with
        /// localized names and adds each project and session import's linked item group as a child.
        /// Unlike InitializeWheel, these are BrowsableGroup3dItem over an RvDEItemGroup rather than
        /// holders.
        /// </summary>
        public void SwitchToMSZTree()
        {
            if (!GetModelManager() || !LaunchingBehaviour.InitialLoadingEnded) return;
            
            m_currentFolder = null;
            m_currentPlainFolder = new List<IBrowsableItem>();

            var mainProjectItemGroup =
                new RvDEItemGroup {Name = LocalizationUtil.GetLocalizedString("SearchWheel", MAIN_PROJECT_WHEEL_PARENT)};

            m_currentPlainFolder.Add(new BrowsableGroup3dItem(mainProjectItemGroup, null));
            
            foreach (var importItem in m_model3DManager.GetProjectImportItems())
            {
                mainProjectItemGroup.addChild(importItem.ItemGroupLinked);
            }

            var mainImportedFilesItemGroup =
                new RvDEItemGroup {Name = LocalizationUtil.GetLocalizedString("SearchWheel", MAIN_IMPORTED_WHEEL_PARENT)};
            
            m_currentPlainFolder.Add(new BrowsableGroup3dItem(mainImportedFilesItemGroup, null));
            
            foreach (var importItem in GlobalManager.Instance.Library3dManager.AllImportedFilesInSession)
            {
                mainImportedFilesItemGroup.addChild(importItem.ItemGroupLinked);
            }
            
            m_searchWheelBehaviour.SetWheelLists(m_currentFolder, m_currentPlainFolder, true);
            // Becomes the new first level, restored by ResetToNormalHierarchy and walked by
            // keyboard search.
            m_firstLevelList = m_currentPlainFolder;
        }

        /// <summary>
        /// Wraps each top entry of the model manager's tree in a BrowsableDefaultGroup with no
        /// parent, and makes them the new first level.
        /// </summary>
        public void SwitchToRFTree()
        {
            if (!GetModelManager()) return;

            var lists = m_model3DManager.m_RFElementarySystemTree;
            m_currentFolder = null;

            m_currentPlainFolder = new List<IBrowsableItem>();
            
            foreach (var item in lists)
            {
                m_currentPlainFolder.Add(new BrowsableDefaultGroup(item, null));
            }
                    
            m_searchWheelBehaviour.SetWheelLists(m_currentFolder, m_currentPlainFolder, true);
            m_firstLevelList = m_currentPlainFolder;
        }
        
        /// <summary>
        /// Same as SwitchToRFTree, over the room manager's floor and room tree.
        /// </summary>
        public void SwitchToFloorPremiseTree()
        {
            if(!GetRoomManager()) return;

            var lists = m_roomManager.m_floorsRoomsTree;
            m_currentFolder = null;

            m_currentPlainFolder = new List<IBrowsableItem>();
            
            foreach (var item in lists)
            {
                m_currentPlainFolder.Add(new BrowsableDefaultGroup(item, null));
            }
                    
            m_searchWheelBehaviour.SetWheelLists(m_currentFolder, m_currentPlainFolder, true);
            m_firstLevelList = m_currentPlainFolder;

        }

        /// <summary>
        /// Teleport the player to the highlighted object
        /// </summary>
        public void TeleportToHighlightedObject()
        {

            // Uses the item currently shown by the wheel behaviour. Holders get no teleport, and
            // groups get one only when group teleport is allowed.
            switch (m_searchWheelBehaviour.CurrentShownItem)
            {
                case BrowsableGroupHolder:
                    break;
                case Browsable3dItem browsable3dItem:
                    TeleportToSingleItem(browsable3dItem);
                    break;
                case BrowsableGroup3dItem browsableGroup3dItem when m_allowTeleportationOnGroup:
                    TeleportToGroupItem(browsableGroup3dItem);
                    break;
                default:
                    break;
            }


            // A teleport counts as one wheel use per entry, so the following exit does not count
            // it again.
            if (m_hasEnteredButNotExited)
            {
                m_hasEnteredButNotExited = false;
                LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.Wheel);
            }
        }

        private void TeleportToSingleItem(Browsable3dItem item3d)
        {
            var currentDisplayedGo = item3d.WorldRepresentation;

            Vector3 finalPos;
            Vector3 pointToLookAt;
            Bounds boundsPoi;
            
            // With a world object, the target comes from its renderer bounds with a padding of
            // 1.5. Without a renderer, the teleport is abandoned.
            if (currentDisplayedGo)
            {
                var meshRenderer = currentDisplayedGo.GetComponent<Renderer>();
                const float goalPaddingProcent = 1.5f;

                if (meshRenderer)
                {
                    var initialBound = meshRenderer.bounds;
                    var center = initialBound.center;
                    var extents = initialBound.extents;

                    var currentDisplayedGoBounds = initialBound;
                    
                    var proposedPosition =
                        Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(
                            currentDisplayedGoBounds, center, goalPaddingProcent);

                    finalPos = proposedPosition;
                    pointToLookAt = center;
                    boundsPoi = currentDisplayedGoBounds;
                }
                else
                {
                    Debug.LogError(
                        "SearchWheelManager :: Trying to teleport to displayed gameObject but no Renderer attached to it");
                    return;
                }
            }
            else
            {
                // Without a world object, the item's stored bounding box is used with the default
                // padding, where its model is shown: moved by the project's origin, as
                // VsImportItem.ApplyOriginShift moves every model but the user's.
                var boundingBox = item3d.GetBoundingBox().ToBounds();
                if ((item3d.BrowsableParent as BrowsableGroup3dItem)?.VsImportItem?.ItemDataType != VsImportItem.VSItemDataType.User)
                    boundingBox.center += GlobalManager.ProjectOrigin;
                var globalCenter = boundingBox.center;

                finalPos = Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(boundingBox, globalCenter);
                pointToLookAt = globalCenter;
                boundsPoi = boundingBox;
            }

            // The app state comes from the world object's Model3DInfo import item. Without one,
            // the state with value 1 is used.
            var model3dInfo =
                currentDisplayedGo == null ? null : currentDisplayedGo.GetComponent<Model3DInfo>();
            var appState =
                (AppState.PossibleStates) (model3dInfo ? (int) model3dInfo.ImportItem.AppState : 1);

            // In desktop mode the anchorage is released before the player moves.
            if (!VSPlayer.Instance.IsVRMode() && m_desktopAnchorage)
            {
                m_desktopAnchorage.ReleaseAnchorage();
                
            }
            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(finalPos, pointToLookAt,
                currentDisplayedGo, item3d.BrowsableName,
                appState);
        }

        /// <summary>
        /// The bounds come from m_encapsulationBounds, so they describe whatever was last displayed
        /// in the miniature. Without that accumulator, nothing happens.
        /// </summary>
        private void TeleportToGroupItem(BrowsableGroup3dItem group3dItem)
        {
            if (!m_allowTeleportationOnGroup)
            {
                return;
            }

            if (!m_encapsulationBounds)
            {
                Debug.LogError("[DEBUG WHEEL MANAGER] no current encapsulation bounds found");
                return;
            }

            var realBounds = m_encapsulationBounds.GetWorldBounds();
            var realGlobalCenter = realBounds.center;
            var realExtents = realBounds.extents;

            // The player faces the center of the real bounds, and the group's world objects are
            // passed to the teleport along with its name and app state.
            var finalPos = Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(realBounds, realGlobalCenter);

            var pointToLookAt = realGlobalCenter;
            var goalGroup = group3dItem.GroupItem;

            if (!VSPlayer.Instance.IsVRMode() && m_desktopAnchorage)
            {
                m_desktopAnchorage.ReleaseAnchorage();
                
            }


            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(finalPos, pointToLookAt, 
                group3dItem.VsImportItem.GetGameObjectsForGroup(goalGroup), group3dItem.BrowsableName,
                group3dItem.VsImportItem.AppState);
        }

        /// <summary>
        /// Does nothing without a plan camera. Only single models are focused, and only when
        /// m_centerModelOnPlan is set. Groups log a warning, and other items are ignored.
        /// </summary>
        private void CenterKeyPlanCameraOnTheObject(IBrowsableItem item)
        {
            if (!m_orthoPlanCamera)
            {
                return;
            }
            
            switch (item)
            {
                case BrowsableGroupHolder:
                    break;
                case Browsable3dItem browsable3dItem:
                    if (m_centerModelOnPlan)
                    {
                        m_orthoPlanCamera.FocusOnObject(browsable3dItem.WorldRepresentation);
                    }

                    break;
                case BrowsableGroup3dItem browsableGroup3dItem:
                    Debug.LogWarningFormat("[SearchWheelManager] Trying to center keyPlan Camera on group {0}, but it is not yet available.", browsableGroup3dItem.BrowsableName);
                    break;
                case BrowsableFile:
                case BrowsableFolder:
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Both managers must resolve, and then the floor's plan is loaded into the AnchorPlan when
        /// one is present.
        /// </summary>
        private void DisplayPlanBasedOnProjectFloor(ProjectFloor projectFloor)
        {
            if (!GetRoomManager() || !GetTourManager())
            {
                Debug.LogError("[NEW WHEEL] Couldn't find the roomManager or the tourManager. Unable to display the plan.");
                return;
            }

            if (m_anchorPlan)
            {
                m_anchorPlan.ChangePlanFully(projectFloor, true);
            }
            
        }

        /// <summary>
        /// Returns null for every item if the unknown sprite is not set. Otherwise it picks by
        /// runtime type, and the first matching arm wins.
        /// </summary>
        public Sprite GetSpriteAccordingToBrowsableType(IBrowsableItem item)
        {
            if (!m_unknownItemSprite)
            {
                Debug.LogError("WheelManager :: Setting sprite :: unknown sprite is not referenced. Please check all sprites' references");
                return null;
            }
            return item switch
            {
                Browsable3dItem => m_item3dSprite,
                BrowsableFile => m_fileSprite,
                BrowsableFolder => m_folderSprite,
                BrowsableGroupHolder or BrowsableDefaultGroup or BrowsableGroup3dItem => m_groupItem3dSprite,
                _ => m_unknownItemSprite
            };
        }

        /// <summary>
        /// Drops plan focus when m_centerModelOnPlan is set, removes the plan outline, then unlocks
        /// and forgets the tinted real objects.
        /// </summary>
        private void LoseFocusOnModel()
        {
            if (m_centerModelOnPlan)
            {
                m_orthoPlanCamera.LoseFocusOnObject();
            }
            
            if (m_outlineOnPlanBehaviour)
            {
                m_outlineOnPlanBehaviour.DestroyOutline();
            }
            
            UnHighlight();
        }

        /// <summary>
        /// SendMessage calls LockingHovered on each component of each object that defines it.
        /// DontRequireReceiver lets objects without one pass silently. Destroyed objects are
        /// skipped.
        /// </summary>
        private void Highlight()
        {
            if (m_highlightedObjects is not null && m_highlightedObjects.Count > 0)
            {
                foreach (var goToHighlight in m_highlightedObjects)
                {
                    if (goToHighlight)
                    {
                        goToHighlight.SendMessage("LockingHovered", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks and then clears, so after each call no real objects are tracked.
        /// </summary>
        private void UnHighlight()
        {
            if (m_highlightedObjects is not null && m_highlightedObjects.Count > 0)
            {
                foreach (var goToHighlight in m_highlightedObjects)
                {
                    if (goToHighlight)
                    {
                        goToHighlight.SendMessage("UnlockingHovered", SendMessageOptions.DontRequireReceiver);
                    }
                }

                m_highlightedObjects.Clear();
            }
        }
        
        /// <summary>
        /// Drops plan focus only, and only when a plan camera exists and m_centerModelOnPlan is
        /// set.
        /// </summary>
        public void LoseFocusOnObject()
        {
            if (!m_orthoPlanCamera)
            {
                return;
            }
            if (m_centerModelOnPlan)
            {
                m_orthoPlanCamera.LoseFocusOnObject();
            }
        }



        /// <summary>
        /// Expects at most one group. More than one logs an error, but the whole list is still
        /// passed to TryToRemove on each first-level BrowsableGroup3dItem.
        /// </summary>
        public void Remove(List<RvDEItemGroup> groupsToRemove)
        {
            if (groupsToRemove.Count > 1)
            {
                Debug.LogError(" [Remove()] Should not be greater than 1");
            }

            foreach (var item in m_firstLevelList)
            {
                if (item is BrowsableGroup3dItem browsableGroup3dItem)
                {
                    browsableGroup3dItem.TryToRemove(groupsToRemove);
                }
            }
        }




        /// <summary>
        /// When the locale changes, relocalizes the first Text found in each wheel panel, starting
        /// from its current text. Panels without a Text are skipped.
        /// </summary>
        private void EventWheelSelectedLocaleChanged(UnityEngine.Localization.Locale loc)
        {
            foreach (var go in m_searchWheelBehaviour.GetAllPanels())
            {
                var text = go.GetComponentInChildren<Text>();
                if (text != null)
                {
                    LocalizationUtil.DoLocalizationOfWheelDefaultTexts(text.text, text);
                }
            }
        }
    }
}
