/*
 * Builds its subsystem managers in the constructor and, as a scene-wide singleton, drives the ones
 * that register through Unity's lifecycle. Awake reads the launch settings and clears activation
 * flags using the launch mask. In the editor those settings come from a per-developer JSON project
 * list; in a build they come from launch.settings, found through a -c argument or the application
 * folder. Awake then initializes the light managers and hooks GlobalInitialization to the license
 * scene unload so the heavy managers start later. Once PostInitialize has awaited the session,
 * room, tour and 3D init tasks, EventAppInitialized fires once and m_isInitialized lets Update and
 * FixedUpdate forward to initialized managers. Other helpers cover project paths and bounds,
 * camera lookup, coroutines, main-thread dispatch and a loading screen filled from the project's
 * site structure.
 */
using Script.Formation.Data;
using Script.Interaction.InteractiveSystem;
using Script.Interaction.SelectionSystem;
using Script.Library3d;
using Script.My4D;
using Script.Pov;
using Script.Pov.IO;
using Script.PointCloudDisplay;
using Script.UserMovement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Editor;
using Script.Dosimetry;
using Script.General;
using Script.General.Project;
using Script.IHM;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using Script.Tools.Import;
using Script.Util;
using Script.ViSuAPI;
using Script.VSLevelDesign;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using VS.Util;
using WebSocketSharp;

namespace Script.General.Managers // Script.General.Managers
{
    /// <summary>
    /// ExecuteAlways makes Awake, Update and OnGUI run in edit mode as well as play mode.
    /// RequireComponent makes Unity add the three components; Awake and the ScoringDebugBehavior
    /// property fetch two of them with GetComponent and expect them to be present.
    /// </summary>
    [Serializable]
    [ExecuteAlways]
    [RequireComponent(typeof(ScoringDebugBehavior))]
    [RequireComponent(typeof(PovRenderingLoop))]
    [RequireComponent(typeof(PCParamWindow))]
    public class GlobalManager : MonoBehaviour // Script.General.Managers.GlobalManager
    {
        
        
        /// <summary>
        /// Invoked once at the end of GlobalInitialization and then set to null, so only handlers
        /// subscribed before that point ever run; anything added later is never called.
        /// </summary>
        public UnityAction EventAppInitialized;

        public UnityAction PreAppInitialized;
        /// <summary>
        /// Last file explorer window open status
        /// </summary>
        public static event Action OnLockChange;

    
        /// <summary>
        /// Returned by GetResources. Awake calls CheckConsistency on it and only logs an error when
        /// that fails, so startup goes on with missing resources.
        /// </summary>
        [HeaderAttribute("Global prefabs for application")] [SerializeField]
        private GlobalResources Resources; //Global prefabs for application

        [SerializeField] private ImportMenuBehaviour m_importImageBehaviour = null;
        [SerializeField] private GameObject m_ihmButtonMenu = null;
        /// <summary>
        /// Shown and given localized text by ExecuteNoDesktopLicense, and removed by
        /// DestroyPrefabNonDesktopLicense.
        /// </summary>
        [SerializeField] private GameObject m_loadingImageNoDesktopLicense = null;

        [SerializeField] private Button m_toggle3dUiButton = null;

        /// <summary>
        /// Obtained in Awake. Update drains its queue every frame, even before initialization
        /// completes, and OnDestroy destroys it.
        /// </summary>
        protected NotificationManager NotificationManager;
        /// <summary>
        /// Set true only at the very end of GlobalInitialization. Until then Update and FixedUpdate
        /// return early and no manager receives Update or FixedUpdate calls.
        /// </summary>
        [SerializeField] private bool m_isInitialized = false;
        /// <summary>
        /// Starts as the default Bounds (zero center, zero size). AddBoundsToProjectBox treats that
        /// exact value as "nothing added yet".
        /// </summary>
        private Bounds m_projectBounds;


        public UnityAction<Library3dPartageVignette, bool> RefreshVignette;

        /// <summary>
        /// Folder searched first for launch.settings in a build. ReadAndFillData fills it from the
        /// value after a -c command-line argument.
        /// </summary>
        [SerializeField] private string m_overrideConfPath;
        public string OverrideConfPath { get { return m_overrideConfPath; } set { m_overrideConfPath = value; } }

        /// <summary>
        /// Captured in Start and used by ExecuteOnMainThread to post work back to Unity's thread,
        /// so it is only set once Start has run.
        /// </summary>
        private SynchronizationContext unityContext;

        [SerializeField] private Camera m_virtualCamera;
        [SerializeField] private GameObject m_editorCameraFollower;
        
        /// <summary>
        /// Set by ProjectStruct.CurrentProjectEdition. Cleared by SmallButton, and by SaveData when
        /// the current project is found in the list.
        /// </summary>
        static bool s_unsavedChanges = false;

        /// <summary>
        /// Editor project list read from the developer JSON by FillDataFromJSONfile. UpdateData
        /// overwrites the entry at m_choice.
        /// </summary>
        protected List<ProjectStruct> ProjectsList;
        protected ValueDropdownList<ProjectStruct> ProjectSelectorList;

        /// <summary>
        /// Project selected in the editor JSON; shared by every GlobalManager and by ProjectStruct
        /// through the static field.
        /// </summary>
        protected static ProjectStruct s_currentProject;


        //Bool Active modules
        [SerializeField] protected bool m_locatorActivated;

        /// <summary>
        /// Inspector activation flags. FillDataFromProject can only clear the point cloud, 4D,
        /// locator and room flags from the launch mask, never set them; Awake and
        /// GlobalInitialization read all of these flags to decide which managers to initialize.
        /// </summary>
        [SerializeField] protected bool m_pointCloudActivated;
        /// <summary>
        /// The clash manager is initialized only when both this flag and m_pointCloudActivated are
        /// true, and the clash button color follows the same rule.
        /// </summary>
        [SerializeField] protected bool m_clashesActivated;
        //Manager3D
        [SerializeField] protected bool m_manager3DActivated;
        [SerializeField] protected bool m_roomManagerActivated;
        [SerializeField] protected bool m_manager4DActivated;
        //SessionManager
        [SerializeField] protected bool m_sessionManagerActivated;
        [SerializeField] protected bool m_interactiveManagerActivated;
        [SerializeField] protected bool m_displayManagerActivated;
        [SerializeField] protected bool m_learningManagerActivated;
        [SerializeField] protected bool m_fileLoaderManagerActivated;
        [SerializeField] protected bool m_levelDesignManagerActivated;
        [SerializeField] protected bool m_library3dManagerActivated;

        //Dosimetry Module Management
        [SerializeField] protected bool m_dosimetryModuleManagerActivated;
        [SerializeField] protected bool m_vignetteGestionManagerActivated;
        [SerializeField] protected bool m_powerWallManagerActivated;
        /// <summary>
        /// Its enum member name forms the editor JSON file name, as
        /// Assets/Editor/&lt;name&gt;.json, in FillDataFromJSONfile and SaveData.
        /// </summary>
        [SerializeField] protected Developpers m_developer;

        /// <summary>
        /// Built by GatherLaunchOptions in ReadAndFillData. Its activation mask and project folder
        /// feed FillDataFromProject.
        /// </summary>
        private LaunchOptions m_launchOptions;

        /// <summary>
        /// Null until FillDataFromProject runs. LoadedProjectPaths, GetRelativePathToProject and
        /// GetAbsolutePathFromProject all fall back to a harmless result while it is null.
        /// </summary>
        public ProjectReader ProjectReader;
        public MoveManager MovementsManager;
        public ConfigurationManager ConfigManager;
        public UserManager UserManager;
        public TourManager TourManager;
        public Model3DManager Manager3D;
        public PointCloudManager PointcloudManager;
        /// <summary>
        /// Assigned only in the constructor and reached elsewhere only through the registered
        /// manager list.
        /// </summary>
        private readonly ClashManager ClashManager;
        public RoomManager RoomManager;
        public Manager4D Manager4D;
        public SessionManager SessionManager;
        public InteractivityManager InteractivityManager;
        [SerializeField] public DisplayManager DisplayManager;
        public LearningManager LearningManager;
        public DataConsistancyManager DataConsistanceManager;
        public PhotonNetworkManager PhotonNetworkManager;
        public FileLoaderManager FileLoaderManager;
        public IHMManager IHMManager;
        public AvatarManager AvatarManager;
        public Library3dManager Library3dManager;
        public LevelDesignManager LevelDesignManager;
        public APIManager APIManager;
        public PowerWallManager PowerWallManager;
        public FormationManager FormationManager;
        public DosimetryModuleManager DosimetryModuleManager;
        public VignetteGestionManager VignetteGestionManager;
        public MultiScreenManager MultiScreenManager;
        /// <summary>
        /// Forwards to the segmentation manager's own static Instance instead of a manager built in
        /// the constructor.
        /// </summary>
        public Script.Segmentation.SegmentationManager SegmentationManager => Script.Segmentation.SegmentationManager.Instance;

