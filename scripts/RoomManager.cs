/*
 * Builds a layer of room objects from a premises structure file and links items, lines and game
 * objects to those rooms and to floors by bounding-box overlap. Initialize reads the floor-plan
 * mapping file into two static name dictionaries and waits for the session's model table. It then
 * imports the first .MSZ (or else .VSZ) file of the premises directory and, on the main thread,
 * walks the imported group tree into GameObjects on the LOCAUX layer, listed in RoomFlatList.
 * InitProcessMethod then creates the rest-of-the-world room, switches the anchor plan, raises
 * RoomManagerIsInitialized and publishes the init task. After that, items queued from any thread
 * are linked to rooms and floors in Update under a per-frame time budget.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Script;
using Script._3DModelDisplay;
using Script._RV;
using Script._3DModelDisplay.VsImportItem;
using Script.BrowsingWheel;
using Script.General;
using Script.IHM.Plan;
using Script.IHM.Premises;
using Script.POI;
using Script.Pov.IO;
using Script.Premises;
using Script.Util;
using Script.General.Managers;
using Sirenix.Utilities;
using UnityEngine;
using VS.Util;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using ProjectFileInfo = Script.General.Project.ProjectReader.ProjectFileInfo;
using ProjectFileNames = Script.General.Project.ProjectReader.ProjectFileNames;
using VSItemDataType = Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType;
using System.Threading;

[Serializable]
public class RoomManager : VSGenericManager
{
    #region VARIABLES
    /// <summary>
    /// Set in the constructor; supplies project file infos, the RoomMainGo parent, Manager3D and
    /// TourManager.
    /// </summary>
    private GlobalManager m_globalManager;
    public GameObject m_virtualCam;
    /// <summary>
    /// Activated once the structure import has been attempted, whether or not it produced a group.
    /// </summary>
    public GameObject temp_Pedestal;
    /// <summary>
    /// Assigned to the renderer of every room object built here, individual or merged.
    /// </summary>
    public Material m_originalReelMaterial;
    
    /// <summary>
    /// Premises paths from the project; only the first is used, and it must be a directory.
    /// </summary>
    public List<string> m_fileNames = new List<string>();
    /// <summary>
    /// Floor-plan mapping paths; only the first file is parsed by LocatorsPlansMappingReading.
    /// </summary>
    public List<string> m_floorsPlansMappingPaths = new List<string>();
    /// <summary>
    /// Static, so the static name lookups work without an instance; filled together with the
    /// reverse map below and not cleared by Destroy.
    /// </summary>
    private static Dictionary<string, string> m_projectFloorNameToPremiseName = new Dictionary<string, string>();
    private static Dictionary<string, string> m_premiseNameToProjectFloorName = new Dictionary<string, string>();
    /// <summary>
    /// Root group of the imported premises structure, kept after the walk that builds the room
    /// objects.
    /// </summary>
    private RvDEItemGroup m_roomStructure;
    
    /// <summary>
    /// The real room root : a gameobject with multiple Child corresponding to the note structure to browse in the app
    /// </summary>
    private GameObject m_realRoomRoot;
    /// <summary>
    /// Every room that got a RealPremiseBehaviour, in creation order; item linking, name lookup and
    /// floor linking iterate it.
    /// </summary>
    public List<PremiseBehaviour> RoomFlatList { get; private set; } = new List<PremiseBehaviour>();
    /// <summary>
    /// Read by the floor lookups and linking methods; LinkAllRoomsWithFloors and
    /// LinkGameObjectWithFloor cast each entry to RealFloorBehaviour.
    /// </summary>
    public List<FloorBehaviour> RealFloorList { get; private set; } = new List<FloorBehaviour>();
    public List<IVSBrowsingElement> m_roomFlatBrowsingList { get; private set; } = new List<IVSBrowsingElement>();
    /// <summary>
    /// La liste des POI présente sur le plan clé actuel
    /// </summary>
    private List<VSDisplayContext> m_currentKeyplanPOIs = new List<VSDisplayContext>();
    
    public AnchorPlan m_anchorPlan;
    /// <summary>
    /// When false, room renderers are disabled, so rooms act only as invisible trigger volumes.
    /// </summary>
    public bool m_showMeshRenderer;
    
    /// <summary>
    /// Created in InitProcessMethod under RoomMainGo and destroyed in Destroy.
    /// </summary>
    private static GameObject m_restOfTheWorldZone;
    /// <summary>
    /// Catch-all room for items whose bounds overlap no room in RoomFlatList.
    /// </summary>
    public static RealPremiseBehaviour RestOfTheWorldRoom { get; private set; } 

    /// <summary>
    /// Raised from InitProcessMethod on every completion path of Initialize, including failed ones.
    /// </summary>
    public event Action RoomManagerIsInitialized;
    /// <summary>
    /// Static; null until InitProcessMethod runs, so InitProcess falls back to the base task until
    /// then.
    /// </summary>
    private static System.Threading.Tasks.Task<bool> m_initProcess;

    /// <summary>
    /// Filled by EnqueueItemToAddToRoomAndFloor from any thread and drained on the main thread by
    /// Update.
    /// </summary>
    private ConcurrentQueue<RvDEItem> m_itemsReadyToBeAddedToRoomsAndFloors =
         new ConcurrentQueue<RvDEItem>();
    public RealPremiseBehaviour CurrentReelRoom { get; private set; }
    /// <summary>
    /// Permet de changer la salle actuelle
    /// </summary>
    public void SetCurrentRealRoom(RealPremiseBehaviour room)
    {
        CurrentReelRoom = room;
    }
[SerializeField]
public ProjectFloor m_currentFloor {get; private set;}        // Stock le plan actuellement affiché
    public void ShowModelsOnKeyPlanForFloor(ProjectFloor floor, bool replaceCurrentFloor = true)
    {
        
        if (replaceCurrentFloor)
        {
            m_currentFloor = floor;
        }

        ShowModelsOnKeyPlanViaRoomManagerFor(floor);
    }
    
    /// <summary>
    /// Effectue un changement de plan. DOIT ETRE UTILISEE POUR CHANGER LE PLAN ET AFFICHER LES MODELES DISPONIBLES
    /// </summary>
    public void ChangeCurrentRealFloorDisplayed(ProjectFloor floor)
    {
        // Same floor as the stored one: the plan is not reloaded.
        if (m_currentFloor == floor)
        {
            return;
        }
        m_anchorPlan.ChangePlanFully(floor, true);
    }

    public void ShowModelsOnKeyPlanViaRoomManagerFor(ProjectFloor floor)
    {
        m_globalManager.Manager3D.ShowModelsOnKeyplanFor(floor);
    }
    
    public List<SimpleBrowsingGroup> m_floorsRoomsTree { get; private set; }
    #endregion

    #region RECUPERATION METHODS
    /// <summary>
    /// Returns the live static project-to-premise map itself, so changes made by a caller affect
    /// every later lookup.
    /// </summary>
    public Dictionary<string, string> getPlansFloorsMappingDictionnary()
    {
        return m_projectFloorNameToPremiseName;
    }

    /// <summary>
    /// Returns null when the premise name has no mapping entry.
    /// </summary>
    public static string GetProjectNameFromPremiseName(string premiseFloorName)
    {
        return m_premiseNameToProjectFloorName.TryGetValue(premiseFloorName, out string result) ? result : null;
    }
    
    public static string GetPremiseNameFromProjectName(string projectFloorName)
    {
        return m_projectFloorNameToPremiseName.TryGetValue(projectFloorName, out string result) ? result : null;
    }

    /// <summary>
    /// Maps the given name through the project-to-premise dictionary, then finds the floor
    /// GameObject with the mapped name; with an entry "PLAN_A" → "Etage 1", passing "PLAN_A"
    /// returns the floor named "Etage 1", and an unmapped name gives null.
    /// </summary>
    public FloorBehaviour GetFloorFromPremiseName(string planName)
    {
        if (!m_projectFloorNameToPremiseName.ContainsKey(planName))
            return null;
        string floorName = m_projectFloorNameToPremiseName[planName];
        return FindFloorFromPremiseName(floorName);
    }
    public FloorBehaviour GetFloorFromProjectData(ProjectFloor pf)
    {
        // First floor whose ProjectFloor equals pf under that type's == operator, or null.
        return RealFloorList.FirstOrDefault(floor => floor.ProjectFloor == pf);
    }

    public FloorBehaviour FindFloorFromPremiseName(string name)
    {
        if (RealFloorList is null || RealFloorList.Count == 0)
        {
            return null;
        }
        
        // Exact, case-sensitive match on the GameObject name; first match in list order wins.
        return RealFloorList.FirstOrDefault(floor=>floor.name.Equals(name));
    }
    #endregion

    #region MONOBEHAVIOUR METHODS

    /// <summary>
    /// Registers itself with the global manager on construction.
    /// </summary>
    public RoomManager(GlobalManager instance)
    {
        m_globalManager = instance;
        m_globalManager.Register(this);
    }

    /// <summary>
    /// Destroys the room root and the rest-of-the-world zone; RoomFlatList and the static name maps
    /// are left as they are.
    /// </summary>
    public override void Destroy()
    {
        GameObjectUtil.Destroy(m_realRoomRoot,m_restOfTheWorldZone );
        Initialized = false;
    }

    /// <summary>
    /// Checks if its ready for initialization. 
    /// This is up to each manager/asset to decide this.
    /// For exemple ThaboretisManager will need the computational result froù ThaboretisUI, to be actualised, before creating the placeholders again.
    /// Or a webdownloadmanager to have downloaded assets from the internet
    /// </summary>
    /// <returns></returns>
    public override bool IsReadyForInitialization()
    {
        List<ProjectFileInfo> projectFileInfos = m_globalManager.GetProjectInfos(ProjectFileNames.Premises);
        if (projectFileInfos.IsNullOrEmpty())
        {
            DebugUtil.Log(LogType.Error, "No Premise Path");
            return false;
        }

        // When the premise path is null, the log level depends on the root project path: Warning
        // when there is none, Error when there is one; either way the manager is not ready.
        if (projectFileInfos[0].GetPath() == null)
        {
            string path = null;
            //temporary hack
            if (!m_globalManager.GetProjectInfos(ProjectFileNames.Root).IsNullOrEmpty() && !m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.Root)).IsNullOrEmpty())
                path = m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.Root))[0];
            DebugUtil.Log(path == null ? LogType.Warning : LogType.Error,
                $"[Manager Initialization] No premises file: {projectFileInfos}");
            return false;
        }

        // A floor-plan mapping file is also required before initialization can start.
        List<ProjectFileInfo> floorPlanMapping = m_globalManager.GetProjectInfos(ProjectFileNames.FilePlanMapping);
        if (floorPlanMapping.IsNullOrEmpty())
        {
            //fpm file is included in project parser only with new standa fpm file, so we need to throw an exeption only for new std project
            
            Debug.LogError("No FPM file");
            return false;
        }

        if (floorPlanMapping[0].GetPath() == null)
        {
            //fpm file is included in project parser only with new standard fpm file, so we need to throw an exeption only for new std project
            
            DebugUtil.Log(LogType.Error, $"No FPM file: {floorPlanMapping}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Exposes the task published by InitProcessMethod once it exists, otherwise the base task.
    /// </summary>
    public override System.Threading.Tasks.Task<bool> InitProcess { get =>  m_initProcess ??  base.InitProcess;}

    /// <summary>
    /// Create Premises placeholders after computation
    /// </summary>
    public override void Initialize()
    {
        // The true argument lets the search find an AnchorPlan on an inactive object too.
        m_anchorPlan = UnityEngine.Object.FindObjectOfType<AnchorPlan>(true);
        
        GameObject father = m_globalManager.RoomMainGo;
        
        // Captured here so the continuations that create GameObjects run on the thread that called
        // Initialize, which must therefore be Unity's main thread.
        TaskScheduler mainThread = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();

        m_fileNames = m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.Premises));
        m_floorsPlansMappingPaths = m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.FilePlanMapping));


        // No premise path: initialization still finishes, with a false result.
        if (m_fileNames.IsNullOrEmpty())
        {
            InitProcessMethod(false);
            return;
        }
        
        //charge le fichier de structure des locaux.
        string buildingPath = m_fileNames[0];
        if (!Directory.Exists(buildingPath))
        {
            InitProcessMethod(false);
            return;
        }
        
        DirectoryInfo dirInfo = new DirectoryInfo(buildingPath);
        
        // .MSZ files are preferred; .VSZ files are searched only when none exist, and with neither
        // initialization succeeds with no rooms.
        var files = dirInfo.GetFiles("*.MSZ", SearchOption.TopDirectoryOnly);
        if (files.Length == 0)
        {
            files = dirInfo.GetFiles("*.VSZ", SearchOption.TopDirectoryOnly);
            if (files.Length == 0)
            {
                InitProcessMethod(true);
                return;
            }
        }

        //root of the tree
        m_floorsRoomsTree = new List<SimpleBrowsingGroup>()
        {
            new SimpleBrowsingGroup(null, "floorsRoomsTree")
        };

        //chargement de FPM

        if (m_floorsPlansMappingPaths != null && !m_floorsPlansMappingPaths.Equals(""))
        {
            // Read before the import so the name dictionaries are filled before rooms and floors
            // are built.
            LocatorsPlansMappingReading();
        }
        
        
        
        // The wait runs on a pool thread; the continuation is scheduled on the main thread only
        // when this task ran to completion.
        Task.Run(async () =>
        {
            //wait for the structures to get recalculated when geomodification
            await GlobalManager.Instance.SessionManager.ModelTableInitProcess;
            
        }).ContinueWith((Task task, object o) =>
        {
            //load the global structure of the premises
            VSImporter.singleImport(files[0].FullName, addToConsistencyList: true, keepOpen: false,
                vsItemDataType: VSItemDataType.Project, allowConversion: true, canAddToModelDB: false).
            ContinueWith((Task<RvDEItemGroup> task2, object o2) =>
            {
                // Result is only read when the import ran to completion; otherwise, as with a null
                // result, room building is skipped but the pedestal is shown.
                RvDEItemGroup bat = task2.Status == TaskStatus.RanToCompletion ? task2.Result : null;
                
                // Room building runs only when the import returned a group.
                if (bat != null)
                {
                    //aggregate
                    //turn it into gameObjects
                    //make them boxes ? for browsing in the scene
                    m_roomStructure = bat;
                    m_roomStructure.addMetadata("LOCAL_TYPE ","ROOT");
                    // The root object is placed at the center of the imported group's bounding
                    // box.
                    m_realRoomRoot = CreateRoom(father, m_roomStructure);
                    try
                    {
                        // An exception thrown during the walk is logged, and initialization
                        // continues with the rooms built so far.
                        WalkAndSetRooms(m_roomStructure, m_realRoomRoot);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"[RoomManager] FailedInitialization : {e}");
                    }
                    
                    // Reparents the root under RoomMainGo and gives it the app's life-size
                    // premises name.
                    m_realRoomRoot.transform.parent = father.transform;
                    m_realRoomRoot.name = AppState.s_nameOfLifeSizePremises;
                    
                }
                if (temp_Pedestal)
                {
                    temp_Pedestal.SetActive(true);
                }
                // Reports success even when the import gave no structure.
                InitProcessMethod(true);
            },null,CancellationToken.None, TaskContinuationOptions.None, mainThread);
            
            
        }, null, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, mainThread);

    }

    /// <summary>
    /// Shared end of every Initialize path; uses m_anchorPlan, which Initialize sets before any
    /// early return.
    /// </summary>
    private void InitProcessMethod(bool initResult)
    {
        m_restOfTheWorldZone = new GameObject("restOfTheWorldZone");
        m_restOfTheWorldZone.transform.parent = m_globalManager.RoomMainGo.transform;
        RestOfTheWorldRoom = m_restOfTheWorldZone.AddComponent<RealPremiseBehaviour>();
        ChangePlan(m_anchorPlan.CurrentFloor, true);
        RoomManagerIsInitialized?.Invoke();
        // Initialized is set inside a task, so it turns to initResult asynchronously, and awaiters
        // of InitProcess get the same value.
        m_initProcess = Task.Run(async () => Initialized = initResult);
    }


    /// <summary>
    /// Recursive walk: subgroups are processed before this group's items; groups at depth 0 and 1
    /// give one room per non-line item, and deeper groups have their items merged into one mesh.
    /// For example, a depth-2 group "R12" gets a GameObject "R12" holding one merged room, while a
    /// depth-3 subgroup adds its own merged room under that same object.
    /// </summary>
    private void WalkAndSetRooms(RvDEItemGroup group, GameObject parent)
    {
        GameObject premiseGo = CreateGroupsGameObject(group, parent);
        // Groups at depth 0 or below get no GameObject, so their children attach to the room root
        // instead.
        group.GetSubGroups().ForEach(grp => WalkAndSetRooms(grp, premiseGo? premiseGo: m_realRoomRoot));
        if (group.Depth < 2)
        {
            foreach (RvDEItem item in group.GetItems())
            {
                if (item is RvLineItem)
                    continue;
                GameObject realRoom = CreateRealObjects(premiseGo, item);
                if (!realRoom)
                    continue;
                realRoom.transform.parent = (premiseGo ? premiseGo : m_realRoomRoot).transform;
            }
        }
        else
        {
            MergeItems(group, premiseGo);
        }
    }
    
    /// <summary>
    /// Instantiates each non-line item as a temporary mesh object and expresses every mesh in the
    /// first item's local frame, so all of them can be combined into one object.
    /// </summary>
    private void MergeItems(RvDEItemGroup group, GameObject premiseGo)
    {
        GameObject combined = new GameObject()
        {
            name = group.Name
        };
        CombineInstance[] combine;
        List<MeshFilter> realRooms = new List<MeshFilter>();
        List<RvDEItem> rvDEItems = new List<RvDEItem>();
        foreach (RvDEItem item in group.GetItems())
        {
            if (item is RvLineItem)
                continue;
            rvDEItems.Add(item);
        }
        // Sized for all non-line items; combine and realRooms share the index, which advances only
        // when an item produced an object.
        combine = new CombineInstance[rvDEItems.Count];
        int index = 0;
        Matrix4x4 globalInverse = Matrix4x4.identity;
        foreach (RvDEItem item in rvDEItems)
        {
            GameObject realRoom = CreateRealMesh(premiseGo, item);
            if (!realRoom)
                continue;
            
            realRooms.Add(realRoom.GetComponent<MeshFilter>());
            Matrix4x4 globalTransform = Matrix4x4.identity;
            // The first item keeps an identity transform and defines the reference frame; each
            // later item gets firstWorldToLocal × itsLocalToWorld.
            if (index == 0)
            {
                globalInverse = realRooms[index].transform.worldToLocalMatrix;

            }
            else
            {
                globalTransform = globalInverse * realRooms[index].transform.localToWorldMatrix;
            }

            combine[index].mesh = realRooms[index].sharedMesh;
            combine[index].transform = globalTransform;
            
            // Only the temporary GameObject is destroyed; its shared mesh has already been taken
            // into the combine array.
            UnityEngine.Object.Destroy(realRoom);
            index++;
        }

        // globalInverse.inverse is the first item's local-to-world matrix, which puts the combined
        // vertices, expressed in that item's frame, back in their world place.
        MatrixUtil.FromMatrix(combined.transform, globalInverse.inverse);
        CombineMesh(combine, combined);
        combined.transform.parent = premiseGo.transform;
        // Unlike PrepareRealModels, the merged room gets a PremiseInfo without a structure node.
        CreateSingleItemFromGroup(combined);

    }
    
    private void CreateSingleItemFromGroup(GameObject realRoom)
    {
        Renderer rend = realRoom.GetComponent<MeshRenderer>();
        rend.material = m_originalReelMaterial;
        if (!m_showMeshRenderer)
        {
            rend.enabled = false;
        }
        realRoom.layer = LayerMask.NameToLayer("LOCAUX");
        // A Rigidbody without gravity lets the trigger collider report overlaps without the room
        // falling.
        realRoom.AddComponent<Rigidbody>().useGravity = false;
        realRoom.AddComponent<PremiseInfo>();
        RealPremiseBehaviour r = realRoom.AddComponent<RealPremiseBehaviour>();
        r.group.SetName(r.name);
        RoomFlatList.Add(r);
    }
    
    /// <summary>
    /// Builds the merged mesh plus a renderer and a collider; the collider is convex because Unity
    /// mesh colliders must be convex to act as triggers, so the trigger volume is the convex hull
    /// of the merged rooms.
    /// </summary>
    private void CombineMesh(CombineInstance[] combine, GameObject main)
    {
        MeshFilter m = main.AddComponent<MeshFilter>();
        m.mesh = new Mesh();
        m.mesh.CombineMeshes(combine);
        m.mesh.Optimize();
        MeshRenderer mr = main.AddComponent<MeshRenderer>();
        MeshCollider mc = main.AddComponent<MeshCollider>();
        if (!m_showMeshRenderer)
        {
            mr.enabled = false;
        }
        mc.convex = true;
        mc.isTrigger = true;
    }
    
    private void RescaleMesh(Mesh mesh)
    {
        Vector3[] vertices = mesh.vertices;
        Vector3[] scaled = new Vector3[vertices.Length];
        for (int i = 0; i < scaled.Length; i++)
        {
            var vertex = vertices[i];
        }

    }
    #region Premises
    /// <summary>
    /// Depth -1 and 0 yield no object, depths 1 and 2 yield a new child of parent named after the
    /// group, and deeper groups reuse parent.
    /// </summary>
    private GameObject CreateGroupsGameObject(RvDEItemGroup group, GameObject parent)
    {
        switch (group.Depth)
        {
            case -1:
            case 0:
                return null;
            case 1:
            case 2:
                return new GameObject(group.Name)
                {
                    transform =
                    {
                        parent = parent.transform
                    }
                };
            default:
                break;
        }

        return parent;
    }
    /// <summary>
    /// Builds a floor object for a group, resolving its ProjectFloor through the name mapping and
    /// the TourManager (only if the TourManager is initialized), and hangs its browsing group under
    /// the tree root.
    /// </summary>
    private GameObject HandleLevelOneForPremises(RvDEItemGroup group, GameObject parent)
    {
            GameObject premiseGo = new GameObject(group.Name)
        {
            transform =
            {
                parent = parent.transform
            }
        };
        RealFloorBehaviour realFloorBehaviour = premiseGo.AddComponent<RealFloorBehaviour>();

            var tourManager = m_globalManager.TourManager;
            var floorName = GetProjectNameFromPremiseName(group.Name);
                    
            if (tourManager.Initialized)
                realFloorBehaviour.ProjectFloor = tourManager.GetFloorByName(floorName);
                
                
            if(realFloorBehaviour.ProjectFloor == null)
                DebugUtil.Log(LogType.Error, "No real floor infos: " + realFloorBehaviour.name);

            realFloorBehaviour.Group.SetName(realFloorBehaviour.name);
            realFloorBehaviour.Group.SetParent(m_floorsRoomsTree[0]);
            m_floorsRoomsTree[0].AddChild(realFloorBehaviour.Group);
            return premiseGo;
    }

    
    /// <summary>
    /// Parses the mapping file line by line: lines containing "*" are ignored, "##" starts a
    /// comment, and the text before "::" must contain "Plancher". For example, "Plancher :: PLAN_A
    /// == Etage 1 ## x" maps plan "PLAN_A" to floor "Etage 1".
    /// </summary>
    private void LocatorsPlansMappingReading()
    {
        try
        {
            StreamReader reader = new StreamReader(m_floorsPlansMappingPaths[0]);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if(line.Contains("*") == false)
                {
                    string[] splitted = Regex.Split(Regex.Split(line,"##")[0],"::");
                    if (splitted.Length > 1 && splitted[0].Trim().Contains("Plancher"))
                    {
                        // A "Plancher" line without "::" or "==" is skipped.
                        string[] splittedSplitted = Regex.Split(splitted[1],"==");
                        if (splittedSplitted.Length < 2)
                            continue;
                        string nameOfPlane = splittedSplitted[0].Trim();
                        string nameOfFloor = splittedSplitted[1].Trim();
                        FillFPMDictionnaries(nameOfPlane, nameOfFloor);
                    }
                }
            }
        }
        catch(IOException ioe)
        {
            DebugUtil.Log(LogType.Warning, "Warning During the floorsPlansMappingPath reading :" + ioe);
        }
    }
    /// <summary>
    /// Last write wins in both directions; if two plans map to one floor, the reverse map keeps the
    /// later plan.
    /// </summary>
    private static void FillFPMDictionnaries(string plane, string floor)
    {
        m_projectFloorNameToPremiseName[plane] = floor;
        m_premiseNameToProjectFloorName[floor] = plane;
    }
    
    public void ChangePlan(ProjectFloor floor, bool replaceCurrentFloor)
    {
        m_anchorPlan.ChangePlanFully(floor, replaceCurrentFloor);
    }

    #endregion
    #region RealObject

    /// <summary>
    /// Instantiates one item as a standalone room and gives it colliders and room behaviour; the
    /// caller reparents it again afterwards.
    /// </summary>
    private GameObject CreateRealObjects(GameObject parent, RvDEItem item)
    {
        GameObject realRoom = InstantiateAsReal(item);
        if (!realRoom)
            return null;
        realRoom.transform.parent = parent?.transform;
        PrepareRealModels(item, realRoom);
        return realRoom;
    }
    
    /// <summary>
    /// Objects without a MeshRenderer return early, so they get no collider or room behaviour and
    /// are not added to RoomFlatList.
    /// </summary>
    private void PrepareRealModels(RvDEItem rvDEItem, GameObject realRoom)
    {
        Renderer rend = realRoom.GetComponent<MeshRenderer>();
        if (!rend)
            return;
        rend.material = m_originalReelMaterial;
        if (!m_showMeshRenderer)
        {
            rend.enabled = false;
        }

        realRoom.layer = LayerMask.NameToLayer("LOCAUX");
        Collider[] colliders = realRoom.GetComponents<Collider>();
        if (!colliders.IsNullOrEmpty())
        {
            foreach (Collider col in colliders)
            {
                // Destroy is deferred to the end of the frame, so the old colliders still exist
                // next to the new ones until then.
                GameObject.Destroy(col);
            }
        }

        // Box items get a box trigger and mesh items a convex mesh trigger; other item types keep
        // no collider.
        if (rvDEItem is RvGenericBoxItem)
        {
            RvMeshItem.PrepareMeshForTexture(realRoom, true, 0.05f);
            realRoom.AddComponent<BoxCollider>().isTrigger = true;
        }
        if (rvDEItem is RvMeshItem)
        {
            MeshCollider mc = realRoom.AddComponent<MeshCollider>();
            mc.convex = true;
            mc.isTrigger = true;
        }

        realRoom.AddComponent<Rigidbody>().useGravity = false;
        // Keeps the source structure node on the room so it can be traced back to the imported
        // data.
        realRoom.AddComponent<PremiseInfo>().m_structureNode = rvDEItem;
        RealPremiseBehaviour r = realRoom.AddComponent<RealPremiseBehaviour>();
        r.group.SetName(r.name);
        RoomFlatList.Add(r);
    }
    
    #endregion
    
    #region PlaceholderObject

    /// <summary>
    /// Creates the temporary per-item object used only for mesh merging, so it gets a material and
    /// layer but no collider or room behaviour.
    /// </summary>
    private GameObject CreateRealMesh(GameObject parent, RvDEItem item)
    {
        GameObject realRoom = InstantiateAsReal(item);
        if (!realRoom)
            return null;
        realRoom.transform.parent = parent?.transform;
        PreparePlaceholderModels(item, realRoom);
        return realRoom;
    }
    
    private void PreparePlaceholderModels(RvDEItem rvDEItem, GameObject realRoom)
    {
        
        Renderer rend = realRoom.GetComponent<MeshRenderer>();
        if (!rend)
            return;
        rend.material = m_originalReelMaterial;
        if (!m_showMeshRenderer)
        {
            rend.enabled = false;
        }

        realRoom.layer = LayerMask.NameToLayer("LOCAUX");
        
    }
    #endregion
    /// <summary>
    /// creates new empty Gameobject on disk to represent a part of the model
    /// </summary>
    /// <param name="group"></param>
    /// <returns></returns>
    private GameObject CreateRoom(GameObject parent, RvDEItemGroup group)
    {
        // Position is assigned before the parent, so the bounding-box center is the world
        // position, and setting the parent keeps it.
        return new GameObject("Room from group : "+group.Name) { transform = { position = group.BB.center(), parent = parent.transform } };
    }

    /// <summary>
    /// Create the real version of the object (used during init of the roomManager)
    /// </summary>
    /// <param name="rvDEItem"></param>
    /// <returns></returns>
    private GameObject InstantiateAsReal(RvDEItem rvDEItem, bool active = false)
    {
        // Line items produce no object; everything else is displayed immediately in the default
        // display context.
        if (rvDEItem is RvLineItem)
            return null;
        return rvDEItem.DisplayImmediate(VSDisplayContext.DisplayType.DEFAULT, null);
    }

    #region Items
    /// <summary>
    /// Works when the item has no room, and always ends with the item's room reference cleared.
    /// </summary>
    public void UnLinkItemWithRoom(VsPOI item)
    {
        if (item.Room)
        {
            item.Room.Remove(item);
        }
        item.Room = null;
    }
    
    public void UnLinkItemWithFloor(VsPOI item)
    {
        if (item.Floor)
        {
            item.Floor.Remove(item);
        }
        item.Floor = null;
    }
    #endregion
    
    // For Linking Purpose
    public override void Update()
    {
        base.Update();
        long endTime = DateTime.Now.Ticks;
        
        AddItemToRoomAndRoom(endTime + new TimeSpan(0,0,0,0,m_addTimeLimitMS).Ticks);
        
    }
    
    [SerializeField]
    private int m_addTimeLimitMS = 5;

    /// <summary>
    /// Time is checked before each item, so at least one item is processed per call and the last
    /// one may overrun; with a 5 ms budget and 2 ms per item, items start at 0, 2 and 4 ms and the
    /// loop stops at 6 ms.
    /// </summary>
    private void AddItemToRoomAndRoom(long timeToStop)
    {
        long timeBeforeOperation;
        do
        {
            timeBeforeOperation = DateTime.Now.Ticks;
            

            RvDEItem nextItem = NextItemToAddToRoomAndFloor();
            if (nextItem == null)
            {
                break;
            }
            
            LinkItemWithRoom(nextItem);
            LinkItemWithFloor(nextItem);
        } while (timeBeforeOperation < timeToStop);
    }

    private RvDEItem NextItemToAddToRoomAndFloor()
    {
        // Yields null when the queue is empty, which ends the loop above.
        m_itemsReadyToBeAddedToRoomsAndFloors.TryDequeue(out var item);
        return item;
    }

    
    /// <summary>
    /// Enqueue an edited and saved item .
    /// Because of the whole-floor-wide paradigm, we also add it to the model table
    /// To avoid errors later, when exporting.
    /// </summary>
    /// <param name="item"></param>
    public void EnqueueItemToAddToRoomAndFloor(RvDEItem item)
    {
        m_itemsReadyToBeAddedToRoomsAndFloors.Enqueue(item);
    }
    
    /// <summary>
    /// Adds the item to every room whose bounds intersect its bounding box, so one item can belong
    /// to several rooms; only when none match does it go to the rest-of-the-world room.
    /// </summary>
    public void LinkItemWithRoom(VsBaseItem item)
    {
        RvBox box = item.BB;
        if (box == null)
        {
            Debug.LogError("Item " + item.Name + " has no bound box");
            return;
        }

        Bounds bounds = box.ToBounds();
        bool isIntoAnyRoom = false;
        foreach (PremiseBehaviour premise in RoomFlatList)
        {
            Bounds b = premise.bounds;
            if (b.Intersects(bounds))
            {
                premise.Add(item);
                isIntoAnyRoom = true;
            }
        }
        
        if (isIntoAnyRoom)
            return;
        RestOfTheWorldRoom?.Add(item);
    }

    #region Link premises with floors
    public void LinkAllRoomsWithFloors()
    {
        foreach (RealFloorBehaviour floor in RealFloorList)
        {
            // The floors head the browsing wheel's floors/rooms tree, once each, as HandleLevelOneForPremises set the levels.
            if (m_floorsRoomsTree == null || floor.Group.Parent != null) continue;
            floor.Group.SetParent(m_floorsRoomsTree[0]);
            m_floorsRoomsTree[0].AddChild(floor.Group);
        }
        // Each entry is cast to RealPremiseBehaviour by the foreach.
        foreach (RealPremiseBehaviour realPremise in RoomFlatList)
        {
            LinkRoomWithFloor(realPremise);
        }
    }
    /// <summary>
    /// Checks if a premise is inside a floor and links it to the right floor component.
    /// Uses the premise BoundingBox
    /// </summary>
    /// <param name="realPremise"></param>
    public void LinkRoomWithFloor(RealPremiseBehaviour realPremise)
    {
        // Rooms without a collider (for example those built from objects with no MeshRenderer) are
        // not linked to any floor.
        Collider objCollider = realPremise.GetComponent<Collider>();
        if (objCollider == null)
        {
            return;
        }
        Bounds objBounds = objCollider.bounds;
        foreach (RealFloorBehaviour floor in RealFloorList)
        {
            Bounds floorBounds = floor.Bounds;
            
            // Only vertical overlap is tested, so a room links to every floor at its height
            // regardless of horizontal position.
            if (IntersectsWithErrorMargin(floorBounds, objBounds, 0.9f))
            {
                floor.AddRoom(realPremise);
                realPremise.AddFloor(floor);
            }
        }
    }

    
    /// <summary>
    /// Checks if the first bounding box overlaps with the second one taking into account an error margin.
    /// The error margin is relative to the total height of the two bounds combined.
    /// </summary>
    /// <param name="b1">The first bounding box.</param>
    /// <param name="b2">The second bounding box.</param>
    /// <param name="errorMargin">The error margin, represented as a percentage of the combined height of the two bounds.</param>
    /// <returns>True if the first bound overlaps with the second bound in the y-axis considering the error margin, false otherwise.</returns>    
    public bool IntersectsWithErrorMargin(Bounds b1, Bounds b2, float errorMargin = 0.9f)
    {
        // Floor center y 1.5 with extents 1.5 and room center 4.5 with extents 1.5 give distance 3
        // ≥ 0.9 × 3 = 2.7, so no overlap; a room centered at 2 with extents 1 gives 0.5 < 2.25, so
        // it overlaps.
        float yDistance = Math.Abs(b1.center.y - b2.center.y);
        float heightCombined = b1.extents.y + b2.extents.y;

        if (yDistance >= (errorMargin * heightCombined))
        {
            return false;
        }

        return true;
    }
    
    #endregion

    #region LinkItems with Floor
    /// <summary>
    /// Adds the item to every floor whose bounds intersect its bounding box; items that match no
    /// floor are left unlinked, with no fallback.
    /// </summary>
    public void LinkItemWithFloor(VsBaseItem item)
    {
        RvBox box = item.BB;
        if (box == null)
        {
            Debug.LogError("Item " + item.Name + " has no bound box");
            return;
        }

        Bounds bounds = box.ToBounds();
        bool isIntoAnyRoom = false;
        foreach (RealFloorBehaviour floor in RealFloorList)
        {
            if (floor.Bounds.Intersects(bounds))
            {
                floor.Add(item);
                isIntoAnyRoom = true;
            }
        }
    }
    
    /// <summary>
    /// The object must carry a Collider; it is added to each intersecting floor and also shown on
    /// the key plan when that floor's name matches the anchor plan's current floor.
    /// </summary>
    public void LinkGameObjectWithFloor(GameObject obj)
    {
        Bounds objBounds = obj.GetComponent<Collider>().bounds;
        foreach (FloorBehaviour floor in RealFloorList)
        {
            var (floorBehaviour, intersects) = CheckIfGoIntersectWithFloor(obj, (RealFloorBehaviour)floor, objBounds);
            if (intersects)
            {
                floorBehaviour.AddGameObject(obj);

                if (floor.name == GlobalManager.Instance.RoomManager.m_anchorPlan.CurrentFloor.Name)
                {
                    GlobalManager.Instance.Manager3D.ShowModelOnKeyPlan(obj);
                }
            }
        }
    }

    /// <summary>
    /// Tests against the floor's Box collider bounds; a default (all-zero) itemBounds is replaced
    /// by the object's collider bounds.
    /// </summary>
    public static (RealFloorBehaviour, bool) CheckIfGoIntersectWithFloor(GameObject obj, RealFloorBehaviour floorBehaviour, Bounds itemBounds = default)
    {
        if (itemBounds == default)
        {
            itemBounds = obj.GetComponent<Collider>().bounds;
        }
        var floorBounds = floorBehaviour.Box.bounds;
        if (!floorBounds.Intersects(itemBounds))
        {
            return (floorBehaviour, false);
        }

        return (floorBehaviour, true);
    }
    
    /// <summary>
    /// Returns the first room in RoomFlatList order that intersects the item, or null; the
    /// rest-of-the-world room is not considered, and the item must have a bounding box.
    /// </summary>
    public PremiseBehaviour GetLinkedRoomWithItemName(VsBaseItem item)
    {
        RvBox box = item.BB;
        Bounds itemBounds = box.ToBounds();
        return RoomFlatList.Select(room => (room, bounds: room.bounds)).Where(a => a.bounds.Intersects(itemBounds)).Select(a => a.room).FirstOrDefault();
    }
    #endregion
    


    /// <summary>
    /// Find a PremiseBehaviour from premise name.
    /// </summary>
    /// <param name="roomName"></param>
    /// <returns></returns>
    public RealPremiseBehaviour FindPremiseFromPremiseName(string roomName)
    {
        RealPremiseBehaviour truePremiseGo = null;
        foreach (PremiseBehaviour premiseGo in RoomFlatList)
        {
            if (premiseGo.name == roomName)
            {
                truePremiseGo = (RealPremiseBehaviour)premiseGo;
            }
        }

        return truePremiseGo;
    }
    
    public void UpdateAllLinesDisplayOnCurrentDisplayedFloor()
    {
        // Does nothing when there is no anchor plan or it shows no floor.
        if (!m_anchorPlan)
            return;
        
        ProjectFloor projectFloor = m_anchorPlan.CurrentFloor;
        if (!projectFloor)
            return;
        
        m_globalManager.Manager3D.SetLayerOfLinesAccordingToFloor(projectFloor);
    }

    public void UpdateLineDisplayOnCurrentDisplayedFloor(VSLine lineToUpdate)
    {
        if (lineToUpdate == null) { return; }
        if (!m_anchorPlan)
            return;
        
        ProjectFloor projectFloor = m_anchorPlan.CurrentFloor;
        if (!projectFloor)
            return;
        
        m_globalManager.Manager3D.SetLayerOfLineAccordingToFloor(projectFloor, lineToUpdate);
        
    }
    /// <summary>
    /// First floor in list order whose Box bounds contain the point, or null.
    /// </summary>
    public FloorBehaviour GetFloorForPoint(Vector3 position)
    {
        FloorBehaviour res = null;
        foreach (FloorBehaviour floor in RealFloorList)
        {
           
            if (floor.Box.bounds.Contains(position))
            {
                res = floor;
                break;
            }
        }

        return res;
    }
    #endregion
}
