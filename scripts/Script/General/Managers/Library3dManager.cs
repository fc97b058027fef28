/*
 * Builds and runs an in-app library of 3D model files and the models imported from it. Initialize
 * scans the streaming-assets library, the configured folders and an API folder for supported
 * formats, and creates the pool holder objects. It then starts two coroutines that wait for the 3D
 * manager, the session and the vignette manager before they create project vignettes, session
 * vignettes and pooled library previews. Imported models, from the tablet or restored from the
 * session, go through LoadImportItemAndCreateVignette, which resolves the file on disk, starts
 * display, creates a vignette and places the model when its import ends. A restartable coroutine
 * averages the loading of tracked imports into a static progress event, and a license listener
 * keeps the flag that allows or refuses model import.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Script._3DModelDisplay.VsImportItem;
using Script.AbstractClasses;
using Script.Interaction.SelectionSystem;
using Script.Interaction.Tools;
using Script.IHM.WheelBrowser.NewWheel;
using Script.Interfaces;
using Script.Library3d;
using Script.Licensing.Cryptlex;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using WebSocketSharp;
using Debug = UnityEngine.Debug;
using LogType = UnityEngine.LogType;
using Ext = WebSocketSharp.Ext;
using FileInfo = System.IO.FileInfo;
using FileUtil = VS.Util.FileUtil;
using GameObjectUtil = VS.Util.GameObjectUtil;
using Path = System.IO.Path;
using Object = UnityEngine.Object;

#pragma warning disable 618

namespace Script.General.Managers
{
    /// <summary>
    /// Registers itself with the GlobalManager passed to its constructor. Initialize must run
    /// before any preview, vignette or progress call, because it creates the pool holders and fills
    /// the item lists those calls read.
    /// </summary>
    [Serializable]
    public class Library3dManager : VSGenericManager
    {

        /// <summary>
        /// Set once by the constructor. Most other code here reaches managers through
        /// GlobalManager.Instance instead.
        /// </summary>
        private GlobalManager m_globalManager;

        public const int MAX_PREVIEW_WIDTH = 200;
        public const int MAX_PREVIEW_HEIGHT = 200;
        /// <summary>
        /// Root of the default library that ParseDefaultLibrary scans recursively; it sits under
        /// Unity's streaming assets folder, so it ships with the build.
        /// </summary>
        public static readonly string LibraryPath = Path.Combine(Application.streamingAssetsPath, "3dLibrary");

        /// <summary>
        /// Filled only by ParseRecursive, with one Library3dModelItem per supported file from the
        /// default and configured roots and their subfolders. Names are kept unique by file name
        /// without extension, so the first file scanned under a name wins.
        /// </summary>
        private List<Library3dModelItem> m_firstLevelItems = new List<Library3dModelItem>();
        /// <summary>
        /// Top level of the API library: one item per supported file in its root plus one
        /// Library3dModelItemGroup per subfolder. ParseSpecialLibrary replaces it wholesale; it
        /// stays empty when the API path is empty or missing.
        /// </summary>
        private List<Library3dModelItem> m_firstSpecialLevelItems = new List<Library3dModelItem>();

        /// <summary>
        /// Imports whose loading percentage ImportProgressEnumerator averages. A new vignette adds
        /// an entry, a cancelled import removes one, and the whole list is cleared once the average
        /// reaches 99.9.
        /// </summary>
        private List<VsImportItem> m_modelsToCheckForProgress = new List<VsImportItem>();

        /// <summary>
        /// Handle to the running progress coroutine. Each add or remove stops it first, then starts
        /// a fresh one that snapshots the updated list.
        /// </summary>
        private IEnumerator m_importProgressEnumerator;
        /// <summary>
        /// This manager subscribes OnSpecialLibraryImport here before it starts the special
        /// imports. Each invocation then counts as one finished special import.
        /// </summary>
        public static Action SpecialLibraryImport;
        /// <summary>
        /// Compared with the flattened special item count to detect when every special import has
        /// reported.
        /// </summary>
        private int m_specialLibraryCount;
        /// <summary>
        /// One BrowsableFolder per default or configured root that exists, in scan order. The API
        /// library root is not added here.
        /// </summary>
        private List<BrowsableFolder> m_allRootFolders = new List<BrowsableFolder>();

        /// <summary>
        /// Set to true by OnSpecialLibraryImport once the count matches; nothing in this class sets
        /// it back.
        /// </summary>
        public bool SpecialLibraryLoaded;

        /// <summary>
        /// Parent of both pool holders, so the whole library hierarchy sits under one scene object.
        /// </summary>
        private GameObject m_tsh3dLibraryRoot;
        /// <summary>
        /// Written only by InitializeImport3DModelsBasedOnLicense and read through
        /// HasImport3DModelsLicense; false until the first license check runs.
        /// </summary>
        private bool m_hasImport3DModelsLicensePermits;
        public int m_uniqueIDFolder;

        /// <summary>
        /// float (range 0-100) : progress
        /// Library3dManager Instance
        /// </summary>
        public static event UnityAction<float, Library3dManager> OnMainImportProgressInPercentageChanged;
        /// <summary>
        /// Raised by RefreshTablette, after a vignette is deleted, and when a project model's
        /// vignette finishes initializing. Destroy drops all its subscribers.
        /// </summary>
        public static event Action OnChangeToLibrary3dImportModelGroupsImportedWithTablet;
        /// <summary>
        /// Raised only through InvokeModelVisibilityChanged.
        /// </summary>
        public static event System.Action OnChange3dModelVisibility;

        public List<BrowsableFolder> AllRootFolders => m_allRootFolders;

        /// <summary>
        /// Non-project import items of the session. WaitForSessionToLoad replaces the list
        /// wholesale, runtime imports append to it, and vignette deletion removes from it.
        /// </summary>
        public List<VsImportItem> AllImportedFilesInSession = new List<VsImportItem>();
        /// <summary>
        /// One display context for each import item whose model file was found. Deleting a vignette
        /// removes the context that targets that item.
        /// </summary>
        public List<VSDisplayContext> AllImportedFilesDisplayContextsInSession = new List<VSDisplayContext>();
        /// <summary>
        /// Builds a new list on every read. Groups are expanded through FlatListChildren and plain
        /// items are kept in order. Preview ids are numbered in this order, so the order of
        /// m_firstLevelItems sets the ids.
        /// </summary>
        public List<Library3dModelItem> FlatListModel3dItems
        {
            get
            {
                List<Library3dModelItem> flatList = new List<Library3dModelItem>();
                foreach (Library3dModelItem item in m_firstLevelItems)
                {
                    if (item is Library3dModelItemGroup group)
                    {
                        flatList.AddRange(group.FlatListChildren);
                    }
                    else
                    {
                        flatList.Add(item);
                    }
                }

                return flatList;
            }
        }
        
        /// <summary>
        /// Lets other code raise the tablet-change event, which is declared static and cannot be
        /// invoked from outside this class.
        /// </summary>
        public void RefreshTablette()
        {
            OnChangeToLibrary3dImportModelGroupsImportedWithTablet?.Invoke();
        }
        
        public void InvokeModelVisibilityChanged()
        {
            OnChange3dModelVisibility?.Invoke();
        }
        
        /// <summary>
        /// Same flattening over the special items. Example: an API root with 2 files and one folder
        /// whose group yields 3 children gives 5 entries. OnSpecialLibraryImport rebuilds this list
        /// on every call.
        /// </summary>
        public List<Library3dModelItem> FlatListSpecialModel3dItems
        {
            get
            {
                List<Library3dModelItem> flatList = new List<Library3dModelItem>();
                foreach (Library3dModelItem item in m_firstSpecialLevelItems)
                {
                    if (item is Library3dModelItemGroup group)
                    {
                        flatList.AddRange(group.FlatListChildren);
                    }
                    else
                    {
                        flatList.Add(item);
                    }
                }

                return flatList;
            }
        }

        /// <summary>
        /// Created in CreationOfGOsHolders during Initialize and null before then. Library previews
        /// are imported under it.
        /// </summary>
        public GameObject MainParentGoPool { get; private set; }
        public GameObject MainParentSpecialGoPool { get; private set; }


        /// <summary>
        /// Registration happens at construction, before Initialize, so the GlobalManager knows this
        /// manager as soon as it exists.
        /// </summary>
        public Library3dManager(GlobalManager instance)
        {
            m_globalManager = instance;
            m_globalManager.Register(this);
        }
        
        /// <summary>
        /// Parsing runs first and the holders are created before the coroutines start. This ensures
        /// the preview creation at the end of WaitForSessionToLoad finds both the filled item lists
        /// and its pool parents. Initialized becomes true at once, before either coroutine has
        /// finished.
        /// </summary>
        public override void Initialize()
        {
            ParseDefaultLibrary();
            ParseSpecialLibrary();
            ParseConfiguredLibrary();
            CreationOfGOsHolders();

            
            // Both coroutines run on the GlobalManager instance and poll until their dependencies
            // report ready.
            GlobalManager.Instance.StartCoroutine(WaitFor3DToLoad(GlobalManager.Instance.Manager3D));
            GlobalManager.Instance.StartCoroutine(WaitForSessionToLoad(GlobalManager.Instance.SessionManager));

            LicenseGlobalManager licenseManager = LicenseGlobalManager.Instance;
            if (licenseManager)
            {
                // Subscribes so a later feature change updates the flag, then calls the handler
                // directly so the flag is set even if no change event ever fires.
                licenseManager.FeaturesManager?.OnFeaturesChanged.AddListener(InitializeImport3DModelsBasedOnLicense);
                InitializeImport3DModelsBasedOnLicense();
            }
            Initialized = true;
        }
        
        /// <summary>
        /// Only groups in m_firstLevelItems receive Destroy; plain items are dropped when the list
        /// is cleared.
        /// </summary>
        public override void Destroy()
        {
            foreach (Library3dModelItem item in m_firstLevelItems)
            {
                if (item is Library3dModelItemGroup children)
                {
                    children.Destroy();
                }
            }

            m_firstLevelItems.Clear();

            LicenseGlobalManager licenseManager = LicenseGlobalManager.Instance;
            if (licenseManager)
            {
                licenseManager.FeaturesManager.OnFeaturesChanged.RemoveListener(InitializeImport3DModelsBasedOnLicense);
            }

            // Setting the static events to null removes every subscriber, including those added by
            // other objects.
            OnMainImportProgressInPercentageChanged = null;
            OnChangeToLibrary3dImportModelGroupsImportedWithTablet = null;
            Initialized = false;
        }

        /// <summary>
        /// Each call creates three new scene objects. Both pool holders are parented under the root
        /// object.
        /// </summary>
        private void CreationOfGOsHolders()
        {
            //Create the Main Parent GO
            m_tsh3dLibraryRoot = new GameObject("TSH_3dLibraryRoot");


            //Create the holder for the pool of GOs
            MainParentGoPool = new GameObject("3dLibrary_Pool");
            MainParentSpecialGoPool = new GameObject("Special3dLibrary_Pool");

            MainParentGoPool.transform.parent = m_tsh3dLibraryRoot.transform;
            MainParentSpecialGoPool.transform.parent = m_tsh3dLibraryRoot.transform;

        }

        /// <summary>
        /// Tests the file against each entry of ExtensionUtil.Supported3DModelsFormats and returns
        /// true on the first match. It returns false when nothing matches or the list is empty.
        /// </summary>
        public bool IsSupportedModelFormat(FileInfo fileInfo)
        {
            foreach (string modelFormat in ExtensionUtil.Supported3DModelsFormats)
            {
                if (fileInfo.Is(modelFormat))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a kinematic rigidbody without gravity, so physics does not move the object by
        /// itself, then adds per-renderer colliders, a selectable, a throw tool and a hand pose on
        /// hover.
        /// </summary>
        public void AddInteractionComponents(GameObject go)
        {
            //Add rigidbody
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.isKinematic = true;

            //For every renderer, make a box collider
            //We need to do it like this, else, the same box collider would be for the entire object and the entire object would only be selectable with a laser and not by jediing 
            foreach (Renderer childRenderer in go.GetComponentsInChildren<Renderer>(true))
            {
                // Renderers whose object already has a collider are skipped, so existing colliders
                // are not doubled.
                if (!childRenderer.gameObject.GetComponent<Collider>())
                {
                    // localBounds is in the renderer's own space, the same space as a
                    // BoxCollider's center and size, so the box fits the mesh without any
                    // conversion.
                    Bounds bounds = childRenderer.localBounds;
                    BoxCollider boxCollider = childRenderer.gameObject.AddComponent<BoxCollider>();
                    boxCollider.center = bounds.center;
                    boxCollider.size = bounds.size;
                }
            }

            //Selectionnable for jedi
            DefaultSelectionnable selectionnable = go.AddComponent<DefaultSelectionnable>();
            selectionnable.SetJediable(false);

            //Add object tool to make it interactable physically
            go.AddComponent<ThrowableWithForce>().m_defaultSelectionable = selectionnable;

            //Change hand color on hover
            go.AddComponent<HandPosesOnHover>().ChangeHandPose(HandPosesOnHover.ManualPoseTypes.Tools);

        }
        
        /// <summary>
        /// Checks once per second, with no time limit, until project model data and the vignette
        /// manager are both ready, then builds the project vignettes.
        /// </summary>
        private IEnumerator WaitFor3DToLoad(Model3DManager model3DManager)
        {

            while (!model3DManager.IsDoneLoadingProjectModelsData || 
                   !GlobalManager.Instance.VignetteGestionManager.Initialized)
            {
                yield return new WaitForSeconds(1);
            }

            CreateVignettePoolForProjectModels();
        }
        
        #region Create Default Tablette Library

        /// <summary>
        /// When the folder is missing it logs an error and returns, adding neither a root folder
        /// nor any items.
        /// </summary>
        private void ParseDefaultLibrary()
        {
            DirectoryInfo root = new DirectoryInfo(LibraryPath);

            if (!root.Exists)
            {
                Debug.LogError("[3dLibrary] Initialization :: No library found at " + LibraryPath);
                return;
            }
            
            m_allRootFolders.Add(new BrowsableFolder(root, null, true));

            ParseRecursive(root);
        }

        /// <summary>
        /// Parse every configured library path to fill the 3d library.
        /// </summary>
        private void ParseConfiguredLibrary()
        {
            // Each entry is handled on its own: empty strings and missing folders are logged and
            // skipped, so one bad entry does not stop the others.
            List<string> configuredLibraries = GlobalManager.Instance.ConfigManager.ModelsLibraries;

            foreach (string localLibraryPath in configuredLibraries)
            {
                if (Ext.IsNullOrEmpty(localLibraryPath))
                {
                    Debug.LogError("[3dLibrary] Initialization :: Empty path in Configured Library");
                    continue;
                }

                DirectoryInfo root = new DirectoryInfo(localLibraryPath);

                if (!root.Exists)
                {
                    Debug.LogError("[3dLibrary] Initialization :: No library found at " + localLibraryPath);
                    continue;
                }
                
                m_allRootFolders.Add(new BrowsableFolder(root, null, true));

                ParseRecursive(root);
            }
        }

        /// <summary>
        /// Depth first: the folder's own files come first, then each subfolder in turn.
        /// </summary>
        private void ParseRecursive(DirectoryInfo root)
        {
            //Do for all of it's own files
            var files = root.GetFiles();
            for (int i = 0, length = files.Length; i < length; i++)
            {
                var file = files[i];
                // The duplicate check runs against every item collected so far across all roots.
                // Example: with chair.fbx in the default library and chair.obj in a configured
                // one, only the default file is kept. When two files in one folder share a name,
                // the order GetFiles returns decides which is kept. Find is a linear scan, so the
                // cost grows with the square of the item count.
                if (m_firstLevelItems.Find(item => item.Name == Path.GetFileNameWithoutExtension(file.Name)) == null && IsSupportedModelFormat(file))
                {
                    m_firstLevelItems.Add(new Library3dModelItem(file));
                }
            }

            //Recursive for all directories
            foreach (var directory in root.GetDirectories())
            {
                ParseRecursive(directory);
            }
        }
        
        /// <summary>
        /// Reads one level only: each supported file becomes an item and each subfolder becomes a
        /// group. Returns null when the folder is missing; GetItems cannot return null here because
        /// existence was already checked.
        /// </summary>
        public List<Library3dModelItem> ParseDirectoryFromPath(string path)
        {
            DirectoryInfo rootFolder = new DirectoryInfo(path);
            if (!rootFolder.Exists)
            {
                Debug.LogError("[3dLibrary] The directory at " + path + " doesn't exists. Couldn't parse it to get the list of models in it.");
                return null;
            }

            var items = GetItems(rootFolder);

            foreach (var childrenDirectory in rootFolder.GetDirectories())
            {
                items.Add(new Library3dModelItemGroup(childrenDirectory));
            }

            return items;
        }

        /// <summary>
        /// Returns null when the folder is missing and an empty list when it holds no supported
        /// files. Subfolders are ignored.
        /// </summary>
        private List<Library3dModelItem> GetItems(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                Debug.LogError("[3dLibrary] The directory at " + directory.FullName + " doesn't exists. Couldn't parse it to get the list of models in it.");
                return null;
            }

            List<Library3dModelItem> items = new List<Library3dModelItem>();
            
            foreach (var localFile in directory.GetFiles())
            {
                if (IsSupportedModelFormat(localFile))
                {
                    items.Add(new Library3dModelItem(localFile));
                }
            }

            return items;
        }

        /// <summary>
        /// Ids are given sequentially from 0 in flattened order. When Manager3D is null the ids are
        /// still assigned but no pooled import starts.
        /// </summary>
        private void CreateBibliotheque3DPreviews()
        {
            int i = 0;
            foreach (Library3dModelItem item in FlatListModel3dItems)
            {
                item.m_id = i++;
                GlobalManager.Instance.Manager3D?.Import3dLibraryPoolObjects(item.FilePath, true,
                    MainParentGoPool, item);
            }
        }

        #endregion

        #region Create Special Library (Content API)


        /// <summary>
        /// A null or empty API path, or a missing folder, is logged and leaves
        /// m_firstSpecialLevelItems empty.
        /// </summary>
        private void ParseSpecialLibrary()
        {
            if (Ext.IsNullOrEmpty(GlobalManager.Instance.ConfigManager.ApiLibraryPath))
            {
                Debug.LogError("[3dLibrary] Initialization :: Empty path in API Library");
                return;
            }

            DirectoryInfo root = new DirectoryInfo(GlobalManager.Instance.ConfigManager.ApiLibraryPath);

            if (!root.Exists)
            {
                Debug.LogError("[3dLibrary] Initialization :: No library found at " +
                               GlobalManager.Instance.ConfigManager.ApiLibraryPath);
                return;
            }

            m_firstSpecialLevelItems = ParseSpecialDirectoryFromPath(root.FullName);
        }


        /// <summary>
        /// Same one-level scan as ParseDirectoryFromPath, used for the API library root.
        /// </summary>
        public List<Library3dModelItem> ParseSpecialDirectoryFromPath(string path)
        {
            DirectoryInfo rootFolder = new DirectoryInfo(path);
            if (!rootFolder.Exists)
            {
                Debug.LogError("[3dLibrary] The directory at " + path + " doesn't exists. Couldn't parse it to get the list of models in it.");
                return null;
            }

            var items = GetItems(rootFolder);

            foreach (var childrenDirectory in rootFolder.GetDirectories())
            {
                items.Add(new Library3dModelItemGroup(childrenDirectory));
            }

            return items;
        }

        /// <summary>
        /// Does nothing unless the license API flag is set. The counting handler is subscribed
        /// before any import starts, so no completion can be missed. Ids here also start at 0, so
        /// they overlap the default library ids.
        /// </summary>
        private void CreateSpecialBibliotheque3DPreviews()
        {
            if (!LicenseGlobalManager.Instance.FeaturesManager.APIFlag)
            {
                Debug.Log("[3dLibrary] API flag false : not loading models");
                return;
            }
            
            int i = 0;
            SpecialLibraryImport += OnSpecialLibraryImport;
            foreach (Library3dModelItem item in FlatListSpecialModel3dItems)
            {
                item.m_id = i++;
                GlobalManager.Instance.Manager3D?.ImportSpecial3dLibraryPoolObjects(item.FilePath, true,
                    MainParentSpecialGoPool, item);
            }
        }

        /// <summary>
        /// Uses an exact equality test, so the notification fires once, on the call that brings the
        /// count to the flattened total; with 5 items that is the fifth call. With no special items
        /// no import starts, and the flag stays false.
        /// </summary>
        private void OnSpecialLibraryImport()
        {
            m_specialLibraryCount++;
            if (m_specialLibraryCount == FlatListSpecialModel3dItems.Count)
            {
                NotificationManager.Get()?.CreateNotification(LocalizationUtil.GetLocalizedString("Evronex API", "Special Library Loaded"));
                SpecialLibraryLoaded = true;
            }
        }

        #endregion
        /// <summary>
        /// Requests one ProjectModel vignette per project import item, named after its origin path
        /// without extension. When the item is fully created, the vignette finishes its reference
        /// initialization and then the tablet-change event is raised.
        /// </summary>
        private void CreateVignettePoolForProjectModels()
        {
            var vignetteManager = GlobalManager.Instance.VignetteGestionManager;

            foreach (var vsImportItem in GlobalManager.Instance.Manager3D.GetProjectImportItems())
            {
                Library3dModelVignette library3dModelVignette = vignetteManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ProjectModel,
                          null, vsImportItem, Path.GetFileNameWithoutExtension(vsImportItem.OriginPath)) as Library3dModelVignette;

                vsImportItem.OnEndFullyCreating += () =>
                {
                    library3dModelVignette.EndOfRefGoInitialization(() =>
                    {
                        OnChangeToLibrary3dImportModelGroupsImportedWithTablet?.Invoke();
                    });
                };
            }
        }
        
        /// <summary>
        /// Requests an ImportedModel vignette tied to the given menu and import item; the result is
        /// cast with as, so any other vignette type comes back null.
        /// </summary>
        private Library3dModelVignette CreateVignettePoolForImportedModels(string nameToDisplay, Library3dMenu library3dMenu,
            VsImportItem vsImportItem)
        {
            return GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportedModel, library3dMenu, vsImportItem,
                nameToDisplay) as Library3dModelVignette;
        }


        /// <summary>
        /// Reports 0 first so listeners can show that an import has started. If the task is still
        /// running, the follow-up work is chained on it; otherwise its result is used at once. In
        /// both paths a null import item reports 101 and stops there.
        /// </summary>
        public void AddToGestionImportedModels(string filePath, string nameToDisplay, TypeImportTo importToDropDownValue,Library3dMenu library3dMenu)
        {
            //Start the import in background
            OnMainImportProgressInPercentageChanged?.Invoke(0f, this);
            //Import

            Task<VsImportItem> task = GlobalManager.Instance.Manager3D?.Import3dModelsInRuntimeFromLibrary3d(filePath,
                true, GlobalManager.Instance.Manager3D.VisibleWorldImportedModelsMainGo);
            
            // ne marche pas sans cette condition
            if (task != null && !task.IsCompleted)
            {
                // ExecuteSynchronously runs the continuation on the thread that completes the task
                // instead of scheduling it separately.
                task.ContinueWith((continuationAction) =>
                {
                    VsImportItem importItem = continuationAction.Result;

                    if (importItem == null)
                    {
                        OnMainImportProgressInPercentageChanged?.Invoke(101f, this);
                        return;
                    }

                    // Added to the session list before loading, so a later vignette deletion can
                    // find and remove it.
                    AllImportedFilesInSession.Add(importItem);
                    // Passes isFreshlyCreated as true and a null resource file, so the model path
                    // resolves against the session's internal objects folder and placement runs
                    // when the import ends.
                    LoadImportItemAndCreateVignette(importItem, importToDropDownValue, true, null, nameToDisplay, library3dMenu);
                }, TaskContinuationOptions.ExecuteSynchronously);
                
                return;
            }
            
            VsImportItem item = task.Result;
            
            if (item == null)
            {
                OnMainImportProgressInPercentageChanged?.Invoke(101f, this);
                return;
            }

            AllImportedFilesInSession.Add(item);
            LoadImportItemAndCreateVignette(item, importToDropDownValue, true, null, nameToDisplay, library3dMenu);
        }

        /// <summary>
        /// Delete Vignette from the tablet and the VsImportItem Group from the session
        /// </summary>
        /// <param name="vignette"></param>
        public void DeleteLibrary3dImportModelGroupsImportedWithTablette(Library3dModelVignette vignette,
            bool isRefresh = false, bool removeFromSession = true)
        {
            // Unity's object test also treats a destroyed vignette as absent.
            if (!vignette)
            {
                return;
            }

            var vignetteGestionManager = GlobalManager.Instance.VignetteGestionManager;

            // When the vignette manager returns no vignette, the method stops without touching the
            // session lists or raising the event.
            Library3dModelVignette modelVignette = vignetteGestionManager.DeleteVignetteLibrary3DModelFromImported(vignette);

            if (!modelVignette)
                return;

            VsImportItem vsImportItem = modelVignette.GetVsImportItem();

            // ne devrait pas arriver
            if (vsImportItem == null)
            {
                Debug.LogError("[Library3d] Removing Import failed :: no vsImportItem and no RvDEItemGroup => this " +
                               "should never happen");
            }

            // Removes only the first display context whose target is this import item; the break
            // keeps the loop from reading past an index shifted by RemoveAt.
            for (int i = AllImportedFilesDisplayContextsInSession.Count, j = 0; j < i; j++)
            {
                if (!(AllImportedFilesDisplayContextsInSession[j].target is VsImportItem item) || item != vsImportItem)
                    continue;

                AllImportedFilesDisplayContextsInSession.RemoveAt(j);
                break;
            }

            if (AllImportedFilesInSession.Contains(vsImportItem))
            {
                AllImportedFilesInSession.Remove(vsImportItem);
            }

            GameObjectUtil.Destroy(modelVignette.gameObject);

            // With isRefresh set, only the vignette and list entries are removed and the import
            // item itself is kept. Otherwise a created model is cleared and a pending import is
            // cancelled, both receiving removeFromSession.
            if (!isRefresh && vsImportItem != null)
            {
                if (vsImportItem.IsModelCreated())
                {
                    vsImportItem.Clear(removeFromSession);
                }
                else
                    vsImportItem.CancelImport(removeFromSession);
            }

            OnChangeToLibrary3dImportModelGroupsImportedWithTablet?.Invoke();
        }

        /// <summary>
        /// Polls once per second until the model table is read and the vignette manager is ready.
        /// It then replaces the session import list rather than appending to it, builds session
        /// vignettes, and only after that starts the default and special library previews.
        /// </summary>
        private IEnumerator WaitForSessionToLoad(SessionManager sessionManager)
        {
            while (!sessionManager.ModelTableRead || !GlobalManager.Instance.VignetteGestionManager.Initialized)
            {
                yield return new WaitForSeconds(1);
            }

            AllImportedFilesInSession = GetNonProjectImportsFromSessionManager(sessionManager);

            CreateDisplayContextsForSessionImportItems();

            CreateBibliotheque3DPreviews();
            CreateSpecialBibliotheque3DPreviews();
        }

        /// <summary>
        /// Walks every resource file and every list in its import dictionary. Null or empty lists
        /// are skipped and every item not typed Project is kept. Items that appear in several lists
        /// are not deduplicated.
        /// </summary>
        private List<VsImportItem> GetNonProjectImportsFromSessionManager(SessionManager sessionManager)
        {
            List<VsImportItem> list = new List<VsImportItem>();
            foreach (VsResourcesFile file in sessionManager.GetResPackFile().GetAllResFiles())
            {
                foreach (List<VsImportItem> vsImports in file.VsImportItemsDictionary.Values)
                {
                    if (vsImports.IsNullOrEmpty())
                        continue;

                    foreach (VsImportItem item in vsImports)
                    {
                        if (item.ItemDataType != VsImportItem.VSItemDataType.Project)
                        {
                            list.Add(item);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Rewrites ModelPath in place so that an older folder layout resolves; the caller then
        /// tests the rewritten path as is.
        /// </summary>
        private void TryToUpgradeVersion(VsImportItem vsImportItem)
        {
            //Upgrade mecanisme from 1.1.0 where 3Dmodels and InternalObjects where parented to the primary .de
            foreach (VsResourcesFile desPackFile in GlobalManager.Instance.SessionManager.GetResPackFile()
                         .GetNonProjectFiles())
            {
                // A plain substring test, so a directory name that is only part of a longer path
                // segment also matches.
                if (!vsImportItem.ModelPath.Contains(desPackFile.GetDirectory().Name))
                    continue;

                DirectoryInfo parentDirectory = desPackFile.GetDirectory().Parent;

                // Path.Combine returns its second argument unchanged when that argument is already
                // rooted. After the first match makes the path absolute, any later match leaves it
                // as it is.
                if (parentDirectory != null)
                    vsImportItem.ModelPath = Path.Combine(parentDirectory.FullName, vsImportItem.ModelPath);
            }

            //Upgrade mecanisme from 1.1.0 where InternalObjects of Project de was in 3Dmodels folder and not Project folder
            if (GlobalManager.Instance.SessionManager.IsOldAndEmptyProject())
            {
                // Built with Path.Combine, so the search text uses the platform separator and
                // matches only paths written with that separator. Example: Visu/3DModels/a.fbx
                // becomes Visu/Projet vide/InternalObjects/a.fbx.
                string path = Path.Combine("Visu", "3DModels");
                string correctPath = Path.Combine("Visu", "Projet vide", "InternalObjects");
                string vsImportItemModelPath = vsImportItem.ModelPath;
                vsImportItem.ModelPath = vsImportItem.ModelPath.Replace(path, correctPath);

                // If the first replacement changed nothing, a second source folder is tried. This
                // branch returns early either way, so the general replacement below never runs for
                // such projects.
                if (vsImportItemModelPath == vsImportItem.ModelPath)
                {
                    path = Path.Combine("Visu", "InternalObjects");
                    vsImportItem.ModelPath = vsImportItem.ModelPath.Replace(path, correctPath);
                }

                return;
            }
            
            // Replaces every occurrence of the substring, including any inside a file name.
            vsImportItem.ModelPath = vsImportItem.ModelPath.Replace("3DModels", "InternalObjects");
        }

        /// <summary>
        /// Resets the display context list, then loads each session item for the scene, as not
        /// freshly created and with its own resource file, so no placement runs when it ends.
        /// </summary>
        private void CreateDisplayContextsForSessionImportItems()
        {
            AllImportedFilesDisplayContextsInSession = new List<VSDisplayContext>();

            foreach (VsImportItem importItem in AllImportedFilesInSession)
            {
                LoadImportItemAndCreateVignette(importItem, TypeImportTo.Scene, false, importItem.GetResFile());
            }
        }
        /// <summary>
        /// Unlike session loading, this neither resets the context list nor adds the items to
        /// AllImportedFilesInSession.
        /// </summary>
        public void CreateDisplayContextForNewFolder(List<VsImportItem> list)
        {
            foreach (VsImportItem item in list)
            {
                LoadImportItemAndCreateVignette(item, TypeImportTo.Scene, false, item.GetResFile());
            }
        }
        
        //Create VsimportItem in the front of the user when session is launch
        public void CreateDisplayContextForNewFormation(List<VsImportItem> list)
        {
            // Goes through LoadImportItem, which gives each item a display context but no vignette
            // and no progress tracking.
            foreach (var item in list)
            {
                LoadImportItem(item, TypeImportTo.Scene, false, item.GetResFile());
            }
        }

        /// <summary>
        /// The item is added to the session list first, so deleting its vignette later can remove
        /// it.
        /// </summary>
        public void AddRunTimeImportItem(VsImportItem item)
        {
            AllImportedFilesInSession.Add(item);
            LoadImportItemAndCreateVignette(item, TypeImportTo.Scene, false, item.GetResFile(), "", null, true);
        }

        /// <summary>
        /// Resolves the model file, records and starts a display context, creates a vignette, wires
        /// the cancel and end-of-import handlers, then refreshes the tablet and tracks progress. If
        /// the file cannot be found, it returns before any of these steps and the item is neither
        /// displayed nor tracked.
        /// </summary>
        private void LoadImportItemAndCreateVignette(VsImportItem vsImportItem, TypeImportTo typeImportTo,
            bool isFreshlyCreated, VsResourcesFile file, string nameToDisplay = "", Library3dMenu library3dMenu = null,
            bool isCopy = false)
        {
            FileInfo localFile = new FileInfo(vsImportItem.ModelPath);

            // Example: an existing ModelPath C:/imports/chair.fbx becomes chair.fbx, which is then
            // joined to the directory chosen below. A relative ModelPath is tested against the
            // current working directory.
            if (localFile.Exists)
                vsImportItem.ModelPath = localFile.Name;

            string absoluteModelPath;

            // A live menu object counts as true under Unity's object test. With a menu or no
            // resource file, the path resolves against the current session's internal objects
            // folder; otherwise it resolves against the resource file's model folder.
            if (library3dMenu || file == null)
            {
                SessionManager sessionManager = GlobalManager.Instance.SessionManager;
                vsImportItem.DirectoryPath =
                    Path.Combine(sessionManager.GetCurrentDE().FullName, sessionManager.GetInternalObjectsFolderPath());
                absoluteModelPath = FileUtil.GetAbsolutePath(vsImportItem.ModelPath, vsImportItem.DirectoryPath);
            }
            else
            {
                // DirectoryPath comes from the item's own resource file while the path test uses
                // the file argument; every caller here passes item.GetResFile(), so both point to
                // the same place.
                vsImportItem.DirectoryPath = vsImportItem.GetResFile().GetModelFolderPath();
                absoluteModelPath = Path.Combine(file.GetModelFolderPath(), vsImportItem.ModelPath);
            }


            if (!File.Exists(absoluteModelPath))
            {
                TryToUpgradeVersion(vsImportItem);

                // After the rewrite, ModelPath is tested without any folder joined, so this
                // succeeds only when the rewrite produced an absolute path or one valid from the
                // working directory.
                absoluteModelPath = vsImportItem.ModelPath;

                if (!File.Exists(absoluteModelPath))
                {
                    Debug.LogError("[VsImportItem] file at " + absoluteModelPath + " doesn't exist. Item was supposed to be " +
                                   vsImportItem.Name + ". Source file was " + vsImportItem.OriginPath + ".");
                    return;
                }
            }

            VSDisplayContext displayContext = new VSDisplayContext(vsImportItem,
                VSDisplayContext.DisplayType.MainWorldDisplay);

            // Recorded before display starts, so a deletion made while the display is still
            // loading can still find the context.
            AllImportedFilesDisplayContextsInSession.Add(displayContext);
            GlobalManager.Instance.DisplayManager.DisplayAsync(displayContext);

            Library3dModelVignette RvDEVignette = null;
            // Falls back to nameToDisplay only when the item has no name of its own.
            RvDEVignette = CreateVignettePoolForImportedModels(vsImportItem.Name.IsNullOrEmpty() ? nameToDisplay : vsImportItem.Name, library3dMenu,vsImportItem);


            // One unit ahead of the headset along its forward direction flattened onto the
            // horizontal plane. Example: headset at (0, 1.6, 0) pitched 45 degrees down toward +Z
            // gives forward (0, -0.707, 0.707), flattened (0, 0, 0.707), normalized (0, 0, 1), so
            // the point is (0, 1.6, 1). Looking straight up or down flattens forward to zero, and
            // the point falls on the headset itself.
            Vector3 newPosInFrontOfUser = VSPlayer.Instance.hmdTransform.position +
                                          Vector3.ProjectOnPlane(VSPlayer.Instance.hmdTransform.forward, Vector3.up)
                                              .normalized;

            // Read now, at load time, so placement uses the mode that was active when the import
            // began, not the mode when it ends.
            AppState.PossibleStates newState = AppState.GetApplicationMode();

            // A cancelled import leaves progress tracking, which restarts the averaging without
            // it.
            vsImportItem.OnImportCancelled += () =>
            {
                RemoveFromLibraryMainProgress(vsImportItem);
            };

            // Placement runs only for freshly created imports; for every import the vignette then
            // finishes its reference initialization. An unknown target value throws inside this
            // handler.
            vsImportItem.OnNewImportEndOfCreating += () =>
            {
                if (isFreshlyCreated)
                {
                    switch (typeImportTo)
                    {
                        case TypeImportTo.Scene:
                            vsImportItem.SetAppState(AppState.PossibleStates.POINT_CLOUD_MODE);
                            break;
                        // The position is in front of the user, and the rotation passed has all
                        // four components set to positive infinity. The resulting state replaces
                        // the item's operation on its linked group.
                        case TypeImportTo.FrontOfUser:
                            var vsItemStateFrontOfUser =
                                vsImportItem.CalculateNewPosAndRotInFrontOfUser(newPosInFrontOfUser, new Quaternion()
                                {
                                    w = float.PositiveInfinity, x = float.PositiveInfinity, y = float.PositiveInfinity,
                                    z = float.PositiveInfinity
                                });

                            vsImportItem.AddOrReplaceOperation(vsImportItem.ItemGroupLinked, vsItemStateFrontOfUser,
                                false);

                            vsImportItem.SetAppState(newState);

                            break;
                        // Quaternion.Euler(-90, 0, 0) rotates about X so that the model's +Z axis
                        // lands on Unity's +Y up axis; the position passed is
                        // Vector3.positiveInfinity.
                        case TypeImportTo.SceneZIsUp:
                            vsImportItem.AddOrReplaceOperation(vsImportItem.ItemGroupLinked,
                                vsImportItem.CalculateNewPosAndRotInFrontOfUser(Vector3.positiveInfinity,
                                    Quaternion.Euler(-90, 0f, 0)), false);
                            vsImportItem.SetAppState(AppState.PossibleStates.POINT_CLOUD_MODE);
                            break;
                        // Same -90 degree X rotation as the case above, combined with the in-front
                        // position, and the mode captured at load time.
                        case TypeImportTo.FrontOfUserZIsUp:
                            vsImportItem.AddOrReplaceOperation(vsImportItem.ItemGroupLinked,
                                vsImportItem.CalculateNewPosAndRotInFrontOfUser(newPosInFrontOfUser,
                                    Quaternion.Euler(-90, 0f, 0)), false);
                            vsImportItem.SetAppState(newState);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(typeImportTo), typeImportTo, null);
                    }
                }

                RvDEVignette?.EndOfRefGoInitialization(null);
            };
            
            // Refresh comes before progress tracking, so the tablet lists the new vignette before
            // the first progress value is sent.
            RefreshTablette();
            AddToLibraryMainProgress(RvDEVignette);
        }

        /// <summary>
        /// Same path resolution and placement as LoadImportItemAndCreateVignette, but the directory
        /// choice depends only on whether a resource file was passed. No vignette is created, the
        /// tablet is not refreshed and progress is not tracked, although a cancelled import still
        /// triggers a progress restart.
        /// </summary>
        private void LoadImportItem(VsImportItem vsImportItem, TypeImportTo typeImportTo,
            bool isFreshlyCreated, VsResourcesFile file, string nameToDisplay = "", bool isCopy = false)
        {
            FileInfo localFile = new FileInfo(vsImportItem.ModelPath);

            if (localFile.Exists)
                vsImportItem.ModelPath = localFile.Name;

            string absoluteModelPath;

            //For addition outside of project :
            if (file == null)
            {
                SessionManager sessionManager = GlobalManager.Instance.SessionManager;
                vsImportItem.DirectoryPath =
                    Path.Combine(sessionManager.GetCurrentDE().FullName, sessionManager.GetInternalObjectsFolderPath());
                absoluteModelPath = FileUtil.GetAbsolutePath(vsImportItem.ModelPath, vsImportItem.DirectoryPath);
            }
            else
            {
                vsImportItem.DirectoryPath = vsImportItem.GetResFile().GetModelFolderPath();
                absoluteModelPath = Path.Combine(file.GetModelFolderPath(), vsImportItem.ModelPath);
            }

            if (!File.Exists(absoluteModelPath))
            {
                TryToUpgradeVersion(vsImportItem);

                absoluteModelPath = vsImportItem.ModelPath;

                if (!File.Exists(absoluteModelPath))
                {
                    Debug.LogError("[VsImportItem] file at " + absoluteModelPath + " doesn't exist. Item was supposed to be " +
                                   vsImportItem.Name + ". Source file was " + vsImportItem.OriginPath + ".");
                    return;
                }
            }

            VSDisplayContext displayContext = new VSDisplayContext(vsImportItem,
                VSDisplayContext.DisplayType.MainWorldDisplay);

            AllImportedFilesDisplayContextsInSession.Add(displayContext);
            GlobalManager.Instance.DisplayManager.DisplayAsync(displayContext);


            Vector3 newPosInFrontOfUser = VSPlayer.Instance.hmdTransform.position +
                                          Vector3.ProjectOnPlane(VSPlayer.Instance.hmdTransform.forward, Vector3.up)
                                              .normalized;

            AppState.PossibleStates newState = AppState.GetApplicationMode();

            vsImportItem.OnImportCancelled += () =>
            {
                RemoveFromLibraryMainProgress(vsImportItem);
            };

            vsImportItem.OnNewImportEndOfCreating += () =>
            {
                if (isFreshlyCreated)
                {
                    switch (typeImportTo)
                    {
                        case TypeImportTo.Scene:
                            vsImportItem.SetAppState(AppState.PossibleStates.POINT_CLOUD_MODE);
                            break;
                        case TypeImportTo.FrontOfUser:
                            var vsItemStateFrontOfUser =
                                vsImportItem.CalculateNewPosAndRotInFrontOfUser(newPosInFrontOfUser, new Quaternion()
                                {
                                    w = float.PositiveInfinity, x = float.PositiveInfinity, y = float.PositiveInfinity,
                                    z = float.PositiveInfinity
                                });

                            vsImportItem.AddOrReplaceOperation(vsImportItem.ItemGroupLinked, vsItemStateFrontOfUser,
                                false);

                            vsImportItem.SetAppState(newState);

                            break;
                        case TypeImportTo.SceneZIsUp:
                            vsImportItem.AddOrReplaceOperation(vsImportItem.ItemGroupLinked,
                                vsImportItem.CalculateNewPosAndRotInFrontOfUser(Vector3.positiveInfinity,
                                    Quaternion.Euler(-90, 0f, 0)), false);
                            vsImportItem.SetAppState(AppState.PossibleStates.POINT_CLOUD_MODE);
                            break;
                        case TypeImportTo.FrontOfUserZIsUp:
                            vsImportItem.AddOrReplaceOperation(vsImportItem.ItemGroupLinked,
                                vsImportItem.CalculateNewPosAndRotInFrontOfUser(newPosInFrontOfUser,
                                    Quaternion.Euler(-90, 0f, 0)), false);
                            vsImportItem.SetAppState(newState);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(typeImportTo), typeImportTo, null);
                    }
                }
            };
        }

        #region Progress test

        /// <summary>
        /// Stops the running averager, adds the vignette's import item, and starts a new one so the
        /// item count is taken again. Adding the same item twice makes it count twice.
        /// </summary>
        private void AddToLibraryMainProgress(Library3dModelVignette library3dModelVignette)
        {
            if (m_importProgressEnumerator != null)
            {
                GlobalManager.StopChildCoroutine(m_importProgressEnumerator);
            }

            m_modelsToCheckForProgress.Add(library3dModelVignette.GetVsImportItem());
            m_importProgressEnumerator = ImportProgressEnumerator();
            GlobalManager.StartChildCoroutine(m_importProgressEnumerator);
        }

        /// <summary>
        /// Removes the Imported Models to check for progress of import.
        /// When it's called, progress is immediately refreshed, and the import progress bar can show a different value.
        /// </summary>
        /// <param name="importItems"></param>
        public void RemoveFromLibraryMainProgress(List<VsImportItem> importItems)
        {
            // Public list form of the removal. Items not being tracked are ignored, and the
            // averager restarts even when nothing was removed.
            if (m_importProgressEnumerator != null)
            {
                GlobalManager.StopChildCoroutine(m_importProgressEnumerator);
            }

            foreach (VsImportItem item in importItems)
            {
                if (m_modelsToCheckForProgress.Contains(item))
                {
                    m_modelsToCheckForProgress.Remove(item);
                }
            }

            m_importProgressEnumerator = ImportProgressEnumerator();
            GlobalManager.StartChildCoroutine(m_importProgressEnumerator);
        }

        /// <summary>
        /// Removes the Imported Model to check for progress of import.
        /// When it's called, progress is immediately refreshed, and the import progress bar can show a different value.
        /// </summary>
        /// <param name="importItem"></param>
        private void RemoveFromLibraryMainProgress(VsImportItem importItem)
        {
            // Called from the cancel handler; the restart sends a fresh value at once, or 101 when
            // the list is now empty.
            if (m_importProgressEnumerator != null)
            {
                GlobalManager.StopChildCoroutine(m_importProgressEnumerator);
            }

            if (m_modelsToCheckForProgress.Contains(importItem))
            {
                m_modelsToCheckForProgress.Remove(importItem);
            }

            m_importProgressEnumerator = ImportProgressEnumerator();
            GlobalManager.StartChildCoroutine(m_importProgressEnumerator);
        }

        /// <summary>
        /// Sends 101 at once when nothing is tracked. Otherwise every half second it averages the
        /// loading percentage of items that have not failed. Example: three items, one failed, the
        /// others at 40 and 80, give 120 / 2 = 60. When every item has failed, the mean is set to
        /// 100, which ends the loop.
        /// </summary>
        private IEnumerator ImportProgressEnumerator()
        {
            if (m_modelsToCheckForProgress.IsNullOrEmpty())
            {
                OnMainImportProgressInPercentageChanged?.Invoke(101f, this);
                yield break;
            }

            // Taken once per run; any change to the list restarts the coroutine, so the count
            // matches the list for that run.
            int numberOfItemsLoading = m_modelsToCheckForProgress.Count;

            float meanProgress = 0f;

            while (meanProgress < 99.9f)
            {
                int failedItemsCount = 0;
                float combinedProgress = 0f;

                foreach (VsImportItem item in m_modelsToCheckForProgress)
                {
                    if (item.CurrentLiveState == VsImportItem.LiveState.Failed)
                    {
                        failedItemsCount++;
                    }
                    else
                    {
                        combinedProgress += item.GetLoadingPercentage();
                    }
                }

                int itemsLoading = numberOfItemsLoading - failedItemsCount;

                if (itemsLoading == 0)
                {
                    meanProgress = 100;
                }
                else
                {
                    meanProgress = combinedProgress / itemsLoading;
                }

                OnMainImportProgressInPercentageChanged?.Invoke(meanProgress, this);
                yield return new WaitForSeconds(.5f);
            }

            // Failed items stay in the list until this point and are cleared along with the rest;
            // 101 is then sent, the same value used for an empty list or a failed import.
            m_modelsToCheckForProgress.Clear();
            OnMainImportProgressInPercentageChanged?.Invoke(101f, this);
        }

        #endregion

        #region License

        /// <summary>
        /// Runs at Initialize and on every feature change. When import is not licensed, the flag is
        /// cleared and a temporary notification is shown at once if initial loading has ended, or
        /// queued for its end otherwise. Each call made before loading ends queues another
        /// notification.
        /// </summary>
        private void InitializeImport3DModelsBasedOnLicense()
        {
            LicenseGlobalManager licenseManager = LicenseGlobalManager.Instance;

            if (!licenseManager)
            {
                DebugUtil.Log(LogType.Error, "[DEBUG LICENSE] No LicenseGlobalManager found");
                return;
            }

            bool isImport3DModelsFlag = (bool)licenseManager &&
                                        licenseManager.FeaturesManager.Import3DModelsFlag;
            
            Debug.Log($"[DEBUG LICENSE] Features are : Import3DModels = {isImport3DModelsFlag}");

            if (!isImport3DModelsFlag)
            {
                m_hasImport3DModelsLicensePermits = false;

                if (LaunchingBehaviour.InitialLoadingEnded)
                {
                    NotificationManager.Get().CreateTemporaryNotification(
                        LocalizationUtil.GetLocalizedString("Tablette", "NoImport3DModelsLicense"), 6);
                }
                else
                {
                    LaunchingBehaviour.OnEndInitialLoadingAction += () => NotificationManager.Get()
                        .CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("Tablette",
                            "NoImport3DModelsLicense"), 6);
                }

                return;
            }

            m_hasImport3DModelsLicensePermits = true;
        }

        /// <summary>
        /// Returns the flag as last set by the license check; false before the first check and
        /// whenever import is not licensed.
        /// </summary>
        public bool HasImport3DModelsLicense()
        {
            return m_hasImport3DModelsLicensePermits;
        }

        #endregion
    }
}