        /// <summary>
        /// GetCamera returns a camera only for Player and VirtualCamera; SceneCamera and Editor
        /// reach its default branch and get null.
        /// </summary>
        public enum CameraType
        {
            Player,
            VirtualCamera,
            SceneCamera,
            Editor
        }

        /// <summary>
        /// Initialize the needed Gameobject via Find
        /// </summary>
        [field: NonSerialized] public GameObject PointCloudMainGo { get; private set; }
        /// <summary>
        /// Like PointCloudMainGo, each of these is looked up by a fixed hierarchy path in Awake.
        /// GameObject.Find only returns active objects, so each stays null when its object is
        /// missing or inactive at that moment.
        /// </summary>
        [field: NonSerialized] public GameObject ModelMainGo { get; private set; }
        [field: NonSerialized] public GameObject FormationMainGo { get; private set; }
        [field: NonSerialized] public GameObject FloorMainGo { get; private set; }
        [field: NonSerialized] public GameObject RoomMainGo { get; private set; }
        [field: NonSerialized] public GameObject PanoMainGo { get; private set; }
        [field: NonSerialized] public GameObject DosimetryMainGo { get; private set; }

        public GameObject GetIHMButtonMenu()
        {
            return m_ihmButtonMenu;
        }
        /// <summary>
        /// Looked up in Awake under "Data/Stations On Keyplan", and null when that object is absent
        /// or inactive.
        /// </summary>
        [field: NonSerialized] public GameObject PanoOnKeyPlanMainGo { get; private set; }

        #region Color from managers

        /// <summary>
        /// Function to get the 3dui button color
        /// </summary>
        /// <returns></returns>
        private Color GetLocatorButtonColor() { return GetButtonColor(m_locatorActivated); }

        /// <summary>
        /// Function to get the pointcloud button color
        /// </summary>
        /// <returns></returns>
        private Color GetPointcloudButtonColor() { return GetButtonColor(m_pointCloudActivated); }

        /// <summary>
        /// Function to get the clash button color
        /// </summary>
        /// <returns></returns>
        private Color GetClashButtonColor() { return GetButtonColor(m_pointCloudActivated && m_clashesActivated); }

        /// <summary>
        /// Function to get the 3D manager button color
        /// </summary>
        /// <returns></returns>
        private Color Get3DManagerButtonColor() { return GetButtonColor(m_manager3DActivated); }

        /// <summary>
        /// Function to get the Room manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetRoomManagerButtonColor() { return GetButtonColor(m_roomManagerActivated); }

        /// <summary>
        /// Function to get the session manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetSessionManagerButtonColor() { return GetButtonColor(m_sessionManagerActivated); }

        /// <summary>
        /// Function to get the 4D manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetManager4DButtonColor() { return GetButtonColor(m_manager4DActivated); }

        /// <summary>
        /// Function to get the display manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetDisplayManagerButtonColor() { return GetButtonColor(m_displayManagerActivated); }

        /// <summary>
        /// Function to get the interactive manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetInteractiveManagerButtonColor() { return GetButtonColor(m_interactiveManagerActivated); }

        /// <summary>
        /// Same pattern as the documented helpers above: each passes its activation flag to
        /// GetButtonColor.
        /// </summary>
        private Color GetLearningManagerButtonColor() { return GetButtonColor(m_learningManagerActivated); }
        private Color GetFileLoaderButtonColor() { return GetButtonColor(m_fileLoaderManagerActivated); }
        private Color GetLevelDesignManagerButtonColor() { return GetButtonColor(m_levelDesignManagerActivated); }

        /// <summary>
        /// Function to get the dosimetry manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetDosimetryModuleManagerButtonColor() { return GetButtonColor(m_dosimetryModuleManagerActivated); }

        /// <summary>
        /// Function to get the 3D manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetLibrary3dButtonColor() { return GetButtonColor(m_library3dManagerActivated); }
        
        /// <summary>
        /// Function to get the Vignette manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetVignetteGestionManagerButtonColor() { return GetButtonColor(m_vignetteGestionManagerActivated); }

        /// <summary>
        /// Function to get the PowerWall manager button color
        /// </summary>
        /// <returns></returns>
        private Color GetPowerWallManagerButtonColor() { return GetButtonColor(m_powerWallManagerActivated); }
        
        
        public Button Get3dUiButton()
        {
            return m_toggle3dUiButton;
        }

        /// <summary>
        /// Function to compare a bool and return either green or red
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private static Color GetButtonColor(bool status)
        {
            // Green when the flag is on; any false flag yields red.
            if (status) return Color.green;

            return Color.red;
        }

        #endregion

        //projects

        private Dictionary<ProjectReader.ProjectFileNames, List<ProjectReader.ProjectFileInfo>>
            LoadedProjectPaths
            => ProjectReader?.Paths ?? new Dictionary<ProjectReader.ProjectFileNames, List<ProjectReader.ProjectFileInfo>>();

        /// <summary> Little button to trigger Update and Save the value in json. To keep the info after exiting playmode. </summary>
        private void SmallButton()
        {
            // The flag is cleared first. UpdateData then copies the edited current project back
            // into ProjectsList at m_choice, and SaveData writes the JSON, so the choice survives
            // leaving play mode.
            s_unsavedChanges = false;
            UpdateData();
            SaveData();
        }

        /// <summary> Find a specific type of manager in the instantiated managers' list.</summary>
        ///<typeparam name="T">Type of the manager</typeparam>
        /// <returns>The manager if found otherwise null</returns>
        public T Get<T>() where T : VSGenericManager
        {
            // The `is T` test also matches subclasses of T, and the list keeps registration order,
            // so the result depends on the order managers were passed to Register.
            List<T> managers = Instance.m_listOfInstantiatedManagers
                .FindAll(man => man is T)
                .Select(man => man as T)
                .ToList();
            // No match: a warning is logged and null is returned, so callers have to handle a null
            // manager.
            if (managers.Count == 0) {
                Debug.LogWarning("no manager was instantiated of given type : T. returning null");
                return null;
            }

            // With several matches, the first one registered wins; the others can only be reached
            // through a different type argument.
            if (managers.Count > 1)
                Debug.LogWarning($"there are {managers.Count} managers of the type asked : {nameof(T)}. returning the first");

            return managers[0];
        }

        /// <summary>
        /// Param avancé de l'appli
        /// </summary>
        [field: NonSerialized, OdinSerialize]
        public EnvironmentControllerBehaviour EnvironmentController { get; private set; }
        /// <summary>
        /// Configuration de l'éclairage de la scène
        /// </summary>
        [SerializeField]
        private DayCycle.WorldLightingOptimizator m_lightingOptimizator;

        /// <summary>
        /// Getter de l'optimisateur de l'éclairage pour la scène courrante
        /// </summary>
        public DayCycle.WorldLightingOptimizator LightingOptimizator => m_lightingOptimizator;

