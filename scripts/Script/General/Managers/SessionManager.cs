/*
 * Keeps a project's folders on disk and the items edited during a session, and writes those items
 * to msz files. Initialize loads the resources pack and derives the project folder under
 * Documents/Visu from the loaded project. It then moves stray folder content into place or removes
 * it, and starts a background read of every model table. Once the annotation images are loaded, it
 * reloads today's session file into the current session, and older groups become previous
 * sessions. Edits then arrive through the OnEditableUpdate methods: generic items are redisplayed
 * and saved to today's session file, while import, segmentation, document and API items go into
 * model tables. Initialize must run before any edit, because it creates the session lists that
 * those methods use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NORRINO.Scripts;
using Photon.Pun;
using Script._RV;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.Creation;
using Script.Formation.Data;
using static Script.General.Project.ProjectReader;
using Script.Network.Photon;
using Script.Pov;
using Script.Pov.IO;
using Script.Segmentation;
using Script.Util;
using Script.ViSuAPI;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using LogType = UnityEngine.LogType;
using Object = UnityEngine.Object;
using Progress = System.IProgress<(string,float)>;
namespace Script.General.Managers
{
    /// <summary>
    /// Built by its constructor, which registers it with the GlobalManager. Paths and model tables
    /// are only valid after Initialize has run, because that call sets m_resPack, CurrentDE and the
    /// session lists.
    /// </summary>
    [Serializable]
    public class SessionManager : VSGenericManager
    {
        /// <summary>
        /// Kind of change passed to the OnEditableUpdate methods. UPDATE, EDIT and DELETE share the
        /// values of CHANGE and REMOVE, so a switch can only have one label per value: a case
        /// CHANGE also handles UPDATE and EDIT, and a case REMOVE also handles DELETE.
        /// </summary>
        public enum ActionType
        {
            ADD,
            REMOVE,
            CHANGE,
            // Names the API objects use for the same actions.
            UPDATE = CHANGE,
            EDIT = CHANGE,
            DELETE = REMOVE
        }
        
        private static readonly object padlock = new object ();
        
        /// <summary>
        /// Each of these three formats takes a date formatted with VSExportMSZ.DATE_FORMAT. The
        /// file name and group name must use the same date string, because Initialize tells today's
        /// session from older ones by comparing group names built from GROUPNAME_FORMAT.
        /// </summary>
        public const string FOLDERNAME_FORMAT = "session_du_{0}";
        public const string FILENAME_FORMAT = "AnnotationsMeasurements_{0}.msz";
        public const string GROUPNAME_FORMAT = "session du {0}";

        /// <summary>
        /// The user's Documents folder, resolved once. The Visu root and the Avatars folder are
        /// built from it.
        /// </summary>
        public static readonly string MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// Static root shared by every instance and by DefaultSubFolder. It starts as
        /// Documents/Visu, and GetCurrentDE and Initialize repoint it to
        /// Documents/Visu/NEW_EMPTY_PROJECT_NAME when no project is loaded. After that switch, a
        /// project folder combined from it would also sit inside that empty-project folder.
        /// </summary>
        private static DirectoryInfo DefaultDE = new DirectoryInfo(Path.Combine(MyDocuments, "Visu"));

        /// <summary>
        /// Folder name used under Visu when no project is loaded.
        /// </summary>
        public const string NEW_EMPTY_PROJECT_NAME = "Projet vide";
        /// <summary>
        /// Name given to the group that collects this session's items; Initialize appends that
        /// group to the 3D models tree.
        /// </summary>
        public const string CURRENT_SESSION_NAME = "Session Courante";
        
        /// <summary>
        /// Replaced in Initialize by the root-level Sessions object, found in the scene or created.
        /// The Current and Documents holders are parented under it.
        /// </summary>
        [FormerlySerializedAs("SessionsHolder")] [SerializeField] private GameObject m_sessionsHolder;
        private GameObject m_currentSessionHolder;
        private GameObject m_currentDocumentsHolder;

        /// <summary>
        /// Groups read from the ExternalObjects msz files whose group name is not today's.
        /// IsPreviousSession uses them to keep edits to those items out of the current session
        /// list.
        /// </summary>
        private List<RvDEItemGroup> m_previousSessions;
        /// <summary>
        /// Group named CURRENT_SESSION_NAME. SaveItems re-adds the saved items and subgroups to it
        /// after each export.
        /// </summary>
        private RvDEItemGroup m_currentSession;
        /// <summary>
        /// Items written to today's session file by SaveItems. OnEditableUpdate finds entries in it
        /// by the snapshot recorded at their last display, not by the live editable.
        /// </summary>
        private List<RvDEItem> m_currentSessionItems;

        /// <summary>
        /// Builds a new list on each call from the default res file's non-user models, keeping only
        /// Project items. It returns nothing useful until ReadAllResourcesModelTable has filled
        /// that res file, which ModelTableRead reports.
        /// </summary>
        public List<VsImportItem> GetProjectModelsInLocalDataBase()
        {
            List<VsImportItem> listToReturn = new List<VsImportItem>();
            foreach (VsImportItem model in m_resPack.GetDefaultRes().GetNonUserModelsInLocalDataBase())
            {
                if (model.ItemDataType == VsImportItem.VSItemDataType.Project)
                {
                    listToReturn.Add(model);
                }
            }

            return listToReturn;
        }

        /// <summary>
        /// AnnotationAdded is raised after the annotation joins m_annotationList, and
        /// AnnotationRemoved before it leaves it. The hide and show events only forward the call
        /// and do not change the list.
        /// </summary>
        public UnityEvent<Annotation> AnnotationAdded = new UnityEvent<Annotation>();
        public UnityEvent<Annotation> AnnotationChanged = new UnityEvent<Annotation>();
        public UnityEvent<Annotation> AnnotationRemoved = new UnityEvent<Annotation>();
        public UnityEvent<Annotation> OnHideAnnotation = new UnityEvent<Annotation>();
        public UnityEvent<Annotation> OnShowAnnotation = new UnityEvent<Annotation>();
        public UnityEvent<Annotation> OnRefreshItemListEye = new UnityEvent<Annotation>();

        //List of all the additional strokeItems already added
        private List<RvDEStrokeItem> m_strokeItems = new List<RvDEStrokeItem>();
        /// <summary>
        /// Live list, not a copy. It is filled by the model table reads, and
        /// TempSaveCurrentDeModelDataBase writes its IsFromCurrentDE entries into the default model
        /// table.
        /// </summary>
        public List<RvDEStrokeItem> StrokeItems { get { return m_strokeItems; } }

        /// <summary>
        /// Child count of the group written by the last TempSaveCurrentDeModelDataBase. It is used
        /// only to log an error when a save drops from some children to none.
        /// </summary>
        private int m_previousChildren;
        /// <summary>
        /// Set false when InitializeModelsLocalDatabase starts a read. Set true when
        /// ReadAllResourcesModelTable finishes or receives no groups. It stays false if the number
        /// of groups differs from the number of res files.
        /// </summary>
        public bool ModelTableRead { get; private set;}

        //List of all the segmentation already added
        private List<VsDeSegmentationItem> m_currentSegmentationDataBaseItems =
            new List<VsDeSegmentationItem>();

        /// <summary>
        /// Returns the live list, so callers see later additions and removals made by the read and
        /// update methods.
        /// </summary>
        public List<VsDeSegmentationItem> GetSegmentationItemsInDataBase()
        {
            return m_currentSegmentationDataBaseItems;
        }

        //List of all the items imported and backUpped into current model data base from other model data base
        public List<VsImportItem> m_newModelsImported = new List<VsImportItem>();

        //List of all the instantiated external objects added to the holder
        private List<RvAnnotation3DItem> m_currentAnnotationInstantiatedDocumentsDataBaseItems = new List<RvAnnotation3DItem>();
        
        /// <summary>
        /// Annotations registered through AddToAnnotationList. Duplicates are not checked.
        /// </summary>
        private List<Annotation> m_annotationList = new List<Annotation>();
        
        /// <summary>
        /// Lines added through AddToLineList, which skips a line that is already present.
        /// </summary>
        private List<VSLine> m_lineList = new List<VSLine>();

        //Declaring a VSContext to make future replacement of editable easier
        private Dictionary<IExportToDEItem, VSDisplayContext> sessionREPS = new Dictionary<IExportToDEItem, VSDisplayContext>();

        //form runtime manager
        private Model3DManager m_3dObjectManager;
        /// <summary>
        /// Tree obtained from Manager3D in the Initialize continuation. The current session group
        /// is appended to it so session items appear there.
        /// </summary>
        private List<RvDEItemGroup> m_3dModelsTree;
        /// <summary>
        /// Tour manager whose point-of-interest updates are routed into OnEditableUpdate.
        /// </summary>
        private TourManager m_tourMan;
        /// <summary>
        /// Becomes true only at the end of the Initialize continuation, and stays false when no
        /// project is loaded. While it is false, OnEditableUpdate updates the list but does not
        /// save the session file.
        /// </summary>
        private bool m_initialized;

        //form this manager
        public bool m_isDone;

        //Get session date
        private readonly DateTime Today = DateTime.Today;
        
        /// <summary>
        /// Returns the task built by Initialize once it exists, otherwise the base task. With no
        /// project loaded it completes with false; otherwise it completes with true after today's
        /// session items are imported.
        /// </summary>
        public override Task<bool> InitProcess => m_InitProcess ?? base.InitProcess;
        /// <summary>
        /// Completes with true as soon as the model table imports are scheduled, not when they have
        /// been read. Poll ModelTableRead to know the tables are filled.
        /// </summary>
        private Task<bool> m_modelTableInitProcess;
        public Task<bool> ModelTableInitProcess => m_modelTableInitProcess;

        /// <summary>
        /// Resources pack set by Initialize, from the override configuration folder when that holds
        /// one, otherwise from the folder above the application data folder.
        /// </summary>
        public VsProjectResourcesReader m_resPack;

        /// <summary>
        /// Workspace named "Session", created in the constructor so it exists before Initialize.
        /// Initialize gives it a holder GameObject and makes it the APIManager's current workspace.
        /// </summary>
        private ApiWorkspace m_sessionApiWorkspace;

        public ApiWorkspace SessionApiWorkspace => m_sessionApiWorkspace;

        //STATE CONTROLLED BY ONLY VIEW SESSION SO FAR
        public bool m_newModelTableInitProcess;
        public bool m_newModelTableFormationInitProcess;
        /// <summary>
        /// Fetched in Initialize, and fetched again lazily by Display and UnDisplay when still
        /// null.
        /// </summary>
        private DisplayManager DisplayMan;
        private Task<bool> m_InitProcess;

        /// <summary>
        /// Dated session folder Visu/&lt;DEName&gt;/session_du_&lt;date&gt;. It is not created on
        /// disk here. Its being set is what lets the Initialize continuation import the session
        /// files.
        /// </summary>
        private DirectoryInfo CurrentSessionDE;

        /// <summary>
        /// Project folder. Once set, GetCurrentDE returns it, every Get…FolderPath builds from it,
        /// and Initialize skips resolving the project again.
        /// </summary>
        private DirectoryInfo CurrentDE;

        /// <summary>
        /// Set true by Initialize when no project is loaded. It can also be set from outside
        /// through SetOldAndEmptyProject.
        /// </summary>
        private bool m_isOldAndEmptyProject;

        [Serializable]
        public class ViSuHomeData
        {
            public int LastSelectedProject;
            public List<LinearDriveStruct> linearDrive = new List<LinearDriveStruct>();
            public List<StandardObjectStruct> standardObjects = new List<StandardObjectStruct>();

            public ViSuHomeData()
            {
            }
        }

        /// <summary>
        /// FormerlySerializedAs lets data saved under the names id and linearMappingValue load into
        /// these fields.
        /// </summary>
        [Serializable]
        public struct LinearDriveStruct
        {
            [FormerlySerializedAs("id")] public int m_id;
            [FormerlySerializedAs("linearMappingValue")] public float m_linearMappingValue;
        }

        /// <summary>
        /// As with LinearDriveStruct, data saved under the older field names still loads into the
        /// m_ prefixed fields.
        /// </summary>
        [Serializable]
        public struct StandardObjectStruct
        {
            [FormerlySerializedAs("id")] public int m_id;
            [FormerlySerializedAs("position")] public Vector3 m_position;
            [FormerlySerializedAs("rotation")] public Quaternion m_rotation;
        }

        public SessionManager(GlobalManager gParams)
        {
            // The workspace is created and initialised before registration, so SessionApiWorkspace
            // is never null once the constructor has returned.
            m_sessionApiWorkspace = new ApiWorkspace();
            m_sessionApiWorkspace.Initialize("Session", null);
            gParams.Register(this);
        }

        /// <summary>
        /// Removes only the first matching entry. It neither saves the session file nor destroys
        /// the item's display context, so callers must do those themselves if needed.
        /// </summary>
        public void RemoveFromSession(RvDEItem item)
        {
            if (m_currentSessionItems.Contains(item))
            {
                m_currentSessionItems.Remove(item);
            }
        }
        
        /// <summary>
        /// Returns CurrentDE once Initialize has set it. Before that, when no project is loaded, it
        /// repoints the static DefaultDE to Visu/Projet vide and returns it; when a project is
        /// loaded but CurrentDE is unset, it returns DefaultDE as it stands.
        /// </summary>
        public DirectoryInfo GetCurrentDE() {
            if (CurrentDE != null) return CurrentDE;
            if (!GlobalManager.Instance.GetLoadedProject())
            {
                DefaultDE = new DirectoryInfo(Path.Combine(MyDocuments, "Visu",NEW_EMPTY_PROJECT_NAME));
            }
            return DefaultDE;
        }

        public DirectoryInfo GetCurrentSession() {
            // Before Initialize sets the dated session folder, or when no project is loaded, this
            // falls back to DefaultDE.
            return CurrentSessionDE ?? DefaultDE;
        }

        /// <summary>
        /// Builds &lt;project&gt;/Exports/&lt;subFolderName&gt; and creates both levels if missing,
        /// so each getter below touches the disk on every call.
        /// </summary>
        private string GetSubFolderInExportsFolderPath(string subFolderName)
        {
            string pathToReturn = Path.Combine(GetFolderPath("Exports"), subFolderName);
           
            Directory.CreateDirectory(pathToReturn);
           
            return pathToReturn;
        }

        public string GetExternalObjectsFolderPath()
        {
            return GetSubFolderInExportsFolderPath("ExternalObjects");
        }

        public string GetScreenshotsFolderPath()
        {
            return GetSubFolderInExportsFolderPath("Screenshots");
        }

        public string GetExportedModelsPath()
        {
            return GetSubFolderInExportsFolderPath("SharedModels");
        }

        public string GetAudioRecordingsFolderPath()
        {
            // Audio recordings sit one level below ExternalObjects. Creating this path also
            // creates Exports and ExternalObjects.
            string pathToReturn = Path.Combine(GetSubFolderInExportsFolderPath("ExternalObjects"), "AudioRecordings");
            
            Directory.CreateDirectory(pathToReturn);
            
            return pathToReturn;
        }

        /// <summary>
        /// Resolves against GetCurrentDE, so before Initialize sets CurrentDE these folders are
        /// created under DefaultDE instead of the project. The folder is created on every call.
        /// </summary>
        public string GetFolderPath(string folderName)
        {
            string pathToReturn = Path.Combine(GetCurrentDE().FullName, folderName);
            Directory.CreateDirectory(pathToReturn);
            return pathToReturn;
        }

        public string GetVrlFolderPath()
        {
            return GetFolderPath("VR-Learnings");
        }
        
        public string GetDosimetryFolderPath()
        {
            return GetFolderPath("Dosimetry");
        }

        public string GetInternalObjectsFolderPath()
        {
           return GetFolderPath("InternalObjects");
        }
        
        public string GetFormationsFolderPath()
        {
            return GetFolderPath("Formations");
        }
        
        public DirectoryInfo GetFormationsFolderInfo()
        {
            return new DirectoryInfo(GetFolderPath("Formations"));
        }

        /// <summary>
        /// Uses the first path the default res file registers for InternalDocuments. When none is
        /// registered, the name is the literal "InternalDocuments", which with getDefaultPath or
        /// that literal yields &lt;project&gt;/InternalDocuments (created). Any other registered
        /// path is returned as stored, neither combined with the project folder nor created.
        /// </summary>
        public string GetInternalDocumentsFolderPath(bool getDefaultPath = false)
        {
            var paths = m_resPack.GetDefaultRes()
                .GetPathsFromDataType(VsResourcesFile.DataType.InternalDocuments);
            
            string folderName = paths.Count > 0 ? paths[0] : "InternalDocuments";

            return getDefaultPath || folderName == "InternalDocuments" ? GetFolderPath("InternalDocuments") : folderName;
        }

        /// <summary>
        /// Static and based on DefaultDE, not CurrentDE, so the result depends on whether DefaultDE
        /// has been repointed to the empty project folder. The folder is not created here.
        /// </summary>
        public static string DefaultSubFolder(string subFolderName)
        {
            return Path.Combine(DefaultDE.FullName, subFolderName);
        } 

        public string GetImportedDocumentsFolder()
        {
            // Created under DefaultDE rather than the project folder, so the imported documents
            // folder is shared across projects while DefaultDE is the Visu root.
            string pathToReturn = DefaultSubFolder("ImportedDocuments");
            Directory.CreateDirectory(pathToReturn);

            return pathToReturn;
        }

        public string GetAvatarFolder() {
            // Always under Documents/Visu, whatever project is loaded.
            string pathToReturn = Path.Combine(MyDocuments, "Visu", "Avatars");
            Directory.CreateDirectory(pathToReturn);
            return pathToReturn;
        }
        
        public VsProjectResourcesReader GetResPackFile()
        {
            return m_resPack;
        }

        public override void Initialize()
        {
            // The holder is created only once and named after the workspace before the workspace
            // becomes the APIManager's current one.
            if (m_sessionApiWorkspace.ApiObjectHolder == null)
            {
                m_sessionApiWorkspace.ApiObjectHolder = new GameObject();
                m_sessionApiWorkspace.ApiObjectHolder.name = m_sessionApiWorkspace.Name;
            }

            GlobalManager GlobalManagerInstance = GlobalManager.Instance;
            GlobalManagerInstance.APIManager.CurrentApiWorkspace = m_sessionApiWorkspace;

            string path = Application.dataPath;

            DirectoryInfo applicationParentDirectory = new DirectoryInfo(path);
            // The folder above Application.dataPath is the default place to look for the resources
            // pack; dataPath itself is kept when it has no parent.
            path = applicationParentDirectory.Parent != null
                ? applicationParentDirectory.Parent.FullName
                : path;

            // Stays true unless the override configuration path names an existing folder holding a
            // resources pack. In every other case the pack is read from the application folder.
            var somethingWentWrong = true;
            if (string.IsNullOrEmpty(GlobalManager.Instance.OverrideConfPath) == false)
            {
                DirectoryInfo resConfDirectory = new DirectoryInfo(GlobalManager.Instance.OverrideConfPath);
                if (resConfDirectory.Exists && VsProjectResourcesReader.VsProjectResourcesReaderExistsAt(resConfDirectory))
                {
                    m_resPack = new VsProjectResourcesReader(resConfDirectory);
                    somethingWentWrong = false;
                }
            }

            if (somethingWentWrong)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                m_resPack = new VsProjectResourcesReader(directoryInfo);
            }

            // Project resolution runs only while CurrentDE is unset, so a second Initialize keeps
            // the folders chosen the first time.
            if (CurrentDE == null)
            {
                
                ProjectRoot project = GlobalManagerInstance.GetLoadedProject();
                // With no project, the session still gets res files, a model table read and fresh
                // session lists. It skips the folder clean-up, scene holders and session file
                // import, and InitProcess completes with false.
                if (project == null)
                {
                    //DONT REMOVE THE SEVERAL WARNINGS BELOW
                    m_isOldAndEmptyProject = true;
                    DefaultDE = new DirectoryInfo(Path.Combine(MyDocuments, "Visu",NEW_EMPTY_PROJECT_NAME));
                    string projectFolder = null;
                    var projectPathNames =
                        GlobalManagerInstance.GetProjectInfos(ProjectFileNames.Root);
                    // projectFolder stays null unless the GlobalManager lists a root project path
                    // name. Its null or non-null value only chooses between a warning and an error
                    // log.
                    if (projectPathNames.IsNullOrEmpty() == false)
                    {
                        if (GlobalManagerInstance.GetProjectPathName(projectPathNames).IsNullOrEmpty() == false)
                        {
                            projectFolder = GlobalManagerInstance.GetProjectPathName(GlobalManagerInstance.GetProjectInfos(ProjectFileNames.Root))[0];
                        }
                    }
                    
                    DebugUtil.Log(projectFolder == null ? LogType.Warning : LogType.Error, "[Manager Initialization] no project is loaded, can't initialize session manager");
                    
                    m_initialized = false;
                    m_resPack.CreateVsResForProject();
                    InitializeModelsLocalDatabase();
                    InitializeSessionReferences();
                    m_isDone = true;
                    // Wraps the already known false so callers awaiting InitProcess get a task
                    // that completes with false.
                    m_InitProcess = Task.Run(async () => m_initialized);
                    return;
                }
                else
                {
                    // DefaultDE is the Visu root here, so a project whose DEName is "A" gets
                    // Documents/Visu/A. The session folder is Documents/Visu/A/session_du_<today>.
                    string projectDeRelativePathFromRoot = project.DEName;
                    string newDeFolderDirectory = Path.Combine(DefaultDE.FullName, projectDeRelativePathFromRoot);
                    string path2add = Path.Combine(newDeFolderDirectory, FolderNameFromDate(Today));

                    CurrentSessionDE = new DirectoryInfo(path2add);

                    CurrentDE = new DirectoryInfo(newDeFolderDirectory);
                    // Only the project folder is created here; the dated session folder is only
                    // recorded.
                    if (!CurrentDE.Exists)
                    {
                        Directory.CreateDirectory(newDeFolderDirectory);
                    }
                }
            }
            
            // Order matters: res files are created first, then stray content is cleaned from the
            // project folder, and only then does the background read of the model tables start.
            m_resPack.CreateVsResForProject();
            EnforceProjectFolderStructure();
            
            InitializeModelsLocalDatabase();
            
            // A path starting with "/" is looked up from the scene root. Objects not found are
            // created at the root and then moved under Sessions below.
            m_sessionsHolder = GameObject.Find("/Sessions") ?? new GameObject("Sessions");
            m_currentSessionHolder = GameObject.Find("/Sessions/Current") ?? new GameObject("Current");
            m_currentDocumentsHolder = GameObject.Find("/Sessions/Documents") ?? new GameObject("Documents");

            // Only a holder that is not already beneath Sessions is reparented, so objects found
            // in the scene keep their place.
            if (!m_currentSessionHolder.transform.IsChildOf(m_sessionsHolder.transform))
            {
                m_currentSessionHolder.transform.parent = m_sessionsHolder.transform;
            }

            if (!m_currentDocumentsHolder.transform.IsChildOf(m_sessionsHolder.transform))
            {
                m_currentDocumentsHolder.transform.parent = m_sessionsHolder.transform;
            }
            
            DisplayMan = GlobalManagerInstance.DisplayManager;

            //Track previous sessions here
            m_InitProcess = AnnotationImages.LoadAnnotationsApplicationImages().ContinueWith(static (t, r) =>
            {
                var inst = (SessionManager)r;
                inst.m_3dObjectManager = GlobalManager.Instance.Manager3D;
                inst.m_tourMan = GlobalManager.Instance.TourManager;

                // The current session group is appended to the 3D models tree only after
                // InitializeSessionReferences has replaced it with a fresh one.
                inst.m_3dModelsTree = inst.m_3dObjectManager.get3DModelsTree();

                // Replaces the previous-session list, current group and current item list, so the
                // import below starts from empty lists.
                inst.InitializeSessionReferences();
                inst.m_3dModelsTree.Add(inst.m_currentSession);

                // Point-of-interest updates are converted to items, and line edits are routed
                // straight into OnEditableUpdate, so both are saved like other session edits.
                inst.m_tourMan.OnPOIUpdate += (poi, type) => inst.OnEditableUpdate(poi.ToItem(), type);
                inst.m_3dObjectManager.OnLineEdit += inst.OnEditableUpdate;

                if (inst.CurrentSessionDE != null)
                {
                    // Result blocks this continuation until every msz file in ExternalObjects is
                    // imported, one group per file.
                    IEnumerable<RvDEItemGroup> validData =
                        VSImporter.multiImport(inst.GetExternalObjectsFolderPath(), false, false, VsImportItem.VSItemDataType.User, false, true).Result;
                    // Only a group named with today's date becomes the current session. For
                    // example, a file saved on an earlier day has an older date in its group name
                    // and goes to m_previousSessions without being displayed.
                    string currGroupName = string.Format(GROUPNAME_FORMAT, DateTime.Today.ToString(VSExportMSZ.DATE_FORMAT));
                    foreach (var group in validData)
                    {
                        List<RvDEItem> newItems = group.GetItems();
                        // Old ansemble
                        if (group.Name != currGroupName)
                        {
                            inst.m_previousSessions.Add(group);
                            continue;
                        }

                        inst.m_currentSessionItems.AddRange(newItems);

                        GameObject holder = inst.m_currentSessionHolder;
                        foreach (var newItem in newItems)
                        {
                            // Reloaded items are unlocked before display so they can be edited
                            // again in this session.
                            newItem.Locked = false;
                            Action onDisplay = null;
                            if (newItem is RvLineItem rvLineItem)
                            {
                                // Line items need their line display refreshed once displayed, so
                                // that refresh is queued as a one-time display callback.
                                onDisplay += () => inst.InitializeRvLineItem(rvLineItem);
                            }
                            // The item is both the editable and the source of the snapshot.
                            // Display records the context under the item itself, so a later
                            // OnEditableUpdate on it finds and replaces this display.
                            inst.Display(newItem,
                                newItem.ToItem(), holder, VSDisplayContext.DisplayType.DEFAULT, onDisplay);
                        }
                    }
                }

                // Set only after the session items are imported, so InitProcess completing with
                // true means the current session is fully loaded.
                inst.m_isDone = true;
                return inst.m_initialized = true;
            }, this);
            
        }

        public VsProjectResourcesReader GetProjectResourcesReader()
        {
            return m_resPack;
        }
        
        /// <summary>
        /// Reshapes the project folder into its expected layout. The first unexpected file or
        /// folder triggers one full copy into BACKUP before anything changes. Stray root files and
        /// folders are queued and deleted only at the end, after their useful content has been
        /// migrated. Unexpected folders inside Exports or ExternalObjects are logged but kept.
        /// </summary>
        private void EnforceProjectFolderStructure()
        {
            // Only reached when Initialize has set CurrentDE; without a project folder nothing is
            // inspected or deleted.
            if (CurrentDE == null)
            {
                Debug.LogError($"[SessionManager : EnforceProjectFolderStructure] : variable CurrentDE must not be null and folder must exists !!!");
                return;
            }
            
            string projectDirectory = CurrentDE.FullName;
            // Each getter creates its folder, so every expected folder exists before the scans
            // below, and the paths compared later have the same form as the ones returned by the
            // directory listings.
            string dosimetryPath = GetDosimetryFolderPath();
            string exportsPath = GetFolderPath("Exports");
            string internalObjectsPath = GetInternalObjectsFolderPath();
            string vrLearningsPath = GetVrlFolderPath();
            string externalObjectsPath = GetExternalObjectsFolderPath();
            string screenshotsPath = GetScreenshotsFolderPath();
            string exportedModelsPath = GetExportedModelsPath();
            string audioRecordingsPath = GetAudioRecordingsFolderPath();
            // True asks for the project-relative InternalDocuments folder, so a registered path
            // elsewhere does not shield a stray root folder.
            string internalDocumentsPath = GetInternalDocumentsFolderPath(true);
            
            bool operationsAreRequired = false;
            string operationMessageLogCatalog = "";
            
            List<string> filesToDelete = new();
            List<string> foldersToDelete = new();

            string[] rootFolderFiles = Directory.GetFiles(projectDirectory);
            if (rootFolderFiles.Length > 0)
            {
                for (int i = 0; i < rootFolderFiles.Length; i++)
                {
                    // Doing nothing for .msz files in root Folder because Projects (Projet de forma for example) should have them in root
                    if (Path.GetExtension(rootFolderFiles[i]) == ".msz" ||
                        Path.GetExtension(rootFolderFiles[i]) == ".vsres" ||
                        Path.GetExtension(rootFolderFiles[i]) == ".msz" ||
                        Path.GetExtension(rootFolderFiles[i]) == ".vsrespack")
                    {
                        continue;
                    }

                    // The backup is made before the first change and at most once per call;
                    // operationsAreRequired records that it has been taken.
                    if (operationsAreRequired == false)
                    {
                        BackUpProject(projectDirectory);
                        operationsAreRequired = true;
                    }

                    // These two lists name files elsewhere on disk. Their entries are copied into
                    // ImportedDocuments before the list file itself is queued for deletion.
                    if (rootFolderFiles[i] == Path.Combine(projectDirectory, "SavedPdf.txt") ||
                        rootFolderFiles[i] == Path.Combine(projectDirectory, "SavedVideos.txt"))
                    {
                        TxtFilesCopyContentToDestinationFolder(rootFolderFiles[i],
                            GetImportedDocumentsFolder());
                    }
                    
                    filesToDelete.Add(rootFolderFiles[i]);
                }
            }

            string[] allProjectFolders = Directory.GetDirectories(projectDirectory);
            for (int i = 0; i < allProjectFolders.Length; i++)
            {
                string folderFullPath = allProjectFolders[i];

                // Only these root folders are kept. Formations is compared by its combined path,
                // and BACKUP is kept so the backup just made is not deleted.
                if (folderFullPath == dosimetryPath ||
                    folderFullPath == exportsPath ||
                    folderFullPath == internalObjectsPath ||
                    folderFullPath == vrLearningsPath ||
                    folderFullPath == Path.Combine(projectDirectory, "Formations") ||
                    folderFullPath == Path.Combine(projectDirectory, "BACKUP") ||
                    folderFullPath == internalDocumentsPath)
                {
                    continue;
                }

                if (operationsAreRequired == false)
                {
                    BackUpProject(projectDirectory);
                    operationsAreRequired = true;
                }

                operationMessageLogCatalog +=
                    $" - Detected a folder that shouldnt be in root, folder name is : " + folderFullPath + "\n";
                
                // Each stray folder is offered to both migrations; each returns at once unless the
                // folder name matches, for example 3DModels or session_du_<date>.
                TryProcessAncient3DModelsFolder(folderFullPath);
                TryProcessAncientSessionJourFolders(folderFullPath);

                foldersToDelete.Add(folderFullPath);
            }

            // Loose files directly in Exports only trigger the backup. They are neither logged nor
            // deleted.
            if (Directory.GetFiles(exportsPath).Length > 0 && operationsAreRequired == false)
            {
                BackUpProject(projectDirectory);
                operationsAreRequired = true;
            }

            string[] allExportsAlreadySortedFolders = Directory.GetDirectories(exportsPath);
            for (int i = 0; i < allExportsAlreadySortedFolders.Length; i++)
            {
                string folderFullPath = allExportsAlreadySortedFolders[i];

                if (folderFullPath == externalObjectsPath ||
                    folderFullPath == screenshotsPath ||
                    folderFullPath == exportedModelsPath)
                {
                    continue;
                }

                if (operationsAreRequired == false)
                {
                    BackUpProject(projectDirectory);
                    operationsAreRequired = true;
                }

                operationMessageLogCatalog +=
                    $" - Detected a folder that shouldnt be in Exports, folder name is : " + folderFullPath + "\n";
            }

            string[] allExternalObjectsAlreadySortedFolders = Directory.GetDirectories(externalObjectsPath);
            for (int i = 0; i < allExternalObjectsAlreadySortedFolders.Length; i++)
            {
                string folderFullPath = allExternalObjectsAlreadySortedFolders[i];

                if (folderFullPath == audioRecordingsPath)
                {
                    continue;
                }

                if (operationsAreRequired == false)
                {
                    BackUpProject(projectDirectory);
                    operationsAreRequired = true;
                }

                operationMessageLogCatalog +=
                    $" - Detected a folder that shouldnt be in ExternalObjects, folder name is : " + folderFullPath + "\n";
            }

            // ImportedImages lives under DefaultDE. Its SavedImages.txt list is copied into
            // ImportedDocuments on every call, whether or not a backup was needed.
            string importedImagesPath = DefaultSubFolder("ImportedImages");

            if (Directory.Exists(importedImagesPath))
            {
                var filePaths = Directory.GetFiles(importedImagesPath);
                if (filePaths.Length > 0)
                {
                    for (int i = 0; i < filePaths.Length; i++)
                    {
                        if (filePaths[i] == Path.Combine(importedImagesPath, "SavedImages.txt"))
                        {
                            TxtFilesCopyContentToDestinationFolder(filePaths[i], GetImportedDocumentsFolder());
                        }
                    }
                }
            }

            // Deletion happens only when a backup was taken, and only after the whole scan.
            // Folders go with their contents, and entries already gone are skipped.
            if (operationsAreRequired)
            {
                Debug.LogWarning($"[SessionManager : EnforceProjectFolderStructure] : The project\'s expected folder structure was corrupted, all data was be copied to a BACKUP folder. Please note the following inconsistencies : \n" + operationMessageLogCatalog);

                foreach (var file in filesToDelete)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                
                foreach (var folder in foldersToDelete)
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }

            }
        }

        /// <summary>
        /// Reads one file path per line. Blank lines and paths to missing files are skipped. A file
        /// whose name already exists in the destination is not copied, so when two listed files
        /// share a name the first one wins.
        /// </summary>
        private void TxtFilesCopyContentToDestinationFolder(string txtFullPath, string destinationFolder)
        {
            if (File.Exists(txtFullPath) == false)
            {
                return;
            }

            StreamReader reader = new StreamReader(File.Open(txtFullPath, FileMode.Open, FileAccess.Read));
            
            while (reader.Peek() >= 0)
            {
                var path = reader.ReadLine();
                if (path == String.Empty)
                {
                    continue;
                }
                if (File.Exists(path))
                {
                    var file = Path.GetFileName(path);
                    string destinationPath = Path.Combine(destinationFolder, file);
                    if (File.Exists(destinationPath) == false)
                    {
                        File.Copy(path, destinationPath);
                    }
                }
            }

            reader.Close();
        }

        private void TryProcessAncient3DModelsFolder(string folderFullPath)
        {
            // The folder name is the last segment after splitting on backslashes; any other name
            // leaves the folder untouched.
            string[] splitPath = folderFullPath.Split('\\');
            if (splitPath[^1] != "3DModels")
            {
                return;
            }
            
            DirectoryInfo sourceDirectory = new DirectoryInfo(folderFullPath);
            DirectoryInfo targetDirectory = new DirectoryInfo(GetInternalObjectsFolderPath());

            // Files land in InternalObjects with their subfolder layout kept, replacing files of
            // the same name there.
            CopyAllRecursive(sourceDirectory, targetDirectory, "");
        }

        private void TryProcessAncientSessionJourFolders(string sessionDuFolderFullPath)
        {
            // Handles folders named session_du_<date>, the same form FOLDERNAME_FORMAT produces.
            string[] splitPath = sessionDuFolderFullPath.Split('\\');
            if (splitPath[^1].StartsWith("session_du_") == false)
            {
                return;
            }

            string[] sessionDuFolderFiles = Directory.GetFiles(sessionDuFolderFullPath);
            
            for (int i = 0; i < sessionDuFolderFiles.Length; i++)
            {
                string file_name = Path.GetFileName(sessionDuFolderFiles[i]);
                if (file_name.StartsWith("objets_du_") && Path.GetExtension(sessionDuFolderFiles[i]) == ".msz")
                {
                    // For example objets_du_X.msz becomes AnnotationsMeasurements_X.msz in
                    // ExternalObjects, the same name form SaveAsCurrentSession writes, so
                    // Initialize imports it with the other session files. An existing target is
                    // never overwritten.
                    string newName = file_name.Replace("objets_du_", "AnnotationsMeasurements_");
                    string newFullPath = Path.Combine(GetExternalObjectsFolderPath(), newName);

                    if (File.Exists(newFullPath) == false)
                    {
                        File.Copy(sessionDuFolderFiles[i], newFullPath);
                    }
                }
            }

            string[] folders = Directory.GetDirectories(sessionDuFolderFullPath);
            for (int i = 0; i < folders.Length; i++)
            {
                string[] splitPathFolders = folders[i].Split('\\');
                string folderName = splitPathFolders[^1];
                // Only AudioRecordings and Screenshots subfolders are migrated; any other
                // subfolder stays behind and is deleted with its parent.
                if (folderName == "AudioRecordings" || folderName == "Screenshots")
                {
                    string[] sessionSubDuFolderFiles = Directory.GetFiles(folders[i]);
                    for (int j = 0; j < sessionSubDuFolderFiles.Length; j++)
                    {
                        string newFullPath = "";

                        if (folderName == "AudioRecordings")
                        {
                            newFullPath =
                                Path.Combine(GetAudioRecordingsFolderPath(),
                                    Path.GetFileName(sessionSubDuFolderFiles[j]));
                        }
                        else if (folderName == "Screenshots")
                        {
                            newFullPath =
                                Path.Combine(GetScreenshotsFolderPath(),
                                    Path.GetFileName(sessionSubDuFolderFiles[j]));
                        }

                        if (File.Exists(newFullPath) == false)
                        {
                            File.Copy(sessionSubDuFolderFiles[j], newFullPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the whole project folder into &lt;project&gt;/BACKUP, replacing files of the same
        /// name from an earlier backup. BACKUP is skipped so it is not copied into itself.
        /// </summary>
        private void BackUpProject(string sourceDirectory)
        {
            string backUpDestinationPathFolder = Path.Combine(sourceDirectory, "BACKUP");
            Directory.CreateDirectory(backUpDestinationPathFolder);
            
            DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(sourceDirectory);
            DirectoryInfo targetDirectoryInfo = new DirectoryInfo(backUpDestinationPathFolder);
            CopyAllRecursive(sourceDirectoryInfo, targetDirectoryInfo, "BACKUP");
        }

        /// <summary>
        /// Copies files, overwriting existing ones, then recurses into each subfolder. A folder
        /// named folderNameToIgnore is skipped both when passed in and when met as a subfolder.
        /// </summary>
        private void CopyAllRecursive(DirectoryInfo source, DirectoryInfo target, string folderNameToIgnore)
        {
            if (source.Name == folderNameToIgnore)
                return;

            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fileInfo in source.GetFiles())
            {
                fileInfo.CopyTo(Path.Combine(target.FullName, fileInfo.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo subDir in source.GetDirectories())
            {
                if (subDir.Name == folderNameToIgnore) continue;
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(subDir.Name);
                CopyAllRecursive(subDir, nextTargetSubDir, folderNameToIgnore);
            }
        }

        /// <summary>
        /// Drops any earlier lists and group; items referenced only by them are no longer part of
        /// the session.
        /// </summary>
        private void InitializeSessionReferences()
        {
            //List of the previous sessions
            m_previousSessions = new List<RvDEItemGroup>();

            m_currentSession = new RvDEItemGroup();
            m_currentSession.Name = CURRENT_SESSION_NAME;
            
            //List of elements of the current session
            m_currentSessionItems = new List<RvDEItem>();
        }

        /// <summary>
        /// Looks for the default model database file. If it cannot find it, it creates it
        /// </summary>
        public void TryCreateDEEmptyResourcesFiles()
        {
            // Writes a model table from the current in-memory items only when the default model
            // database file does not exist yet; an existing file is left alone.
            var existingResFile = new FileInfo(m_resPack.GetDefaultRes().GetModelDbPath());
            if (!existingResFile.Exists)
            {
                TempSaveCurrentDeModelDataBase(existingResFile);
            }
        }
        
        //store new object from item already edited
        //theEditable should not be an annotation
        //make sure item is not null
        public void OnEditableUpdate(RvDEItem theEditable, ActionType actionType) {
            // Same as the three-argument form with saveChanges true.
            OnEditableUpdate(theEditable, actionType, true);
        }
        
        /// <summary>
        /// Takes a snapshot of the editable with ToItem (none for REMOVE) and compares it with the
        /// snapshot recorded at its last display. On a difference, it displays the new snapshot and
        /// destroys the old context. It then updates m_currentSessionItems by the old snapshot's
        /// position, and saves today's session file when initialised. Import items and null are
        /// rejected, and items from previous sessions are redisplayed but never listed.
        /// </summary>
        public void OnEditableUpdate(RvDEItem theEditable, ActionType actionType, bool saveChanges) {
            //should not contains any VSImportItem
            if (theEditable is VsImportItem)
            {
                Debug.LogError("[SessionMan] We shouldn't save VsImportItem via this method. Use OnEditableUpdateVsImport instead!");
                return;
            }
            
            var previousContext = (VSDisplayContext) default;
            RvDEItem referenceItem = default;

            if (theEditable == null)
            {
                Debug.LogError("[SessionManager] On Editable Update : the editable can't be null. Action requested was " + actionType);
                return;
            }
            
            // A REMOVE has no new snapshot, so nothing is displayed and only the old context is
            // destroyed.
            RvDEItem newItem = actionType == ActionType.REMOVE ? null : theEditable.ToItem();
            
            // The old snapshot is the target of the context stored by the last Display for this
            // same editable; a first ADD finds none.
            if (sessionREPS.TryGetValue(theEditable, out previousContext))
            {
                referenceItem = previousContext.target as RvDEItem;
            }

            var hasNewItem = newItem != null;
            var hasReferenceItem = referenceItem != null;
            bool saveToSession = m_initialized;

            // An unchanged snapshot is neither redisplayed nor undisplayed. The session is then
            // saved only for CHANGE, so an ADD of an already shown, unchanged item updates the
            // list without saving.
            if (hasNewItem && newItem.Equals(referenceItem))
            {
                saveToSession &= actionType == ActionType.CHANGE;
                hasNewItem = hasReferenceItem = false;
            }
                
            
            //destroy previous context
            if (hasNewItem)
            {
                // Display overwrites this editable's entry in sessionREPS, so the new context
                // replaces the old one before the old one is destroyed.
                Display(theEditable, newItem, m_currentSessionHolder, VSDisplayContext.DisplayType.DEFAULT);
            }

            if (hasReferenceItem)
            {
                UnDisplay(previousContext);
            }
           
            // For a REMOVE the snapshot is null, so its root is null and this test fails unless a
            // null group is listed; removals always reach the list update.
            if (IsPreviousSession(newItem))
            {
                return;
            }

            // Lookup is by the old snapshot. For a first ADD that snapshot is null, giving -1, so
            // the new snapshot is appended.
            int itemIndex = m_currentSessionItems.IndexOf(referenceItem);

            switch (actionType)
            {
                case ActionType.ADD:
                    //avoid having multiple items with the same UUID that would overwrite each other at export
                    if (itemIndex != -1)
                    {
                        // Replacing keeps a single entry per item, so two entries with the same
                        // UUID cannot overwrite each other at export.
                        Debug.LogWarning("The action is ADD but we've found an existing Item");
                        m_currentSessionItems[itemIndex] = newItem;
                    }
                    else
                    {
                        m_currentSessionItems.Add(newItem);
                    }

                    break;
                case ActionType.REMOVE:
                    if (itemIndex != -1)
                    {
                        m_currentSessionItems.RemoveAt(itemIndex);
                    }
                    else
                    {
                        Debug.LogErrorFormat(
                            "Trying to remove {0} from the current Session but couldn't find it in the item List of the current Session.", referenceItem?.Name ?? "No Name");
                    }

                    break;
                case ActionType.CHANGE:
                    if (itemIndex != -1)
                    {
                        m_currentSessionItems[itemIndex] = newItem;
                    }
                    else
                    {
                        // A CHANGE for an item not yet listed is treated as an ADD.
                        Debug.LogWarning("The action is CHANGE but we've not found an existing Item");
                        m_currentSessionItems.Add(newItem);
                    }
                    
                    break;
                default:
                    // Only reachable with an integer cast to ActionType outside its defined
                    // values.
                    throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null);
            }

            // Both the manager's initialisation and the caller's flag are needed before the
            // session file is written.
            if (saveToSession && saveChanges)
            {
                SaveAsCurrentSession();
            }
        }

        /// <summary>
        /// Follows the parent groups up to the root. The result is true only when that root is one
        /// of the groups loaded as previous sessions; a null item or an orphan gives false.
        /// </summary>
        private bool IsPreviousSession(RvDEItem  newItem)
        {
            RvDEItemGroup root = newItem?.ParentGroup?.GetRoot();
            return !m_previousSessions.IsNullOrEmpty() && m_previousSessions.Contains(root);
        }

        /// <summary>
        /// The VSContext of vsImport is only ReplacedBy unDisplayed as it's a static element in the model table.
        /// In case a model is currently being deleted, the delete from SessionManager triggers this method with context
        /// </summary>
        /// <param name="theEditable"></param>
        /// <param name="newItem"></param>
        /// <param name="holder"></param>
        private VSDisplayContext Display(IExportToDEItem theEditable, RvDEItem newItem, GameObject holder, VSDisplayContext.DisplayType displayType, Action onDisplay = null) {
            // Builds the context, attaches the optional one-time display callback and records it
            // under the editable, so the next OnEditableUpdate for that editable can compare
            // against and destroy it.
            var item = new VSDisplayContext(newItem, displayType, holder);
            if(onDisplay != null) item.AddOnDisplayOnce(onDisplay);
            sessionREPS[theEditable] = item;
            if (DisplayMan == null) DisplayMan = GlobalManager.Instance.DisplayManager;
            // The display is asynchronous. Callers here ignore the returned context and rely on
            // the sessionREPS entry instead.
            DisplayMan.DisplayAsync(item, false);
            return item;
        }

        private void UnDisplay(VSDisplayContext previous)
        {
            // Destruction is asynchronous as well. The sessionREPS entry that pointed to this
            // context is left for Display to overwrite.
            if (DisplayMan == null) DisplayMan = GlobalManager.Instance.DisplayManager;
            DisplayMan.DestroyAsync(previous);
        }

        /// <summary>
        /// Releases nothing: holders, event subscriptions and session lists stay as they are.
        /// </summary>
        public override void Destroy()
        {
        }

        //saving any items created or imported in the session
        //if objectsOfType is empty all items are acceptable
        internal bool SaveItems(FileInfo destination, string groupName, params Type[] objectsOfType)
        {
            // Locking this makes a save wait for any other save, model table write or export
            // running on another thread.
            RvDEItemGroup group;
            lock (this)
            {
                group = new RvDEItemGroup();
                group.Name = groupName;

                m_currentSessionItems.ForEach(item =>
                {
                    bool acceptable = false;
                    // With types given, an item is kept when any of them is assignable from its
                    // runtime type. For example, passing RvLineItem keeps line items and their
                    // subclasses; with no types, every session item is kept.
                    if (objectsOfType.Length > 0)
                    {
                        Type sender = item.GetType();
                        foreach (Type type in objectsOfType)
                        {
                            if (type.IsAssignableFrom(sender)) acceptable = true;
                        }
                    }
                    else acceptable = true;

                    if (acceptable) group.addChild(item);
                });
                
                VSExportMSZ exporter = new(group);
                // The export result is returned only after the group's content has been moved back
                // under the current session group.
                var exportSucceeded = exporter.SaveToFile(destination);

                // Reparent current type RvDEItem to current group
                group.GetItems().ForEach(m_currentSession.addChild);

                // Reparent current type RvDEItemGroup to current group
                group.GetSubGroups().ForEach(m_currentSession.addChild);
                return exportSucceeded;
            }
        }

        internal bool SaveAsCurrentSession()
        {
            // Today is read once when the manager is built, so a session running past midnight
            // keeps writing the earlier date's file and group name. That name is the one
            // Initialize compares, so the file reloads into the current session the same day and
            // becomes a previous session on later days.
            string groupName = string.Format(GROUPNAME_FORMAT, GroupNameFromDate(Today));
            FileInfo mszFile = new FileInfo(Path.Combine(GetExternalObjectsFolderPath(), FileNameFromDate(Today)));

            return SaveItems(mszFile, groupName);
        }

        private static string GroupNameFromDate(DateTime dateTime)
        {
            // Group names reuse the export date format so they match the dates inside
            // FOLDERNAME_FORMAT and FILENAME_FORMAT.
            return dateTime.ToString(VSExportMSZ.DATE_FORMAT);
        }

        private static string FolderNameFromDate(DateTime dateTime)
        {
            string dateString = dateTime.ToString(VSExportMSZ.DATE_FORMAT);
            return string.Format(FOLDERNAME_FORMAT, dateString);
        }

        private static string FileNameFromDate(DateTime dateTime)
        {
            string dateString = dateTime.ToString(VSExportMSZ.DATE_FORMAT);
            return string.Format(FILENAME_FORMAT, dateString);
        }
        
        private void InitializeModelsLocalDatabase()
        {
            // Cleared before the new read starts, so a reader never takes an earlier read's tables
            // for the new ones.
            ModelTableRead = false; // a new read: what an earlier one read is no longer the table
            m_modelTableInitProcess = Task.Run(() =>
            {
                // Copies the res file list into an array, so files added while importing do not
                // shift which result belongs to which file.
                var resourcesFiles = new VsResourcesFile[m_resPack.GetAllResFiles().Count];
                m_resPack.GetAllResFiles().CopyTo(resourcesFiles);
                
                foreach (var resFile in resourcesFiles)
                {
                    // Every model table is emptied before import, so reading twice does not
                    // duplicate items.
                    resFile.InitializeModelTableReferences(); //reinit all model tables to empties
                }
                
                var numberOfResFiles = resourcesFiles.Length;
                var paths = new string[numberOfResFiles];
                for (int i = 0; i < numberOfResFiles; i++)
                {
                    paths[i] = resourcesFiles[i].GetModelDbPath();
                }
                // Paths are in the same order as resourcesFiles, so ReadAllResourcesModelTable can
                // pair group i with file i. The lambda returns true without waiting for the
                // import.
                VSImporter.multiImport(paths, false, false, VsImportItem.VSItemDataType.User, false, true).ContinueWith(task => { ReadAllResourcesModelTable(task,resourcesFiles); });
                return true;
            });
        }

        public void ImportNewResFolder(VsResourcesFile newFile)
        {
            // Emptied before each import so it lists only what this folder brings;
            // ReadExternalResourceModelTable refills it.
            m_newModelsImported.Clear();
            
            string path = newFile.GetModelDbPath();

            VSImporter.multiImport(new[] {path}, false, false, VsImportItem.VSItemDataType.User, false, true)
                .ContinueWith(task => ReadExternalResourceModelTable(task, newFile));
        }
        
        /// <summary>
        /// Has no await, so it runs synchronously and only starts displaying each import item of
        /// the unit.
        /// </summary>
        public async Task LoadModelDatabaseFormation(FormationUnit unit)
        {
            m_newModelsImported.Clear();

            ReadFormationModelTable(unit.GetImportItems());
        }
        
        /// <summary>
        /// Also synchronous; it only starts the display of the one item.
        /// </summary>
        public async Task LoadModelFormation(VsImportItem item)
        {
            m_newModelsImported.Clear();

            DisplaySingleModel(item);
        }
        
        public async Task LoadModelDatabaseFormation(FormationStep step)
        {
            m_newModelsImported.Clear();

            // The step's items must be loaded from its msz before they can be displayed.
            await step.LoadItemsFromMszAsync();

            GlobalManager.Instance.SessionManager.ReadFormationModelTable(step.GetImportItems());
        }

        private void ReadAllResourcesModelTable(Task<List<RvDEItemGroup>> task, VsResourcesFile[] resourcesFiles)
        {
            // Runs after the import task has finished; reading Result of a faulted import throws
            // here.
            var groups = task.Result;

            // With no groups there is nothing to pair, so the tables count as read and no
            // documents or API objects are displayed.
            if (groups.IsNullOrEmpty())
            {
                ModelTableRead = true;
                return;
            }
            
            // Returns without setting ModelTableRead, so anything waiting on it keeps waiting.
            if(groups.Count != resourcesFiles.Length)
            {
                Debug.LogError("[ReadModelTable] OnInit : expected same length between groups and resourceFiles");
                return;
            }

            // Set when an item type expected only in the default res file is found in another
            // file. Such items are still kept, and the flag triggers a rewrite of the default res
            // file at the end.
            var anyItemWasString = false;
            for (var i = 0; i < groups.Count; i++)
            {
                var group = groups[i];

                List<VsImportItem> vsImportItems = new List<VsImportItem>();
                var resFile = resourcesFiles[i];
                var isFromDefaultResFile = resFile == m_resPack.GetDefaultRes();
                foreach (var item in group.GetItems())
                {
                    switch (item)
                    {
                        case VsImportItem vsImportItem:
                            vsImportItem.SetResFile(resFile);

                            // Every import item goes into vsImportItems before the duplicate
                            // check, so the skip below only affects the non-user list.
                            vsImportItems.Add(vsImportItem);

                             // Non-user items are de-duplicated by OriginPath against the res
                             // file's non-user list; user items are always added.
                             if(vsImportItem.ItemDataType != VsImportItem.VSItemDataType.User) // only User item should be kept))
                             {
                                 bool alreadyExists = false;
                                 if (!resFile.GetNonUserModelsInLocalDataBase().IsNullOrEmpty())
                                 {
                                     foreach (VsImportItem nonUserItem in resFile.GetNonUserModelsInLocalDataBase())
                                     {
                                         if (nonUserItem.OriginPath.Equals(vsImportItem.OriginPath))
                                         {
                                             alreadyExists = true;
                                             break;
                                         }
                                     }
                                 }

                                 if (alreadyExists)
                                 {
                                     // Continues the loop over items, not the switch, so this item
                                     // is not added to the non-user list again.
                                     continue;
                                 }
                
                                 resFile.AddToNonUserModelsInLocalDataBase(vsImportItem);
                             }
                             else
                             {
                                 resFile.AddToUserModelsInLocalDataBase(vsImportItem);
                             }
                             
                            break;

                        case VsDeSegmentationItem vsDeSegmentationItem:
                            if (!isFromDefaultResFile)
                            {
                                Debug.LogError("[ReadModelTable] OnInit : SegmentationItem should only be in MainLocalDeResourceFile");
                                anyItemWasString = true;
                            }
                            m_currentSegmentationDataBaseItems.Add(vsDeSegmentationItem);
                            break;
                        case RvAnnotation3DItem rvAnnotationItem:
                            if (!isFromDefaultResFile)
                            {
                                Debug.LogError("[ReadModelTable] OnInit : Annotation3dItem should only be in MainLocalDeResourceFile");
                                anyItemWasString = true;
                            }

                            m_currentAnnotationInstantiatedDocumentsDataBaseItems.Add(rvAnnotationItem);

                            break;
                        case RvDEStrokeItem vsStroke:
                            if (!isFromDefaultResFile)
                            {
                                Debug.LogError("[ReadModelTable] OnInit : StrokeItem should only be in MainLocalDeResourceFile");
                                anyItemWasString = true;
                            }
                            m_strokeItems.Add(vsStroke);
                            break;
                        case RvDEItemAPI apiItem:
                            if (!isFromDefaultResFile)
                            {
                                Debug.LogError("[ReadModelTable] OnInit : APIItems here should only be in MainLocalDeResourceFile");
                                anyItemWasString = true;
                            }
                            // Audio sources are re-pointed to the default res file and registered
                            // in its audio dictionary before joining the workspace.
                            if(item is RvAudioSourceItem audioSource)
                            {
                                VsResourcesFile newResFile = m_resPack.GetDefaultRes();
                                audioSource.SetResFile(newResFile);
                                newResFile.FillAudioDictionaryOnReloadingItems(audioSource);
                            }

                            m_sessionApiWorkspace.AddApiItem(apiItem);
                            break;
                        default:
                            DebugUtil.Log(LogType.Error, "[SessionManager] An item other than VsImportItem,VsDeSegmentationItem,Stroke,Annotation,API inside the model table is not allowed");
                            break;
                    }
                }

                // Each res file receives its own import items and is written before the next group
                // is handled.
                resFile.AddItemToModelDataBaseAndImportedItems(vsImportItems);
                resFile.WriteFile();
            }
            
            if (anyItemWasString)
            {
                m_resPack.GetDefaultRes().WriteFile();
            }

            // Documents and API objects are displayed now, or when their managers finish
            // initialising. ModelTableRead is set last, after both are handed off.
            DisplaySessionDocumentsOnFileLoaderManagerInit();
            DisplayApiObjectsOnApiManagerInit();
            ModelTableRead = true;
        }

        private void DisplaySessionDocumentsOnFileLoaderManagerInit()
        {
            // If the file loader is already up, documents are displayed now; otherwise the display
            // waits for its initialised event.
            if (GlobalManager.Instance.FileLoaderManager.Initialized)
            {
                DisplaySessionDocuments();
                return;
            }
            GlobalManager.Instance.FileLoaderManager.OnFileLoaderManagerInitialized += DisplaySessionDocuments;
        }

        private void DisplaySessionDocuments()
        {
            // Each document is displayed under the Documents holder and recorded in sessionREPS
            // under itself.
            foreach (RvAnnotation3DItem externalItem in m_currentAnnotationInstantiatedDocumentsDataBaseItems)
            {
                Display(externalItem, externalItem.ToItem(), m_currentDocumentsHolder, VSDisplayContext.DisplayType.DEFAULT);
            }
        }

        private void DisplayApiObjectsOnApiManagerInit()
        {
            // As with documents: display now if the API manager is ready, otherwise on its
            // initialised event.
            if (GlobalManager.Instance.APIManager.Initialized)
            {
                GlobalManager.Instance.APIManager.DisplayAll();
                return;
            }
            GlobalManager.Instance.APIManager.OnInitialized += GlobalManager.Instance.APIManager.DisplayAll;
        }

        //fill model table resources
        private void ReadExternalResourceModelTable(Task<List<RvDEItemGroup>> task, VsResourcesFile resourcesFile)
        {
            // Unlike the startup read, this takes one res file and flattens every group's items
            // into one list.
            var groups = task.Result;

            // An empty result marks the tables read but leaves m_newModelTableInitProcess unset.
            if (groups.IsNullOrEmpty())
            {
                ModelTableRead = true;
                return;
            }
            
            var items = new List<RvDEItem>();
            foreach (RvDEItemGroup group in groups)
            {
                var itemsInGroup = group.GetItems();
                if (itemsInGroup.IsNullOrEmpty() == false)
                {
                    items.AddRange(itemsInGroup);
                }
            }
            
            Debug.Log($"[DEBUG] Count of model tables = {groups.Count}; Count of items = {items.Count}");
            
            List<VsImportItem> vsImportItems = new List<VsImportItem>();
            foreach (var item in items)
            {
                // Dispatch as in ReadAllResourcesModelTable, but without the default-file checks.
                switch (item)
                {
                    case VsImportItem vsImportItem:
                        vsImportItem.SetResFile(resourcesFile);

                        vsImportItems.Add(vsImportItem);

                        if(vsImportItem.ItemDataType != VsImportItem.VSItemDataType.User) // only User item should be kept))
                        {
                            bool alreadyExists = false;
                            if (!resourcesFile.GetNonUserModelsInLocalDataBase().IsNullOrEmpty())
                            {
                                foreach (VsImportItem nonUserItem in resourcesFile.GetNonUserModelsInLocalDataBase())
                                {
                                    if (nonUserItem.OriginPath.Equals(vsImportItem.OriginPath))
                                    {
                                        alreadyExists = true;
                                        break;
                                    }
                                }
                            }

                            if (alreadyExists)
                            {
                                // Skips the rest of this item, so a duplicate non-user model is
                                // also left out of m_newModelsImported.
                                continue;
                            }
                
                            resourcesFile.AddToNonUserModelsInLocalDataBase(vsImportItem);
                            
                        }
                        else
                        {
                            resourcesFile.AddToUserModelsInLocalDataBase(vsImportItem);
                        }
                        
                        m_newModelsImported.Add(vsImportItem);

                        break;
                    case VsDeSegmentationItem vsDeSegmentationItem:
                        m_currentSegmentationDataBaseItems.Add(vsDeSegmentationItem);
                        break;
                    case RvAnnotation3DItem externalItem:
                        m_currentAnnotationInstantiatedDocumentsDataBaseItems.Add(externalItem);
                        break;
                    case RvDEStrokeItem vsStroke:
                        m_strokeItems.Add(vsStroke);
                        break;
                    case RvDEItemAPI itemAPI:
                        m_sessionApiWorkspace.AddApiItem(itemAPI);
                        break;
                    default:
                        DebugUtil.Log(LogType.Error, "[SessionManager][VsImportItem] An item other than VsImportItem inside the model table is not allowed");
                        break;
                }
            }
            // Unlike the startup read, the res file is not written here.
            resourcesFile.AddItemToModelDataBaseAndImportedItems(vsImportItems);
            
            m_newModelTableInitProcess = true;
        }
        
        public void ReadFormationModelTable(List<VsImportItem> items)
        {
            foreach (var item in items)
            {
                // Each item keeps its formation display context, so later formation code can reach
                // the displayed model through the item.
                var context = new VSDisplayContext(item, VSDisplayContext.DisplayType.FormationMain);
                GlobalManager.Instance.DisplayManager.DisplayAsync(context);
                item.SetMainDisplayContextFormation(context);
            }
        }
        
        private void DisplaySingleModel(VsImportItem item)
        {
            // The context is not stored anywhere; only the cancel handler below holds it,
            // cancelling the display and then destroying it.
            var context = new VSDisplayContext            
                (item, VSDisplayContext.DisplayType.FormationMain);
            GlobalManager.Instance.DisplayManager.DisplayAsync(context);
            item.OnImportCancelled += () =>
            {
                context.Cancel();
                context.Destroy();
            };
        }

        private void FindIfItemExistsAlready(VsImportItem item)
        {
            item.GetResFile().GetImportItemByUuid(item.GetUuid());
        }

        /// <summary>
        /// Currently used by formation to find the VsImportItem result from a vsresPack to add in its Dossier
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public VsImportItem GetGlobalImportItemByUuid(string uuid)
        {
            // Searches the res files in the pack's order and returns the first match, or null when
            // no file has that UUID.
            VsImportItem toReturn = null;
            foreach (VsResourcesFile resFile in m_resPack.GetAllResFiles())
            {
                toReturn = resFile.GetImportItemByUuid(uuid);
                if (toReturn != null)
                {
                    break;
                }
            }

            return toReturn;
        }

        //we assume here VsImportItem should have a parent group git 
        //find VsImportItem in one of the VsResFile of the Project or of the session
        public VsImportItem GetVsImportItemInImportedOnly(RvDEItemGroup group)
        {
            // Returns the first import item, across all res files and all lists, whose linked
            // group is the one given; null when none matches.
            foreach (VsResourcesFile resFile in m_resPack.GetAllResFiles())
            {
                foreach (List<VsImportItem> itemList in resFile.VsImportItemsDictionary.Values)
                {
                    foreach (VsImportItem importItem in itemList)
                    {
                        if (importItem.ItemGroupLinked == group)
                        {
                            return importItem;
                        }
                    }
                }
            }

            return null;
        }

        public VsImportItem GetVsImportItemInImportedOrProject(RvDEItemGroup group)
        {
            //we don't take in account Import in progress..
            //we assume here VsImportItem should have a parent group git 
            VsImportItem itemImport = GetVsImportItemInImportedOnly(group);
            if (itemImport != null)
            {
                return itemImport;
            }
            
            //find VsImportItem in one of the VsImportItem of the project or session
            var projectImportItems = GlobalManager.Instance.Manager3D.GetProjectImportItems();
            foreach (VsImportItem item in projectImportItems)
            {
                if (item.ItemGroupLinked == group)
                {
                    return item;
                }
            }
            return null;
        }
        
        //VsImport item should never be added or removed anyway so might be useless
        public void OnEditableUpdateVsImport(VsImportItem importItem, ActionType actionType, bool saveChanges = true)
        {
            // Null items and items without a res file are logged and ignored.
            if (importItem == null)
            {
                Debug.LogError("[SessionManager] On Editable Update : the editable can't be null. Action requested was " + actionType);
                return;
            }

            VsResourcesFile itemResFile = importItem.GetResFile();
            if (itemResFile == null)
            {
                Debug.LogError("Res file is null for importItem at " + importItem.ModelPath + " with type : " + importItem.ItemDataType);
                return;
            }

            switch (actionType)
            {
                case ActionType.ADD:
                    // If the default model folder has no file of that name, the model is copied
                    // there and ModelPath becomes the bare file name. For example C:\x\pump.fbx is
                    // copied to <model folder>\pump.fbx and ModelPath becomes pump.fbx. If a file
                    // of that name already exists, ModelPath is kept unchanged.
                    var originFileCopy = new FileInfo(importItem.ModelPath);
                    string pathToCopy = Path.Combine(m_resPack.GetDefaultRes().GetModelFolderPath(), originFileCopy.Name);
                    if (!new FileInfo(pathToCopy).Exists)
                    {
                        File.Copy(originFileCopy.FullName, pathToCopy);
                        importItem.ModelPath = originFileCopy.Name; 
                    }

                    // The item goes into its own res file's model table, then the ADD continues
                    // into the CHANGE save.
                    itemResFile.AddImportItemToModelTable(importItem);
                    goto case ActionType.CHANGE;
                case ActionType.REMOVE:
                    // Formation items leave here without being removed or saved.
                    if (importItem.ItemDataType == VsImportItem.VSItemDataType.Formation) return;
                    itemResFile.RemoveImportItemFromModelTable(importItem);
                    goto case ActionType.CHANGE;
                case ActionType.CHANGE:
                    // With saveChanges false, an ADD or REMOVE changes the table in memory only.
                    if (!saveChanges) return;
                    // Non-formation items are saved to their model table. Formation items are
                    // saved only when their data allows it and this user holds the lock on the
                    // formation's res file; otherwise an open formation menu shows a locked notice
                    // and nothing is saved.
                    if (importItem.ItemDataType != VsImportItem.VSItemDataType.Formation)
                    {
                        SaveCurrentModelDataBase(importItem);
                    }
                    else if (importItem.ItemDataType == VsImportItem.VSItemDataType.Formation && importItem.GetCurrentFormationData().CanBeSaved)
                    {
                        switch (importItem.FormationData)
                        {
                            case FormationUnit unit:
                            {
                                if (!unit.GetParentResFile().IsLockedByMe())
                                {
                                    if (unit.GetFormationMenu() != null)
                                    {
                                        NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Tablette", "FormationLocked"));
                                    }
                                    return;
                                }
                                break;
                            }
                            case FormationStep step:
                            {
                                if (!step.ParentFormationUnit.GetParentResFile().IsLockedByMe())
                                {
                                    if (step.GetFormationMenu() != null)
                                    {
                                        NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Tablette", "FormationLocked"));
                                    }
                                    return;
                                }
                                break;
                            }
                        }

                        SaveFormationModelDataBase(importItem);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null);
            }
        }

        public void ExportSelectedUserModels(string path, List<VsImportItem> listToExport, bool isExport = true)
        {
            // Serialised with the other saves, because UUIDs are changed on live items during
            // export.
            lock (this)
            {
                string internalObjectsPath;
                string dossierPath;
                // An export creates a folder named
                // Models_<day>_<month>_<year>_<hour>h<minute>min<second>sec, without zero padding,
                // holding InternalObjects. Otherwise the folder containing path is used, and its
                // InternalObjects folder is expected to exist.
                if (isExport)
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    
                    var folderName = "Models_" +
                                     DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + "_" +
                                     DateTime.Now.Hour + "h" + DateTime.Now.Minute + "min" + DateTime.Now.Second + "sec";
                    dossierPath = Path.Combine(path, folderName);
                    
                    Directory.CreateDirectory(dossierPath);
                    
                    internalObjectsPath = Path.Combine(dossierPath, "InternalObjects");
                    if (!Directory.Exists(internalObjectsPath))
                    {
                        Directory.CreateDirectory(internalObjectsPath);
                    }
                }
                else
                {
                    dossierPath = Path.GetDirectoryName(path);
                    internalObjectsPath = Path.Combine(dossierPath, "InternalObjects");
                }

                var fileName = "resources_instances.msz";
                var file = new FileInfo(Path.Combine( dossierPath, fileName));

                RvDEItemGroup group = new RvDEItemGroup();
                group.Name = "Model Table";

                List<String> oldModelUuid = new List<string>();
                listToExport.ForEach(item =>
                {
                    // Model files are copied from each item's own res model folder; a file already
                    // present in the target is kept.
                    string pathToCopy = Path.Combine(internalObjectsPath, item.ModelPath);
                    if (!File.Exists(pathToCopy))
                    {
                        File.Copy(
                            Path.Combine(item.GetResFile().GetModelFolderPath(), item.ModelPath),
                            pathToCopy);
                    }
                    
                    if (isExport)
                    {
                        oldModelUuid.Add(item.GetUuid());
                        // The new UUID makes the exported table describe distinct models; the old
                        // UUIDs are kept in order so they can be restored afterwards.
                        item.CreateNewUuid(); // we want to export an utterly different model
                    }
                    
                    group.addChild(item);
                });
                
                // Writes a resources file in the target folder, then saves the model table as
                // resources_instances.msz beside it.
                VsResourcesFile vsRes = new VsResourcesFile(dossierPath, true);
                vsRes.WriteFile(dossierPath);
                
                VSExportMSZ exporter = new(group);
                exporter.SaveToFile(file);

                vsRes.SetModelTable(group);

                int i = 0;
                if (isExport)
                {
                    // Restores each item's UUID by position, relying on listToExport keeping the
                    // order in which the old UUIDs were stored.
                    listToExport.ForEach(item=>
                    {
                        item.SetUuid(oldModelUuid[i]);
                        i++;
                    });
                
                    try
                    {
                        // Opens the export folder for the user; a failure to start the explorer is
                        // only written to the console.
                        System.Diagnostics.Process.Start("explorer.exe", dossierPath);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error opening directory: " + ex.Message);
                    }
                }
            }
        }

        //Saving changes concerning formation into formation folder
        private void SaveFormationModelDataBase(VsImportItem item)
        {
            var file = new FileInfo(item.FormationData.m_instances.FullName);//file for storing instances
            
            // Delegates the whole save to the item's formation data.
            item.FormationData.SaveFormation();
        }
        
        private void SaveFormationAPIDataBase(RvDEItemAPI item)
        {
            var file = new FileInfo(item.FormationData.m_instances.FullName);//file for storing instances
            // As for import items, the formation data saves itself.
            item.FormationData.SaveFormation();
        }

        //Saving any changes to the current Model Data Base
        private void SaveCurrentModelDataBase(VsImportItem item)
        {
            // Saves into the default model table when the item has no res file. A null res file is
            // logged except for Library3d items, which are saved there without a message.
            string templatePath = m_resPack.GetDefaultRes().GetModelDbPath();
            
            VsResourcesFile resFile = item.GetResFile();
            bool resFileIsNull = resFile == null;
            if (resFile == null && item.ItemDataType != VsImportItem.VSItemDataType.Library3d)
            {
                Debug.LogError("[SavingModelDataBase] ResFile of item " + item.ModelPath + " is null");
            }
            
            var currentModelTablePath = resFileIsNull
                ? templatePath
                : resFile.GetModelDbPath();

            // A read-only res file is skipped without saving.
            if (!resFileIsNull && !resFile.IsWriteable())
            {
                return;
            }
            
            FileInfo file = new FileInfo(currentModelTablePath);//file for storing instances

            
            // The default table is rebuilt from all in-memory items of the current project; any
            // other table goes through TempSaveToWritableDataBase, which checks its lock first.
            if (templatePath.Equals(currentModelTablePath))
            {
                TempSaveCurrentDeModelDataBase(file);
            }
            else
            {
                TempSaveToWritableDataBase(resFile, true);
            }
        }

        public void AddToAnnotationList(Annotation newAnnotation)
        {
            // Listeners are told only after the annotation is in the list.
            m_annotationList.Add(newAnnotation);
            AnnotationAdded.Invoke(newAnnotation);
        }

        //CALLED BY MENU ANNOTATION UI WHEN DELETE IS CLICKED
        public void RemoveAnnotation(Annotation annotation)
        {
            // Raised before removal, so listeners can still find the annotation in the list.
            AnnotationRemoved.Invoke(annotation);
            m_annotationList.Remove(annotation);
        }

        public void HideAnnotation(Annotation annotation)
        {
            OnHideAnnotation.Invoke(annotation);
        }
        
        public void ShowAnnotation(Annotation annotation)
        {
            OnShowAnnotation.Invoke(annotation);
        }

        public List<Annotation> GetAnnotationList()
        {
            return m_annotationList;
        }

        public void SetOldAndEmptyProject(bool b)
        {
            m_isOldAndEmptyProject = b;
        }

        public bool IsOldAndEmptyProject()
        {
            return m_isOldAndEmptyProject;
        }

        public void AddToLineList(VSLine vsLine)
        {
            // Keeps each line at most once in the list.
            if (!this.m_lineList.Contains(vsLine))
            {
                this.m_lineList.Add(vsLine);
            }
        }

        public void RemoveLine(VSLine vsLine)
        {
            // Removing a line that is not listed does nothing.
            if (this.m_lineList.Contains(vsLine))
            {
                this.m_lineList.Remove(vsLine);
            }
        }

        public List<VSLine> GetLineList()
        {
            return m_lineList;
        }

        /// <summary>
        /// Asks the room manager to refresh the item's line on the floor currently displayed;
        /// item.VsLine must already be set.
        /// </summary>
        public void InitializeRvLineItem(RvLineItem item)
        {
            //received item should have a referenced VSLine
            GlobalManager.Instance.RoomManager.UpdateLineDisplayOnCurrentDisplayedFloor(item.VsLine);
        }

        public void OnEditableUpdateSegmentation(VsDeSegmentationItem segmentationItem, ActionType actionType, bool saveChanges = true)
        {
            if (segmentationItem == null)
            {
                Debug.LogError("[SessionManager] On Editable Update : the editable can't be null. Action requested was " + actionType);
                return;
            }

            switch (actionType)
            {
                case ActionType.ADD:
                    // ADD rejects an item already listed, and REMOVE rejects one not listed. Both
                    // then fall through to the CHANGE save.
                    if (m_currentSegmentationDataBaseItems.Contains(segmentationItem))
                    {
                        Debug.LogError($"[SessionManager][VsDeSegmentationItem] Item already known. Can't add it : {segmentationItem.Name}");
                        return;
                    }
                    m_currentSegmentationDataBaseItems.Add(segmentationItem);
                    goto case ActionType.CHANGE;
                
                case ActionType.REMOVE:
                    
                    if (!m_currentSegmentationDataBaseItems.Contains(segmentationItem))
                    {
                        Debug.LogError($"[SessionManager][VsDeSegmentationItem] Item not known. Can't remove it : {segmentationItem.Name}");
                        return;
                    }
                    m_currentSegmentationDataBaseItems.Remove(segmentationItem);
                    goto case ActionType.CHANGE;
                
                case ActionType.CHANGE:
                    // Saved through the IModelDataBaseSaveable overload, which writes the whole
                    // table holding the item.
                    if (saveChanges) SaveCurrentModelDataBase(segmentationItem);
                    return;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null);
            }
        }

        //DO NOT USE THIS TO SAVE ANY ITEMS WITHOUT MODELTABLE ENTRIES
        //THIS METHOD IS USED TO GENERATE THE MODELTABLE FOR THE CURRENT SESSION AND SAVE IT TO DEFAULT RES FILE
        internal bool TempSaveCurrentDeModelDataBase(FileInfo destination)
        {
            // Rebuilds the default model table from every in-memory source, keeping only items
            // flagged IsFromCurrentDE: import items, segmentation, documents, strokes and API
            // items. It then writes the result to destination and installs it as the default res
            // file's table. The export result is returned; the res file write is not checked.
            lock (this)
            {
                var defaultResFile = m_resPack.GetDefaultRes();
                RvDEItemGroup group = new RvDEItemGroup();
                group.Name = "Model Table";
                defaultResFile.GetResAllImportItems().ForEach(item =>
                {
                    if (item.IsFromCurrentDE)
                    {
                        group.addChild(item);
                    }
                });
                m_currentSegmentationDataBaseItems.ForEach(item =>
                {
                    if (item.IsFromCurrentDE)
                    {
                        group.addChild(item);
                    }
                });
                m_currentAnnotationInstantiatedDocumentsDataBaseItems.ForEach(item =>
                {
                    if (item.IsFromCurrentDE)
                    {
                        group.addChild(item);
                    }
                });
                m_strokeItems.ForEach(item =>
                {
                    if (item.IsFromCurrentDE)
                    {
                        group.addChild(item);
                    }
                });
                m_sessionApiWorkspace.ApiItems.Keys.ForEach(item =>
                {
                    if (item.IsFromCurrentDE)
                    {
                        group.addChild(item);
                    }
                });
                
                Debug.Log("[TEST] nbr of items saved : " +group.Children.Count);
                // A drop from some children to none is logged as an error, as that usually means
                // the in-memory lists were emptied before saving.
                if (group.Children.Count == 0 && m_previousChildren > 0)
                {
                    Debug.LogError("[TEST] NO CHILDREN (only a valid error if you had children to save beforehand)");
                }

                m_previousChildren = group.Children.Count;

                var exportSucceeded = new VSExportMSZ(group).SaveToFile(destination);
                defaultResFile.WriteFile();
                defaultResFile.SetModelTable(group);
                return exportSucceeded;
            }
        }
        
        //Saving in currently used res files
        public void TempSaveToWritableDataBase(VsResourcesFile file, bool notification = false)
        {
            // Writes only when this user holds the file's lock and HadControl is false. Otherwise
            // a notice is shown, but only when not connected to a Photon room, and nothing is
            // saved.
            if (!file.IsLockedByMe() || file.HadControl)
            {
                if (PhotonNetworkManager.IsConnectedToRoom == false)
                {
                    string message =
                        LocalizationSettings.StringDatabase.GetLocalizedString("Basique", "AlreadyInUse");
                    NotificationManager.Get().CreateNotification(message);
                }
                return;
            }
            
            lock (this)
            {
                FileInfo destination = new FileInfo(file.GetModelDbPath());
                // Only import, segmentation and document items of this file are written; strokes
                // and API items are not part of this table.
                var group = new RvDEItemGroup() {Name = "Model Table"};
                foreach (VsImportItem item in file.GetResAllImportItems())
                {
                    group.addChild(item);
                }
                foreach (VsDeSegmentationItem item in file.GetResSegmentationItems())
                {
                    group.addChild(item);
                }
                foreach (RvAnnotation3DItem item in file.GetResAnnotationInstantiatedDocumentsItems())
                {
                    group.addChild(item);
                }

                VSExportMSZ exporter = new(group);
                exporter.SaveToFile(destination);
                file.WriteFile();
                // The file's instance date is set from the saved file's write time, taken after
                // the save.
                file.SetDateTimeInstance(destination.LastWriteTimeUtc);
                file.SetModelTable(group);
            }
        }
        
        public void SaveCurrentImportedDocsOnQuit()
        {
            // With no documents there is nothing to save.
            if (m_currentAnnotationInstantiatedDocumentsDataBaseItems.IsNullOrEmpty())
            {
                return;
            }
            
            // The first document only selects which model table to write; that whole table is
            // rewritten, so saving it covers every document in the same res file.
            RvAnnotation3DItem importedDocumentItem = m_currentAnnotationInstantiatedDocumentsDataBaseItems[0];
            SaveCurrentModelDataBase(importedDocumentItem);
        }
        
        //Saving any changes to the current Model Data Base
        private void SaveCurrentModelDataBase(IModelDataBaseSaveable item)
        {
            // Same target choice as the VsImportItem overload, except that a missing res file is
            // always logged, as a warning.
            string templatePath = m_resPack.GetDefaultRes().GetModelDbPath();
            
            VsResourcesFile resFile = item.GetResFile();
            bool resFileIsNull = resFile == null;
            if (resFile == null)
            {
                Debug.LogWarning("[SavingModelDataBase] ResFile of item " + item.Name + " is null");
            }
            
            var currentModelTablePath = resFileIsNull
                ? templatePath
                : resFile.GetModelDbPath();
            
            if (!resFileIsNull && !resFile.IsWriteable())
            {
                return;
            }
            
            FileInfo file = new FileInfo(currentModelTablePath);//file for storing instances
            
            if (templatePath.Equals(currentModelTablePath))
            {
                TempSaveCurrentDeModelDataBase(file);
            }
            else
            {
                TempSaveToWritableDataBase(resFile, true);
            }
        }
        
        public void OnEditableUpdateDocuments(RvAnnotation3DItem annotationItem, ActionType actionType, bool saveChanges = true)
        {
            if (annotationItem == null)
            {
                Debug.LogError("[SessionManager] On Editable Update : the editable can't be null. Action requested was " + actionType);
                return;
            }

            switch (actionType)
            {
                case ActionType.ADD:
                    // ADD rejects a document already listed, and REMOVE one not listed; both then
                    // fall through to the CHANGE save.
                    if (m_currentAnnotationInstantiatedDocumentsDataBaseItems.Contains(annotationItem))
                    {
                        Debug.LogError($"[SessionManager][RvAnnotation3DItem] Item already known. Can't add it : {annotationItem.Name}");
                        return;
                    }
                    m_currentAnnotationInstantiatedDocumentsDataBaseItems.Add(annotationItem);
                    goto case ActionType.CHANGE;
                
                case ActionType.REMOVE:
                    if (!m_currentAnnotationInstantiatedDocumentsDataBaseItems.Contains(annotationItem))
                    {
                        Debug.LogError($"[SessionManager][RvAnnotation3DItem] Item not known. Can't remove it : {annotationItem.Name}");
                        return;
                    }
                    m_currentAnnotationInstantiatedDocumentsDataBaseItems.Remove(annotationItem);
                    goto case ActionType.CHANGE;
                
                case ActionType.CHANGE:
                    if (saveChanges) SaveCurrentModelDataBase(annotationItem);
                    return;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null);
            }
        }

        public void OnEditableUpdateAPI(RvDEItemAPI apiItem, ActionType actionType, bool saveChanges = true)
        {
            if (apiItem == null)
            {
                Debug.LogError("[SessionManager] On Editable Update : the editable can't be null. Action requested was " + actionType);
                return;
            }

            // Formation API items live in their formation's workspace; all others use the session
            // workspace.
            ApiWorkspace workspace = m_sessionApiWorkspace;
            bool isFormationItem = apiItem.ItemDataType == VsImportItem.VSItemDataType.Formation;
            if (isFormationItem)
            {
                workspace = apiItem.FormationData.ApiWorkspace;
            }

            switch (actionType)
            {
                case ActionType.ADD:
                    if (workspace.ApiItems.ContainsKey(apiItem))
                    {
                        Debug.LogError($"[SessionManager][RvDEItemAPI] Item already known. Can't add it : {apiItem.Name}");
                        return;
                    }

                    workspace.AddApiItem(apiItem);
                    goto case ActionType.CHANGE;
                
                case ActionType.REMOVE:
                    // A formation item is not removed here; the call is logged and still continues
                    // to the CHANGE save.
                    if (isFormationItem)
                    {
                        Debug.LogError("[SessionManager][RvDEItemAPI] Can't remove formation item from ApiWorkspace via this method!");
                        goto case ActionType.CHANGE;
                    }
                    if (!workspace.ApiItems.ContainsKey(apiItem))
                    {
                        Debug.LogError($"[SessionManager][RvDEItemAPI] Item not known. Can't remove it : {apiItem.Name}");
                        return;
                    }


                    // After leaving the workspace, an audio source also deletes its external file.
                    workspace.RemoveApiItem(apiItem, true);
                    if (apiItem is RvAudioSourceItem audioSourceItem)
                    {
                        audioSourceItem.RemoveAudioSourceExternalFile();
                    }
                    goto case ActionType.CHANGE;
                
                case ActionType.CHANGE:
                    // Non-formation items save the whole model table. Formation items save only
                    // when their data allows it and this user holds the formation's res file lock;
                    // otherwise an open formation menu shows a locked notice.
                    if (saveChanges == false) return;
                    if (isFormationItem == false)
                    {
                        SaveCurrentModelDataBase(apiItem);
                        return;
                    }
                    if (apiItem.GetCurrentFormationData().CanBeSaved)
                    {
                        switch (apiItem.FormationData)
                        {
                            case FormationUnit unit:
                            {
                                if (!unit.GetParentResFile().IsLockedByMe())
                                {
                                    if (unit.GetFormationMenu() != null)
                                    {
                                        NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Tablette", "FormationLocked"));
                                    }
                                    return;
                                }
                                break;
                            }
                            case FormationStep step:
                            {
                                if (!step.ParentFormationUnit.GetParentResFile().IsLockedByMe())
                                {
                                    if (step.GetFormationMenu() != null)
                                    {
                                        NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Tablette", "FormationLocked"));
                                    }
                                    return;
                                }
                                break;
                            }
                        }

                        SaveFormationAPIDataBase(apiItem);
                    }

                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null);
            }
            
        }
        
    }
    
}