        /// <summary>
        /// GlobalManager instance accessible from anywhere
        /// </summary>
        public static GlobalManager Instance
        {
            get
            {
                // Fast path with no lock once the instance is known. Awake also sets _instance
                // directly, so after Awake no scene search happens.
                if (_instance == null)
                {
                    // Checked again under the lock so two threads cannot both search. Off the main
                    // thread FindObjectOfType is not called, since Unity scene APIs are limited to
                    // that thread, and the getter returns null until the instance has been set.
                    lock (padlock)
                    {
                        // if executed on main thread, else return null
                        if (_instance == null && IsMainThread())
                            _instance = FindObjectOfType<GlobalManager>();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Lock object that serializes the lazy lookup in Instance.
        /// </summary>
        protected static readonly object padlock = new object();
        protected static GlobalManager _instance;


        // Some variable for scoring calcul
        [SerializeField] public bool m_collisionWithoutCalculation = true;
        /// <summary>
        /// Scoring tuning values, public for other code to read. The numbers shown are defaults
        /// that any inspector value replaces.
        /// </summary>
        [SerializeField] public float DepthCoef = 2f;
        [SerializeField] public float DistCoef = 2f;
        [SerializeField] public float ForwardCoef = 1.0f;


        /// <summary>
        /// More scoring limits, read outside this class and set in the inspector.
        /// </summary>
        [SerializeField] public float DistMaxAcceptable = 0.5f;
        [SerializeField] public float DepthLimit = 26f;
        [SerializeField] public float MaxAngleInDeg = 50f;
        [SerializeField] public float SphereRadius = 4f;


        [SerializeField] public float SphereCoef = 1.0f;
        [SerializeField] public float MinScoring = 0.45f;

        /// <summary>
        /// Frame-count and resolution-fraction settings for scoring, plus the point cloud LOD
        /// parameter below; this class only stores them.
        /// </summary>
        [SerializeField] public float PercentageScreenResForScoring = 0.1f;
        [SerializeField] public int MaxTimeInGraceVisible = 60;
        [SerializeField] public int MaxTimeInGraceHidden = 60;


        [SerializeField] public float PointCloudLodParameter = 0.1f;

        // Reference to the state of the application ( state pattern)
        private AppState.PossibleStates m_state = AppState.PossibleStates.WHITE_ROOM;

        /// <summary>
        /// Liste of all instantiated manager in OnAwake
        /// </summary>
        private List<VSGenericManager> m_listOfInstantiatedManagers = new List<VSGenericManager>();

        /// <summary>
        /// Records the constructing thread as the main thread and then creates every manager with a
        /// reference back to this object. The lifecycle loops only see managers that have been
        /// added through Register.
        /// </summary>
        protected GlobalManager() : base()
        {
            // The ID that IsMainThread and the Instance getter compare against.
            MainThreadID = Thread.CurrentThread.ManagedThreadId;
            
            PhotonNetworkManager = new PhotonNetworkManager(this);
            MovementsManager = new MoveManager(this);
            UserManager = new UserManager(this);
            DisplayManager = new DisplayManager(this);
            TourManager = new TourManager(this);
            SessionManager = new SessionManager(this);
            ConfigManager = new ConfigurationManager(this);
            RoomManager = new RoomManager(this);
            Manager3D = new Model3DManager(this);
            Manager4D = new Manager4D(this);
            PointcloudManager = new PointCloudManager(this);
            ClashManager = new ClashManager(this);
            InteractivityManager = new InteractivityManager(this);
            LearningManager = new LearningManager(this);
            DataConsistanceManager = new DataConsistancyManager(this);
            FileLoaderManager = new FileLoaderManager(this);
            AvatarManager = new AvatarManager(this);
            IHMManager = new IHMManager(this);
            Library3dManager = new Library3dManager(this);
            DosimetryModuleManager = new DosimetryModuleManager(this);
            VignetteGestionManager = new VignetteGestionManager(this);
            LevelDesignManager = new LevelDesignManager(this);
            APIManager = new APIManager(this);
            PowerWallManager = new PowerWallManager(this);
            FormationManager = new FormationManager(this);
            MultiScreenManager = new MultiScreenManager(this);
        }

        public Material DefaultHomeSkybox;

        #region ThreadRelated

        /// <summary>
        /// Thread ID of the main unity thread (used in GlobalManager Singleton)
        /// </summary>
        [field: NonSerialized]
        public static int? MainThreadID { get; private set; }

        /// <summary>
        /// Quick check if we are executing on the Main thread
        /// </summary>
        /// <returns>True if executed on main thread</returns>
        public static bool IsMainThread()
        {
            // Stays false while MainThreadID is still null, because comparing an int with a null
            // int? yields false.
            return Thread.CurrentThread.ManagedThreadId == MainThreadID;
        }

        #endregion

        /// <summary>
        /// States pattern : update correctly the state of the application and recall activate function of children states
        /// </summary>
        private void ChangeAppState()
        {
            // Passes the stored state, which defaults to WHITE_ROOM, to AppState so the
            // application mode matches it.
            AppState.SetApplicationMode(m_state);
        }

        private void UpdateData()
        {
            // Requires ProjectsList to be loaded and m_choice to be a valid index; the dropdown is
            // then rebuilt so its labels reflect the edited entry.
            ProjectsList[m_choice] = s_currentProject;
            ProjectSelectorList = TransformToValueDropdownItems(ProjectsList);
        }

        #region LaunchOptions

        public string[] AlternativeArguments;
        public string AlternativeAppPath;
        public bool OverrideArguments;
        public bool OverrideAppPath;

        private string[] GetCommandLineArgs()
        {
            // In the editor there is no real command line. The inspector's AlternativeArguments
            // are used only when OverrideArguments is set; otherwise an empty array is returned so
            // the argument scan finds nothing.
            if (Application.isEditor) {
                if (OverrideArguments) {
                    return AlternativeArguments;
                }

                return Array.Empty<string>();
            }

            // Environment.GetCommandLineArgs puts the executable path first. The sub-array keeps
            // only the entries after it, e.g. ["App.exe","-c","X"] becomes ["-c","X"].
            string[] args = Environment.GetCommandLineArgs();
            string delim = ", ";
            string[] extractedArgs = args.SubArray(1, args.Length - 1);
            Debug.Log("[DEBUG] full args are [" + string.Join(delim, args) + "]. returning [" + string.Join(delim, extractedArgs) + "]");
            return extractedArgs;
        }

        /// <summary>
        /// Works out where launch.settings lives, builds LaunchOptions from it, and applies the
        /// project data only when those options accept the arguments. Awake wraps this call in a
        /// try, so any exception here leaves the inspector flags unmasked and ProjectReader null.
        /// </summary>
        private void ReadAndFillData()
        {
            var args = GetCommandLineArgs();

            bool isDebug = Application.isEditor;
            var applicationPath = ApplicationDirectory(isDebug);
            const string path = "launch.settings";

            FileInfo  projectPath = null;
            
            if (isDebug)
            {
                Debug.Log("[Project] Reading s_developer's data...");
                // In the editor Application.dataPath is the Assets folder, so the developer
                // template Assets/Templates/launch.settings is read instead of any command-line
                // path.
                projectPath = new FileInfo(Path.Combine(Application.dataPath, "Templates", path));
            }
            else
            {
                // Looks for the first "-c" that has a value after it. The i < Length - 1 bound
                // skips a trailing "-c" with no value, and break stops at the first match, so
                // ["-c","A","-c","B"] uses A.
                if (!args.IsNullOrEmpty()) {
                    for (int i = 0; i < args.Length; i++) {
                        if (args[i] == "-c" && i < args.Length - 1) {
                            OverrideConfPath = FileUtil.ExtractNetworkPath(args[i + 1]);
                            break;
                        }
                    }
                }

                // An override folder is tried first. If its launch.settings does not exist, or
                // building the path throws, the application folder's copy is used.
                if (!OverrideConfPath.IsNullOrEmpty())
                {
                    try {
                        projectPath = new FileInfo(Path.Combine(OverrideConfPath, path));
                        if (!projectPath.Exists) {
                            Debug.Log("[Project] Reading runtime project data...");
                            projectPath = new FileInfo(Path.Combine(applicationPath.FullName, path));
                        }
                    }
                    catch (Exception e) {
                        Console.WriteLine(e);
                        projectPath = new FileInfo(Path.Combine(applicationPath.FullName, path));
                    }
                }
                else
                {
                    projectPath = new FileInfo(Path.Combine(applicationPath.FullName, path));
                }
            }

            // In the editor GatherLaunchOptions also fills these options from the developer JSON,
            // which sets PathToProject to the selected project.
            m_launchOptions = GatherLaunchOptions(projectPath, isDebug);


            // This call may replace s_currentProject through ref. Only when it returns true are
            // the activation flags masked and ProjectReader created; both other branches just log.
            if (m_launchOptions.UpdateLaunchOptionsWithArgs(applicationPath, args, ref s_currentProject)) {
                FillDataFromProject(m_launchOptions.Project);
            }
            else if (m_launchOptions.Project is {Exists: true}) {
                DebugUtil.Log(LogType.Log, $"[GlobalManager] ReadProject : app could not gather it's launch options but project path exists.");
            }
            else {
                DebugUtil.Log(LogType.Warning, $"[GlobalManager] ReadProject : app could not gather it's launch options as expected because launch files doesn't exists.");
            }
        }

        /// <summary>
        /// Return the path of the running application
        /// </summary>
        /// <param name="isDebug"></param>
        /// <returns></returns>
        private DirectoryInfo ApplicationDirectory(bool isDebug)
        {
            string path = null;
            // In a build, Application.dataPath is the data folder beside the executable, and its
            // parent is the application folder.
            if (!isDebug) return new DirectoryInfo(Application.dataPath).Parent;

            // Without OverrideAppPath this is the process working directory. A path that starts
            // with exactly one slash or backslash gets an extra backslash, e.g. "\srv\app" becomes
            // "\\srv\app", while "\\srv\app" and "C:\app" stay as they are.
            path = OverrideAppPath ? AlternativeAppPath : Path.GetFullPath(".");
            if (path[0] == '/' || path[0] == '\\') {
                if (path[1] != '/' && path[1] != '\\') {
                    Debug.Log("[DEBUG DATAPATH] datapath which needs correction is " + path);
                    path = "\\" + path;
                    Debug.Log("[DEBUG DATAPATH] corrected datapath is " + path);
                }
            }

            // File.GetAttributes throws when the path does not exist; inside ReadAndFillData that
            // exception is caught in Awake. A directory path is returned as is, and a file path
            // yields its containing folder.
            var attr = File.GetAttributes(path);
            if (attr.HasFlag(FileAttributes.Directory)) {
                return new DirectoryInfo(path);
            }

            return new FileInfo(path).Directory;
        }

        private void FillDataFromProject(DirectoryInfo projectPath)
        {
            // Walks every ManagersFlags value and reads the launch mask for it. Any new enum
            // member must get a case here, or the default throws and ProjectReader is never
            // created.
            foreach (ManagersFlags flags in Enum.GetValues(typeof(ManagersFlags))) {
                ManagersActivationBitField ActivationMask = m_launchOptions.ManagersActivationMask;


                switch (flags) {
                    case ManagersFlags.PointCloudManager:
                        // The &= can only turn a flag off. Inspector true with mask false gives
                        // false; inspector false with mask true stays false.
                        m_pointCloudActivated &= ActivationMask.GetState(ManagersFlags.PointCloudManager);
                        break;
                    case ManagersFlags.Manager4D:
                        m_manager4DActivated &= ActivationMask.GetState(ManagersFlags.Manager4D);
                        break;
                    case ManagersFlags.TourManager:
                        m_locatorActivated &= ActivationMask.GetState(ManagersFlags.TourManager);
                        break;
                    case ManagersFlags.RoomManager:
                        m_roomManagerActivated &= ActivationMask.GetState(ManagersFlags.RoomManager);
                        break;
                    // The mask has no effect on these managers; their inspector flags, or none at
                    // all, decide whether they run.
                    case ManagersFlags.Manager3D:
                        break;
                    case ManagersFlags.SessionManager:
                        break;
                    case ManagersFlags.ClashManager:
                        break;
                    case ManagersFlags.LearningManager:
                        break;
                    case ManagersFlags.DisplayManager:
                        break;
                    case ManagersFlags.InteractivityManager:
                        break;
                    case ManagersFlags.PhotonNetworkManager:
                        break;
                    case ManagersFlags.AvatarManager:
                        break;
                    case ManagersFlags.Library3dManager:
                        break;
                    case ManagersFlags.DosimetryModuleManager:
                        break;
                    case ManagersFlags.VignetteGestionManager:
                        break;
                    case ManagersFlags.LevelDesignManager:
                        break;
                    case ManagersFlags.APIManager:
                        break;
                    case ManagersFlags.PowerWallManager:
                        break;
                    // The exception escapes to Awake's catch before the ProjectReader line runs.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Built last, after the flags are settled. From here on LoadedProjectPaths and the
            // path helpers use this project folder.
            ProjectReader = new ProjectReader(projectPath);
        }

        /// <summary>
        /// Fill in the blank of the program from the DEBUG Json file 
        /// m_choice == int that indicates the project we want to load
        /// </summary>
        /// <remarks>DEBUG ONLY - fill the fields of LaunchOptions but not update the LaunchOptions</remarks>
        protected virtual LaunchOptions FillDataFromJSONfile(LaunchOptions launchOptions = null)
        {
            // The path is relative to the process working directory, which in the editor is the
            // project folder, and the file name is the developer enum's member name.
            string path = "Assets/Editor/" + m_developer + ".json";
            ListData json = ReadJSON(path);

            Debug.Log("[Project] Reading is done. Filling up lists...");

            ProjectsList = json.Projects; //List From JSON

            ProjectSelectorList = TransformToValueDropdownItems(ProjectsList);
            // LastSelectedProject must be a valid index into Projects; otherwise the next line
            // throws and ReadAndFillData ends inside Awake's catch.
            m_choice = json.LastSelectedProject;
            s_currentProject = json.Projects[m_choice];

            Debug.Log("[Project + " + s_currentProject.ProjectName + "] Ready to load...");

            if (launchOptions != null)
            {
                // Points the launch options at the selected project. With a null argument only the
                // fields are filled and null is returned.
                launchOptions.PathToProject = s_currentProject.Path;
            }
            return launchOptions;
        }

        /// <summary> reads a JSON from path and returns it </summary>
        /// <param name="path">JSON file path with extension</param>
        protected virtual ListData ReadJSON(string path)
        {
            // Unity's JsonUtility maps the JSON onto ListData's public fields, including the
            // Projects list of ProjectStruct.
            return JsonUtility.FromJson<ListData>(File.ReadAllText(path));
        }

        protected virtual void SaveData()
        {
            string path = "Assets/Editor/" + m_developer + ".json";
            ListData json = new ListData();

            // IndexOf compares structs field by field (ProjectName and Path), so only an entry
            // that matches exactly updates m_choice and clears the unsaved flag; otherwise the
            // earlier choice is written.
            int idx = ProjectsList.IndexOf(s_currentProject);

            if (idx != -1) {
                m_choice = idx;
                s_unsavedChanges = false;
            }

            json.LastSelectedProject = m_choice;
            // Projects are written from the dropdown list, which TransformToValueDropdownItems
            // built from ProjectsList in the same order.
            for (int i = 0; i < ProjectSelectorList.Count; i++) {
                json.Projects.Add(ProjectSelectorList[i].Value);
            }

            SaveJSON(json, path);
        }

        /// <summary>
        /// Saves the imported documents and clears resource-pack files and timers before each
        /// registered manager's Quit, in registration order.
        /// </summary>
        void OnApplicationQuit()
        {
            SessionManager.SaveCurrentImportedDocsOnQuit();
            
            SessionManager.GetResPackFile().DestroyAllUsedLocFilesAndTimers();

            foreach (VSGenericManager man in m_listOfInstantiatedManagers)
            {
                man.Quit();
            }
        }

        /// <summary> A speedy small Save then Read for App Developer only </summary>
        protected virtual void SaveThenRead()
        {
            // Writes the JSON first, then runs the activation masking again and rebuilds
            // ProjectReader for the current project's folder.
            SaveData();

            FillDataFromProject(new DirectoryInfo(s_currentProject.Path));
        }

        protected virtual void SaveJSON(ListData json, string path)
        {
            // The second argument pretty-prints the JSON so the saved file stays readable.
            string fileToBuffer = JsonUtility.ToJson(json, true);

            File.WriteAllText(path, fileToBuffer);
        }

        protected static ValueDropdownList<ProjectStruct> TransformToValueDropdownItems(List<ProjectStruct> l)
        {
            ValueDropdownList<ProjectStruct> result = new ValueDropdownList<ProjectStruct>();
            foreach (ProjectStruct project in l)
                result.Add($"{project.ProjectName} --- {project.Path}", project);
            return result;
        }


        #endregion


        /// <summary> Simple enumeration to know who is using this source code. May be useless now.</summary>
        [Serializable]
        public enum Developpers
        {
            Boris,
            GH,
            PE,
            Bernard,
            Jeremie,
            Paul,
            Caroline,
            Romain,
            Herve,
            Hugo,
            Thomas
        } //Naming convention !

        /// <summary>
        /// Struct that holds the values we need in a structured way
        /// </summary>
        [Serializable]
        public struct ProjectStruct
        {
            public string ProjectName;
            public string Path;

            /// <summary>
            /// Only a null Path counts as invalid; an empty string still passes.
            /// </summary>
            public bool IsValid => Path != null;

            private void CurrentProjectEdition()
            {
                // Copies this struct's fields into the static current project and marks unsaved
                // changes, so SmallButton or SaveData have something to write.
                s_unsavedChanges = true;
                s_currentProject.ProjectName = ProjectName;
                s_currentProject.Path = Path;
            }
        }

        [Serializable]
        public class ListData
        {
            /// <summary>
            /// Index into Projects that FillDataFromJSONfile uses to pick the project to load.
            /// </summary>
            public int LastSelectedProject;
            public List<ProjectStruct> Projects = new List<ProjectStruct>();
        }

        /// <summary> The PovRenderingLoop manage the different Script encharge of drawing the PoV screens </summary>
        public PovRenderingLoop PovRenderLoop{ get; private set; }

        /// <summary>
        /// Flips the bilinear filter flag on the PovRenderPass of this object's PostProcessVolume
        /// profile. Calling it twice brings back the original value.
        /// </summary>
        public void ToggleBilinearProto()
        {
            PostProcessVolume postProcessVolume = Instance.GetComponent<PostProcessVolume>();
            PovRenderPass pass = postProcessVolume.profile.GetSetting<PovRenderPass>();
            pass.blFilter.value = !pass.blFilter.value;
        }

        /// <summary>
        /// True once either the point cloud manager or the tour manager reports itself initialized.
        /// </summary>
        public bool IsSomethingInitialized { get { return PointcloudManager.Initialized || TourManager.Initialized; } }

        public static Vector3 ProjectOrigin {
            get
            {
                // Falls back to Vector3.zero when there is no GlobalManager or no loaded project,
                // so callers always get a usable vector.
                if (Instance)
                {
                    ProjectRoot loadedProject = Instance.GetLoadedProject();
                    if (loadedProject)
                    {
                        return loadedProject.Origin;
                    }
                }

                return Vector3.zero;
            }
        }

        /// <summary>
        /// The Awake function of the global manager
        /// </summary>
        protected virtual async void Awake()
        {
            // Set before anything else so Instance works during the rest of Awake without a scene
            // search.
            _instance = this;
            
            // Without a license manager Awake stops here. Scene objects, launch data and light
            // managers are then never set up, GlobalInitialization is never hooked, and
            // m_isInitialized stays false.
            if (LicenseGlobalManager.Instance)
            {
                LicenseGlobalManager instance = LicenseGlobalManager.Instance;
                // Heavy initialization waits until the license scene unloads, which raises this
                // event.
                instance.OnLicenseSceneUnloaded += GlobalInitialization;
            }
            else
            {
                return;
            }

            PovRenderLoop = GetComponent<PovRenderingLoop>();
            
            // Stores whether this is the editor and whether it is playing in the static flag set,
            // before any manager reads them.
            InitializeApplicationState();
            
            EnvironmentController = FindObjectOfType<EnvironmentControllerBehaviour>();
            
            // Fixed hierarchy paths under "Data"; each property stays null when its object is
            // missing or inactive.
            PointCloudMainGo = GameObject.Find("Data/Pointcloud");
            ModelMainGo = GameObject.Find("Data/Maquette3D");
            FormationMainGo = GameObject.Find("Data/FormationItems");
            RoomMainGo = GameObject.Find("Data/Locaux");
            PanoMainGo = GameObject.Find("Data/Stations");
            PanoOnKeyPlanMainGo = GameObject.Find("Data/Stations On Keyplan");
            FloorMainGo = GameObject.Find("Data/Planchers");
            GameObject loadingGo = GameObject.Find("LoadingImage");
            if (loadingGo)
            {
                // IndexImageLoader depends on this reference, which is set only when a
                // LoadingImage object exists.
                LoadingRoomBehaviour = loadingGo.GetComponent<LoadingRoomBehaviour>();
            }

            DosimetryMainGo = GameObject.Find("Data/Dosimetry");

            if (!GetResources().CheckConsistency())
                Debug.LogError("Some resources missing ! (check previous)");


            // Failures while reading the launch data are only written to the console. Awake goes
            // on with the inspector flags as they were.
            try {
                ReadAndFillData();
            } catch (Exception e) {
                Console.WriteLine(e);
            }

            NotificationManager = NotificationManager.Get();
            // Light pass. The C# switch tries its cases from top to bottom, so each case's place
            // in the order matters.
            foreach (VSGenericManager man in m_listOfInstantiatedManagers)
            {
                try {
                switch (man)
                {
                    // Managers that can be disabled
                    case PointCloudManager _ when !m_pointCloudActivated:
                    // A disabled optional manager is skipped. An enabled one matches no later case
                    // and reaches the default, so GlobalInitialization initializes it, not Awake.
                    case Model3DManager _ when !m_manager3DActivated:
                    case Manager4D _ when !m_manager4DActivated:
                    case Library3dManager _ when !m_library3dManagerActivated:
                    case VignetteGestionManager _ when !m_vignetteGestionManagerActivated:
                    case PowerWallManager _ when !m_powerWallManagerActivated:
                    // Clashes are skipped unless both clashes and point cloud are on; e.g. clashes
                    // on with point cloud off still skips.
                    case ClashManager _ when !m_clashesActivated || !m_pointCloudActivated:
                        continue;

                    // The tour manager is always told whether locator loading is on, and it is
                    // initialized here whenever it is ready, even if the locator is off.
                    case TourManager t:
                        t.EnableLocatorLoading(m_locatorActivated);
                        if (t.IsReadyForInitialization())
                            t.Initialize();
                        break;
                    // These are initialized here only when their flag is on. When it is off they
                    // match nothing later and reach the default without initialization.
                    case RoomManager _ when m_roomManagerActivated:
                    case InteractivityManager _ when m_interactiveManagerActivated:
                    case DisplayManager _ when m_displayManagerActivated:
                    case LearningManager _ when m_learningManagerActivated:
                    case SessionManager _ when m_sessionManagerActivated:
                    case DosimetryModuleManager _ when m_dosimetryModuleManagerActivated:
                    // Managers that can't be disabled
                    case MoveManager _:
                    case ConfigurationManager _:
                    case UserManager _:
                    case FileLoaderManager _:
                    case PhotonNetworkManager _:
                    case AvatarManager _:
                    case IHMManager _:
                    case LevelDesignManager _:
                    case FormationManager _:
                    case APIManager _:
                    case MultiScreenManager _:
                        // Initialize runs only for a manager that reports it is ready, but the log
                        // line is written either way.
                        if (man.IsReadyForInitialization())
                            man.Initialize();
                        Debug.Log("Initialisation Light :::::::::::::::::::" + man.GetType());
                        break;
                    // Managers of any other type are left alone in this pass.
                    default: // Case unknown manager in parameter, don't initialize it
                        break;
                }
                }
                catch (Exception e)
                {
                    // Each manager has its own try, so a failing manager is logged and the loop
                    // moves on to the next.
                    Debug.LogErrorFormat("Error while initializing manager {0} : {1}", man.GetType(), e);
                }
            }
            // Runs after the light pass and outside the try. With no ProjectReader, GetProjectInfo
            // finds nothing and it returns after logging.
            IndexImageLoader();
        }

        /// <summary>
        /// The initialisation for the global manager
        /// Instantiate the session manager + managers use
        /// We check the mode of the application initialized before
        /// </summary>
        private async void GlobalInitialization()
        {
            // Heavy pass. Run is called on every registered manager before the switch, including
            // disabled ones.
            foreach (VSGenericManager man in m_listOfInstantiatedManagers)
            {
                try
                {
                    man.Run();
                    switch (man)
                    {
                        // Managers that can be disabled
                        case InteractivityManager _ when !m_interactiveManagerActivated:
                        case DisplayManager _ when !m_displayManagerActivated:
                        case LearningManager _ when !m_learningManagerActivated:
                        case SessionManager _ when !m_sessionManagerActivated:
                        case RoomManager _ when !m_roomManagerActivated:
                        case DosimetryModuleManager _ when !m_dosimetryModuleManagerActivated:
                        case TourManager _ when !m_locatorActivated:
                        // Managers that can't be disabled
                        case MoveManager _:
                        case ConfigurationManager _:
                        case UserManager _:
                        case FileLoaderManager _:
                        case PhotonNetworkManager _:
                        case AvatarManager _:
                        case IHMManager _:
                        case LevelDesignManager _:
                        case APIManager _:
                            continue;
                        // Point cloud, clash (needs both flags), 3D, 4D, library, vignette and
                        // power wall managers are initialized here and only when their flags are
                        // on.
                        case PointCloudManager _ when m_pointCloudActivated:
                        case ClashManager _ when (m_clashesActivated && m_pointCloudActivated):
                        case Model3DManager _ when m_manager3DActivated:
                        case Manager4D _ when m_manager4DActivated:
                        case Library3dManager _ when m_library3dManagerActivated:
                        case VignetteGestionManager _ when m_vignetteGestionManagerActivated:
                        case PowerWallManager _ when m_powerWallManagerActivated:
                            break;
                        default:
                            continue;
                    }

                    // Same readiness gate as in Awake; a manager that is not ready is logged but
                    // not initialized.
                    if (man.IsReadyForInitialization())
                        man.Initialize();
                    Debug.Log("Initialisation Heavy :::::::::::::::::::" + man.GetType());
                }
                catch (Exception e)
                {
                    // Logged as formatted text and also as an exception so the full stack trace
                    // appears in the console.
                    Debug.LogErrorFormat("Error while initializing manager {0} : {1}", man.GetType(), e);
                    Debug.LogException(e);
                }
            }

            // Await for all other initializations, not the fastest one
            await PostInitialize();
            // The event is invoked before m_isInitialized becomes true, so handlers run while
            // Update still skips forwarding; clearing it makes it fire only once.
            EventAppInitialized?.Invoke();
            EventAppInitialized = null;
            m_isInitialized = true;
        }
    
    private static void InitializeApplicationState()
    {
        // Records the editor and playing state in the static flag set for other code to query.
        GlobalApplicationStateFlag.SetState(ApplicationStateFlags.Editor, Application.isEditor);
        GlobalApplicationStateFlag.SetState(ApplicationStateFlags.Playing, Application.isPlaying);
    }

    protected LaunchOptions GatherLaunchOptions(FileInfo path, bool isDebug)
    {
        // The options are first built from the launch.settings file. In the editor the developer
        // JSON then adds the selected project path.
        LaunchOptions opt = new LaunchOptions(path);
        
        if (isDebug) {
            opt = FillDataFromJSONfile(opt);
        }

        return opt;
    }
    /// <summary>
    /// Static flag set shared by the whole application; filled by InitializeApplicationState.
    /// </summary>
    public static ApplicationStateBitField GlobalApplicationStateFlag = new ApplicationStateBitField();

    /// <summary>
    /// Static index of the selected editor project, shared with the nested types and kept across
    /// instances.
    /// </summary>
    public static int m_choice = 0;

    protected virtual async Task<bool> PostInitialize()
    {
        // Returns true only when both the room and the tour managers finished initializing
        // successfully.
        TourManager tourManager = TourManager;
        RoomManager roomManager = RoomManager;

        /* Await for the essential managers to end their initialization */
        await SessionManager.InitProcess;

        // The && chain short-circuits. A disabled or not-ready manager gives false without
        // awaiting, and otherwise the bool produced by its InitProcess is used.
        bool roomManagerInitialized = m_roomManagerActivated && roomManager.IsReadyForInitialization() && await roomManager.InitProcess;
        bool tourManagerInitialized = m_locatorActivated && tourManager.IsReadyForInitialization() && await tourManager.InitProcess;
        // The 3D result is thrown away, but the task is still awaited, so 3D loading completes
        // before the event fires.
        _ = m_manager3DActivated && Manager3D.IsReadyForInitialization() && await Manager3D.InitProcess;

        // Both must be true. For example, with the room manager disabled roomManagerInitialized is
        // false, the warning is logged and false is returned.
        if (roomManagerInitialized && tourManagerInitialized)
        {
            return true;
        }
        Debug.LogWarning("RoomManager's rooms not ready because of a default in initialization");
        return false;
    }

    // Update is called once per frame or Physics once
    protected virtual void Update()
    {
        // Notifications are drained every frame, even before initialization has finished.
        NotificationManager?.TryEmptyQueue();
        if (!m_isInitialized)
        {
            return;
        }

        // A pulse set by SetActiveFileInfo. OnLockChange fires once on the next initialized frame
        // and the flag is cleared.
        if (m_isFileInfoActive)
        {
            OnLockChange?.Invoke();
            m_isFileInfoActive = false;
        }

        // Handoff from SessionManager: when it flags a new model table, the 3D library builds a
        // display context for the imported models and the flag is reset so this runs once.
        if (SessionManager.m_newModelTableInitProcess == true)
        {
            Library3dManager.CreateDisplayContextForNewFolder(SessionManager.m_newModelsImported);
            SessionManager.m_newModelTableInitProcess = false;
        }

        // Only managers that report Initialized receive Update; the order is registration order.
        m_listOfInstantiatedManagers.ForEach(man =>
        {
            if (man.Initialized)
            {
                man.Update();
            }
        });
    }

    /// <summary>
    /// Function used to make actions before the fixed update
    /// </summary>
    protected virtual void FixedUpdate()
    {
        // Same gating as Update: nothing is forwarded before GlobalInitialization completes, and
        // afterwards only initialized managers are called.
        if (!m_isInitialized)
        {
            return;
        }

        m_listOfInstantiatedManagers.ForEach(man =>
        {
            if (man.Initialized)
            {
                man.FixedUpdate();
            }
        });
    }

    /// <summary>
    /// This function is used to retrieve the paths loaded in the project
    /// </summary>
    /// <param name="type">type of the type loaded</param>
    /// <returns>The paths loaded</returns>
    [Obsolete("To get the first non-null item of the list please use 'GetProjectInfo' instead.")]
    public List<ProjectReader.ProjectFileInfo> GetProjectInfos(ProjectReader.ProjectFileNames type)
    {
        // LoadedProjectPaths is an empty dictionary while ProjectReader is null. When the type is
        // missing this logs and returns null, not an empty list.
        if (!LoadedProjectPaths.TryGetValue(type, out List<ProjectReader.ProjectFileInfo> results)) {
            Debug.Log($"[Project] No {type} folder found in this project!");
        }

        return results;
    }

    /// <summary>
    /// This function is used to retrieve the first path corresponding to the given type.
    /// </summary>
    /// <param name="type">type of the type loaded</param>
    /// <returns>The path corresponding to the type given, if it exists.</returns>
    /// <remarks>This function replaces the usage of <see cref="GetProjectInfos"/>, but only gets the first item. Use <see cref="GetProjectInfos"/> if you expect more than 1 results for the given type.</remarks>
    public ProjectReader.ProjectFileInfo? GetProjectInfo(ProjectReader.ProjectFileNames type) =>
        LoadedProjectPaths.TryGetValue(type, out var items) ? items.FirstOrDefault() : null ;

    /// <summary>
    /// Maps each entry to its GetPath value in the same order; the list must not be null.
    /// </summary>
    public List<string> GetProjectPathName(List<ProjectReader.ProjectFileInfo> listProjectFileInfo)
    {
        List<string> listPath = new List<string>();
        foreach (ProjectReader.ProjectFileInfo path in listProjectFileInfo)
        {
            listPath.Add(path.GetPath());
        }
        return listPath;
    }

    /// <summary>
    /// This function is used to retrieve the folders contain in the project
    /// </summary>
    /// <returns>The list of all the folder in the project</returns>
    public List<ProjectReader.ProjectFileNames> GetLoadedFolderOfProject() { return LoadedProjectPaths.Keys.ToList(); }

    /// <summary>
    /// This function get the bounding box of the whole project = the max bounds of all the boxes in scene
    /// BOUNDING BOX IS EXPRESSED IN UNITY COORDINATES (3Ds Max Offset & Unity Origin relative offset)
    /// </summary>
    /// <returns></returns>
    public Bounds GetProjectBounds()
    {
        // Whatever AddBoundsToProjectBox has built so far, or the default bounds when nothing has
        // been added.
        return m_projectBounds;
    }

    /// <summary>
    /// Add max and min in "project".
    /// Bounds are encapsuled : max is the maximum bounds between min of "project" and "max".
    ///                         min is the minimum bounds between max of "project" and "max"
    /// </summary>
    /// <param name="box">bounds to add in project bounds</param>
    /// <returns></returns>
    public void AddBoundsToProjectBox(Bounds box)
    {
        // The first box replaces the default value. Later boxes are merged with Encapsulate, e.g.
        // center (0,0,0) size (2,2,2) plus center (4,0,0) size (2,2,2) gives min (-1,-1,-1) and
        // max (5,1,1), so the center is (2,0,0).
        if (m_projectBounds == default)
        {
            m_projectBounds = box;
        }
        else
        {
            m_projectBounds.Encapsulate(box);
        }

        // After every addition the player's initial cloud position moves to the center of the
        // combined bounds.
        UserManager.SetInitialPlayerPositionInCloud(m_projectBounds.center);
    }

    /// <summary>
    /// Return the camera used depending the param "type"
    /// </summary>
    /// <param name="type">
    /// PlayerCamera can be used for pano
    /// VirtualCamera can be used for 3d maquet
    /// SceneCamera used for editor mode always instantiated
    /// </param>
    /// <returns></returns>
    public Camera GetCamera(CameraType type)
    {
        // Player asks VSPlayer for its current camera, VirtualCamera returns the inspector field,
        // and any other value logs and returns null.
        switch (type)
        {
            case CameraType.Player:
                return VSPlayer.Instance.GetCurrentCamera();
            case CameraType.VirtualCamera:
                return m_virtualCamera;
            default:
                Debug.Log("[Camera] No camera found");
                return null;
        }
    }

    /// <summary>
    /// Add the manager instantiated to the list instantiatedManager of GM
    /// </summary>
    /// <param name="manager"></param>
    public void Register(VSGenericManager manager)
    {
        // Appends in call order. Every lifecycle loop and Get<T> walk the list in this order, and
        // a manager added twice is visited twice.
        m_listOfInstantiatedManagers.Add(manager);
    }

    #region ModeHandler

    /// <summary>
    /// This function destroys and initiats again the pointcloud instance
    /// 
    /// This function enable us to take in account the changements in params.xml
    /// </summary>
    public void ReloadPointCloud()
    {
        // The order matters: the old point cloud is destroyed, a new one is built with the current
        // params.xml, and the camera is set again for the new instance.
        PointcloudManager.Destroy();
        PointcloudManager.Initialize();
        PointcloudManager.RefreshCameraUsed();
    }

    #endregion

    #region Resources

    /// <summary>
    /// Resources accessor start
    /// </summary>
    /// <returns>Instance of the resources</returns>
    public GlobalResources GetResources()
    {
        // The inspector-assigned prefab set; Awake has already run its consistency check on it.
        return Resources;
    }

    #endregion

    /// <summary>
    /// Only asks Unity to quit. The saving is done in OnApplicationQuit, which Unity calls as the
    /// application closes.
    /// </summary>
    public void QuitAndSaveApplication()
    {
        Application.Quit();
    }

    private void Start()
    {
        // Called on Unity's main thread, so the current context is Unity's synchronization
        // context; ExecuteOnMainThread depends on it.
        unityContext = SynchronizationContext.Current;
    }

    /// <summary>
    /// Execute an action on the main thread of Unity, using the SynchronizationContext relative to this MonoBehaviour
    /// </summary>
    /// <param name="action">action to run, can be used like myGameObject.ExecuteOnMainThread(()=>myMethod())</param>
    public void ExecuteOnMainThread(Action action)
    {
        // Post is asynchronous. The method returns at once and the action runs later on the main
        // thread.
        unityContext.Post(_ => { action.Invoke(); }, null);
    }

    [UnityEngine.SerializeField]
    public void MiniaturizeEnvironment()
    {
        // Without an environment controller this does nothing. Otherwise it switches to miniature
        // around the given transform and the octree center, then sets the point cloud camera up
        // for the player again.
        if(!EnvironmentController)
            return;
        EnvironmentController.ChangeState(
            EnvironmentControllerBehaviour.EnvironmentState.Miniature,
            m_miniaturePointCloudTr,
            PointcloudManager.OctreeLocalCenterRelativeToMainParent
        );
        PointcloudManager.InitializeCamera(CameraType.Player);
    }

    /// <summary>
    /// Anchor transform passed to the environment controller for both the miniature and the
    /// standard state.
    /// </summary>
    [SerializeField] private Transform m_miniaturePointCloudTr;

    public ProjectRoot GetLoadedProject()
    {
        // Returns null while the tour manager evaluates false; otherwise the tour manager's
        // project root, which ProjectOrigin reads.
        if (!TourManager)
            return null;
        return TourManager.ProjectPovRoot;
    }
    [SerializeField]
    public void ReturnEnvironmentToStandard()
    {
        // Reverse of MiniaturizeEnvironment: back to the standard state, followed by the same
        // player-camera reset.
        if(!EnvironmentController)
            return;
        EnvironmentController.ChangeState(
            EnvironmentControllerBehaviour.EnvironmentState.Standard,
            m_miniaturePointCloudTr
        );
        PointcloudManager.InitializeCamera(CameraType.Player);
    }


    public void OnApplicationFocus(bool hasFocus)
    {
    }


    private void OnGUI()
    {
        // Runs on every GUI event. With the config display off, the label holds only two blank
        // lines.
        StringBuilder displayCurrentStateOfConfig = new StringBuilder("\n\n");

        if (ConfigManager.IsGuiDisplayed)
        {
            if (PointcloudManager != null)
            {
                // Point cloud limits are read once into locals and then formatted into the report.
                int depth = PointcloudManager.RamDepth;
                double limitDurationMs = PointcloudManager.LimitRamDurationWithoutBeUsedInMilli;
                float depthLimit = PointcloudManager.DepthLimit;
                long maxPoints = PointcloudManager.NbPointDisplayedMax;
                displayCurrentStateOfConfig.Append("---------------------------\n");
                displayCurrentStateOfConfig.Append("Paramètres de configuration des nuages des points(heyy): \n");
                // The "N" format adds group separators and two decimals in the current culture,
                // e.g. 1234567 shows as 1,234,567.00 in an English culture.
                displayCurrentStateOfConfig.Append("nb Points Displayed: " + PointcloudManager.PointsDisplayed.ToString("N") + "\n");
                displayCurrentStateOfConfig.Append("nb Nodes Displayed: " + PointcloudManager.NodesDisplayed.ToString("N") + "\n\n");
                // "0.##" keeps at most two decimals and drops trailing zeros, e.g. 33.3333 shows
                // as 33.33 and 42 as 42.
                displayCurrentStateOfConfig.Append("Pourcentage du chargement initial du nuage de points: " + string.Format("{0:0.##}", PointcloudManager.m_loadingRatio) +
                                      "%\n\n");
                displayCurrentStateOfConfig.Append("Chargement initial du nuage de points Fini: " + (PointcloudManager.IsLoaded ? "Yes" : "No") + "\n\n");
                
                displayCurrentStateOfConfig.Append("Ram Depth: " + depth + "\n");
                displayCurrentStateOfConfig.Append("Limit Ram Duration: " + limitDurationMs.ToString("N") + "\n");
                displayCurrentStateOfConfig.Append("Depth Limit: " + depthLimit + "\n");
                displayCurrentStateOfConfig.Append("Nb Points Max: " + maxPoints.ToString("N") + "\n");
                displayCurrentStateOfConfig.Append("---------------------------\n");
            }

            // The head position of the SteamVR player, converted from Unity coordinates to world
            // coordinates before display.
            Vector3 playerWorldUnityPos = Valve.VR.InteractionSystem.Player.instance.hmdTransform.position;
            displayCurrentStateOfConfig.Append("---------------------------\n");
            displayCurrentStateOfConfig.Append("Paramètres de configuration du déplacement utilisateur: \n");
            Vector3 userPosDataIO = Vector3Util.ConvertUnityToWorldCoordinates(playerWorldUnityPos);
            displayCurrentStateOfConfig.Append("- position utilisateur (X,Y,Z): " + userPosDataIO + "\n");
            displayCurrentStateOfConfig.Append("- Pas de déplacement Horizontal: " + Instance.ConfigManager.ExportedSpeed + "\n");
            displayCurrentStateOfConfig.Append("- Pas de déplacement Vertical: " + Instance.ConfigManager.ExportedSpeedVertical + "\n");
            displayCurrentStateOfConfig.Append("---------------------------\n");
        }

        GUILayout.Label(displayCurrentStateOfConfig.ToString());
    }

    /// <summary>
    /// Function used to make actions when pausing (alt+Tab for example)
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        // Every registered manager gets the pause state, whether or not it is initialized.
        foreach (var man in m_listOfInstantiatedManagers)
        {
            man.Pause(pauseStatus);
        }
    }


    /// <summary>
    /// Function used to make action on destroy (like a destructor)
    /// </summary>
    private void OnDestroy()
    {
        // Every registered manager is destroyed, then the notification manager, then the list is
        // cleared, so later lifecycle calls have nothing to visit.
        foreach (VSGenericManager man in m_listOfInstantiatedManagers)
        {
            man.Destroy();
        }

        NotificationManager?.Destroy();
        m_listOfInstantiatedManagers.Clear();
    }

    private void OnDisable()
    {
        // Only forwards Disable; the list stays, so a re-enabled object still holds the same
        // managers. ExecuteNoDesktopLicense's SetActive(false) also triggers this.
        foreach (VSGenericManager man in m_listOfInstantiatedManagers)
        {
            man.Disable();
        }
    }

    #region StaticUsage

    /// <summary>
    /// The coroutine runs on the singleton's MonoBehaviour, so it stops when that GameObject is
    /// deactivated or destroyed. With no instance it logs and does not start.
    /// </summary>
    public static void StartChildCoroutine(IEnumerator coroutineMethod)
    {
        if (!Instance)
        {
            Debug.LogError("GlobalManager :: Couldn't start coroutine because no instance of GM found");
            return;
        }

        Instance.StartCoroutine(coroutineMethod);
    }

    /// <summary>
    /// Unity's StopCoroutine(IEnumerator) stops only the same enumerator object that was passed to
    /// StartChildCoroutine.
    /// </summary>
    public static void StopChildCoroutine(IEnumerator coroutineMethod)
    {
        if (!Instance)
        {
            Debug.LogError("GlobalManager :: Couldn't start coroutine because no instance of GM found");
            return;
        }

        Instance.StopCoroutine(coroutineMethod);
    }

    #endregion

    #region Path Management

    /// <summary>
    /// Makes the path relative to the loaded project folder; with no ProjectReader the input comes
    /// back unchanged.
    /// </summary>
    public string GetRelativePathToProject(string path)
    {
        if (ProjectReader != null) {
            return FileUtil.GetRelativePath(ProjectReader.PathToProject.FullName, path);
        }

        return path;
    }

    /// <summary>
    /// Resolves the path against the loaded project folder; with no ProjectReader the input comes
    /// back unchanged.
    /// </summary>
    public string GetAbsolutePathFromProject(string path)
    {
        if (ProjectReader != null) {
            return FileUtil.GetAbsolutePath(path, ProjectReader.PathToProject.FullName);
        }

        return path;
    }
    
    #endregion

    #region TempLoading

    private void IndexImageLoader()
    {
        // Fills the loading screen from the project's site structure: titles from
        // STRUCTURE/index.html next to it, and images from the project's DATA/STRUCTURE/_Images
        // folder.
        ProjectReader.ProjectFileInfo? dataPath = GetProjectInfo(ProjectReader.ProjectFileNames.SiteStructure);
        
        if (!dataPath.HasValue)
        {
            Debug.LogError("No project value so no image");
            return;
        }
        
        string dataFolder;
        string siteStructurePath = dataPath.Value.GetPath();
        // An empty path falls back to <project>/DATA/Site_Structure.xml and logs a warning.
        if (siteStructurePath.IsNullOrEmpty())
        {
            siteStructurePath = Path.Combine(ProjectReader.PathToProject.FullName, "DATA", "Site_Structure.xml");
            DebugUtil.Log(LogType.Warning, $"no siteStructurePath provided. defaulting to {siteStructurePath}.");
        }
        FileInfo siteStructureFI = new FileInfo(siteStructurePath);
        DirectoryInfo siteStructureDI = new DirectoryInfo(siteStructurePath);
        // A directory gets Site_Structure.xml appended, and a name without an extension gets the
        // XML extension, e.g. "D:\P\DATA" becomes "D:\P\DATA\Site_Structure.xml".
        if (siteStructureDI.Exists)
        {
            siteStructureFI = new FileInfo(Path.Combine(siteStructurePath, "Site_Structure.xml"));
        }
        if (siteStructureFI.Extension.IsNullOrEmpty())
        {
            siteStructureFI = new FileInfo(siteStructureFI.FullName + ExtensionUtil.XML);
        }
        // The file has to exist; its folder becomes the base for STRUCTURE/index.html. Otherwise
        // the method logs and exits, and no images are loaded either.
        if (siteStructureFI.Exists && siteStructureFI.Directory != null)
        {
            dataFolder = siteStructureFI.Directory.FullName;
        }
        else
        {
            DebugUtil.Log(LogType.Warning, $"[ProjectRoot][ReadSiteStructure] No site structure found at {siteStructurePath}.");
            return;
        }

        FileInfo indexFi = new FileInfo(Path.Combine(dataFolder, "STRUCTURE", "index.html")); 
        if (indexFi.Exists) {
            // Read as ISO-8859-1 (Latin-1), the encoding this method assumes for the HTML.
            string indexText = File.ReadAllText(indexFi.FullName, Encoding.GetEncoding("iso-8859-1"));
            List<string> allTitleOfRoom = RetrieveAllTitles(indexText);
            // Titles are passed on only when at least one was found, so the loading screen keeps
            // its own text otherwise.
            if(allTitleOfRoom.Count > 0)
                LoadingRoomBehaviour.SetTitles(allTitleOfRoom);
        }

        
        // Built from the project root, not from the site structure folder found above, so the two
        // can point to different places.
        DirectoryInfo imageDirectoryInfo = new DirectoryInfo(Path.Combine(ProjectReader.PathToProject.FullName, "DATA", "STRUCTURE", "_Images"));
        if (imageDirectoryInfo.Exists)
        {
            
                var imagesFiles = RetrieveAllImages(imageDirectoryInfo);
                // Only exactly three matching images are used; any other count leaves the loading
                // screen images unchanged.
                if(imagesFiles.Count == 3)
                    LoadingRoomBehaviour.SetImages(imagesFiles[0],imagesFiles[1],imagesFiles[2]);
        }
    }


    /// <summary>
    /// Set in Awake from the LoadingImage object and filled by IndexImageLoader.
    /// </summary>
    public LoadingRoomBehaviour LoadingRoomBehaviour;

    private List<FileInfo> RetrieveAllImages(DirectoryInfo imageDirectoryInfo)
    {
        // GetFiles lists only the top level of the folder, and its order is what
        // RetrieveImagesNames keeps.
        FileInfo[] listOfFiles = imageDirectoryInfo.GetFiles();
        return RetrieveImagesNames(listOfFiles);
    }

    private List<string> RetrieveAllTitles(string text)
    {
        List<string> titles = new List<string>();

        // Each pattern uses a lookbehind for one specific opening div and a lookahead for </div>,
        // and the lazy .*? captures only the text between them. Since . does not match newlines,
        // the text has to sit on one line; e.g. <div class="titre" align="center"
        // style="font-size:22px;">12</div> yields 12.
        string pattern = "(?<=<div class=\"titre\" align=\"center\" style=\"margin-top:0px;font-size:24px;\">).*?(?=<\\/div>)";
        string patterNumber = "(?<=<div class=\"titre\" align=\"center\" style=\"font-size:22px;\">).*?(?=<\\/div>)";
        
        Regex regex = new Regex(pattern);
        Regex regexNumber = new Regex(patterNumber);
        MatchCollection matches = regex.Matches(text);
        MatchCollection matchesNumber = regexNumber.Matches(text);

        // At most two entries: the first title match, then the first number match, each added only
        // when present.
        if (matches.Count > 0)
        {
            titles.Add(matches[0].Value);
        }

        if (matchesNumber.Count > 0)
        {
            titles.Add(matchesNumber[0].Value);
        }
        
        return titles;

    }

    private List<FileInfo> RetrieveImagesNames(FileInfo[] listFile)
    {
        List<FileInfo> listPicturesFounds = new List<FileInfo>();
        foreach (FileInfo file in listFile)
        {
            // Matching ignores case, and each file is added at most once, in listing order rather
            // than by category. E.g. Customer_Logo.png, image_fond.jpg and site_logo.png all
            // match, while image_fond_old.jpg does not because "image_fond." needs the dot.
            if (file.Name.ToLower().Contains("customer_logo"))
            {
                listPicturesFounds.Add(file);
            }else if (file.Name.ToLower().Contains("image_fond."))
            {
                listPicturesFounds.Add(file);
            }else if (file.Name.ToLower().Contains("_logo") && !file.Name.ToLower().Contains("customer_logo"))
            {
                listPicturesFounds.Add(file);
            }
            
        }
        return listPicturesFounds;
    }

    public void ExecuteNoDesktopLicense()
    {
        // Shows the no-license screen with the localized message from the Licence table.
        m_loadingImageNoDesktopLicense.SetActive(true);
        m_loadingImageNoDesktopLicense.GetComponent<LoadingScreenNoLicenseDesktop>().SetText(LocalizationUtil.GetLocalizedString("Licence", "NoDesktopModeChangeToVRMode"));
        // Deactivating this GameObject stops its Update and coroutines and calls OnDisable, which
        // disables every manager.
        gameObject.SetActive(false);
    }

    public void DestroyPrefabNonDesktopLicense()
    {
        // Destroys the no-license screen object assigned in the inspector.
        Destroy(m_loadingImageNoDesktopLicense);
    }

    /// <summary>
    /// PovRenderPass setting cached on the first SetPovRenderPassAlpha call.
    /// </summary>
    private PovRenderPass m_povRenderPass;

    public void SetPovRenderPassAlpha(float newAlpha) 
    { 
        // The setting is fetched from this object's PostProcessVolume profile only once; later
        // calls reuse the cached reference.
        if (m_povRenderPass == null) { 
            PostProcessProfile postProcessProfile = Instance.GetComponent<PostProcessVolume>().profile;
            m_povRenderPass = postProcessProfile.GetSetting<PovRenderPass>();
            m_povRenderPass.alphaControl.value = 1; 
        }
        
        m_povRenderPass.alphaControl.value = newAlpha;
    }
    
    #endregion

    #region Used by Package

    /// <summary>
    /// Pulse flag that Update turns into a single OnLockChange invocation.
    /// </summary>
    private bool m_isFileInfoActive;

    /// <summary>
    /// Sets the pulse; OnLockChange fires on the next frame after initialization, then the flag is
    /// reset.
    /// </summary>
    public void SetActiveFileInfo(bool b)
    {
        m_isFileInfoActive = true;
    }

    #endregion

    #region Temp

    /// <summary>
    /// A temporary method to allow updating the pointcloud's scoring visible in the scene view
    /// </summary>
    /// <param name="scoring"></param>
    public void UpdateScoring(PointCloudScoring scoring) => ScoringDebugBehavior.Current = scoring;

    #endregion

    private static readonly ProfilerMarker marker = new ProfilerMarker("Globby Update");

    /// <summary>
    /// GetComponent runs on every access, and RequireComponent on the class keeps the component
    /// present.
    /// </summary>
    public ScoringDebugBehavior ScoringDebugBehavior => GetComponent<ScoringDebugBehavior>();
}
}
