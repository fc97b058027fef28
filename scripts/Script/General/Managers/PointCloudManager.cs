#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Assets.Script.Util;
using JetBrains.Annotations;
using Script.Util;
using Script.General.Managers;
using VS.Util;
using Script.General.Project;
using Script.PointCloudDisplay;
using Script.PointCloudDisplay.Context;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using Script.Segmentation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Script.General.Managers
{
    [Serializable]
    public class PointCloudManager : VSGenericManager
    {
        private static int s_nbPositionSave = 50;

        private static readonly PrefixedLogger Logger = new PrefixedLogger("[Octree Manager] ");
        private static readonly NullLogger EdLogger = new NullLogger("[Octree Manager] Debug");
        private static readonly Func<bool> ALWAYS = () => true;
        internal static readonly Log LogDebug = EdLogger.Log;
        internal static readonly Log Log = Logger.Log;
        internal static readonly Log LogError = Logger.LogError;
        internal static readonly Log LogWarning = Logger.LogWarning;
        private static readonly LogFormat LogFormat = Logger.LogFormat;
        private static readonly LogFormat LogErrorFormat = Logger.LogErrorFormat;
        private static readonly LogException LogException = Logger.LogException;


        [SerializeField]
        private VSOctreeNodeBehaviour m_nodePrefab;

        public long PointsDisplayed { get; private set; }
        public long NodesDisplayed { get; private set; }

        public int RamDepth
        {
            get => m_globalManager.ConfigManager.RamDepth;
            set => m_globalManager.ConfigManager.RamDepth = value;
        }

        public double LimitRamDurationWithoutBeUsedInMilli
        {
            get => m_globalManager.ConfigManager.RamDurationLimit;
            set => m_globalManager.ConfigManager.RamDurationLimit = value;
        }

        public float DepthLimit => m_globalManager.ConfigManager.DepthLimit;
        public bool BDisplayBoundingBox { get; private set; } = true;
        public int DistFocus { get; private set; } = 5;

        [FormerlySerializedAs("m_params")]
        [SerializeField]
        [InspectorName("Change Octree Params")]
        private Parameters m_nextParams = Parameters.DEFAULT;

        [SerializeField] private bool m_bUseOutOfFrustum  = true;
        public bool BUseOutOfFrustum => m_bUseOutOfFrustum;
        [SerializeField]
        private int m_outOfFrustumDeltaDepth    = 7;


        private double                                          m_pixelSizeInRadian;
        private double                                          m_pixelSizeTan;
        private float                                           m_horizontalFovDeg;
        private float                                           m_horizontalFovRad;
        private double                                          m_fovTan;
        private double                                          m_fovCos;
        private UnityEngine.Camera                              m_cameraUsed;
        private int                                             m_frustumId            = 0;
        private Transform                                       m_mainObject;
        private Transform                                       m_mainParent;
        private bool                                            m_bFirstTime = false;
        private bool                                            m_bEnableCollider;
        private GlobalManager                                   m_globalManager;
        public int OutFrustumDeltaDepth
        {
            get => m_outOfFrustumDeltaDepth;
            set => m_outOfFrustumDeltaDepth       = value;
        }
        public int OnePointOverN => m_onePointOverN;

        public long NbPointDisplayedMax
        {
            get => m_globalManager.ConfigManager.MaxPointsNumber;
            set => m_globalManager.ConfigManager.MaxPointsNumber = value;
        }
        public bool CheckBackTrack = false;
        public VSOctreeContext?                  MainOctreeContext { get; private set; }

        public bool                                             IsLoaded { get; private set; } = false;
        public bool                                             IsCameraHasToBeInitialized      {get;set;} = true;
        public Vector3                                          OctreeLocalCenterRelativeToMainParent { get; private set; }

        private Thread?    m_mainThread;
        private ScoringContext m_mainScoringContext;

        [NotNull] private ScoringContext[]                  m_octrees                      = new ScoringContext[0];
        private readonly List<Thread>                              m_workers          = new List<Thread>();
        private int                                                m_lastScoringIndex = 1;

        private Thread? m_scoringThread;
        
        public double m_loadingRatio = 0;
        private ScoringFields? mLatestScoringFields;
        
        private int m_octreeLayerDisplayed;
        
        private int m_octreeLayerHidden;


        // Commands from Main thread to Work Threads
        private ConcurrentQueue<Action>                             WorkSession;
        
        private ConcurrentQueue<(Func<bool>, Action)>               FinishedWork;
        
        [SerializeField] private double m_usedHeuristicPixelRatioHd = 2;

        [SerializeField] private int m_loadTimeLimitMS = 5;

        private double m_heuristicPixelRatioHdInitialisedValueSaved = -1;
        
        private double m_heuristicPixelRatioHdOnStart = 500;
        
        private VSOctree m_octree;
        
        private ConcurrentBag<VSOctreeNodeBehaviour> m_pool;
        
        private GameObject m_poolHolder;
        
        private readonly int m_onePointOverN = 1;
        
        private readonly GracePeriod m_grace;
        
        private PointCloudManager.Parameters m_cachedParams;

        
        /// <summary>
        /// Path to the point cloud parameters JSON
        /// </summary>
        static string ParametersPath()
            => Path.Combine(Application.streamingAssetsPath, "UserSettings", "point-cloud.json");

        public void SaveParams()
        {
            var path = ParametersPath();
            var json = JsonUtility.ToJson(Params, true);
            File.WriteAllText(path, json);
        }
        
        public static Parameters? LoadParams()
        {
            var path = ParametersPath();
            return !File.Exists(path) 
                ? null 
                : JsonUtility.FromJson<Parameters>(
                    File.ReadAllText(path)
                );
        }

        public PointCloudManager(GlobalManager instance)
        {
            m_globalManager = instance;
            m_globalManager.Register(this);
            m_grace = new GracePeriod(this);
        }

        private void Awake()
        {
            Log($"Awake {GetName()}");
        }

        private void Start()
        {
            if (m_scoringThread == null)
            {
                Log($"Start {GetName()}");
                m_scoringThread = new Thread(ScoreLoop) { Name = "Scoring thread" };
                m_scoringThread.Start();
            }
        }

        public override bool IsReadyForInitialization()
        {
            
            var project = m_globalManager.GetProjectInfo(ProjectReader.ProjectFileNames.PointCloud);
            if(!project.HasValue)
            {
                DebugUtil.Log(m_globalManager.GetProjectInfo(ProjectReader.ProjectFileNames.Root) == null ? LogType.Warning  : LogType.Error ,"[Manager Initialization] No root folder found: " + project);
                m_globalManager.LoadingRoomBehaviour.InitializeProgressBar();
                return false;
            }

            if (!Directory.Exists(project.Value.GetPath()))
            {
                m_globalManager.LoadingRoomBehaviour.InitializeProgressBar();
                return false;
            }

            return true;
        }
        public override void   Initialize()
        {
            Log($"OnEnable {GetName()}");

            m_octreeLayerDisplayed = LayerMask.NameToLayer("Octree Displayed");
            m_octreeLayerHidden = LayerMask.NameToLayer("Octree Hidden");
            var projectfilePathName = m_globalManager.GetProjectPathName(
                m_globalManager.GetProjectInfos(ProjectReader.ProjectFileNames.PointCloud)
            )[0];
            if (projectfilePathName == null)
            {
                LogWarning("Warning: No pointCloud Project Path");
                m_globalManager.LoadingRoomBehaviour.InitializeProgressBar();
                return;
            }
            Initialize(projectfilePathName!);
        }
        
        public void Initialize(string pointCloudPath)
        {
            var folder = new RvOctreeVisitor(pointCloudPath);
            m_octree = VSOctree.buildOctreeFromFolder(folder);


            MainOctreeContext = new VSOctreeContext(m_octree) { Name = "Main" };
            MainOctreeContext.SetVSPointCloudManager(this);
            var rvBox = m_octree.GetRoot().GetBoundingBox();
            GlobalManager.Instance.AddBoundsToProjectBox(rvBox.ToBounds());
            var rvBoxcenter = rvBox.center();
            if (m_globalManager.ConfigManager.DepthLimit != -1)
            {
                m_nextParams.minNodeSize = m_globalManager.ConfigManager.DepthLimit;
            }
            var parentGo = GameObject.Find("Data");
            if (!m_globalManager.PointCloudMainGo)
            {
                DebugUtil.Log(LogType.Error,
                    "[Model3DManager] No 'Data' GameObject found in scene. Check the scene used "+SceneManager.GetActiveScene().name);
                m_globalManager.LoadingRoomBehaviour.InitializeProgressBar();
                return;
            }

            m_mainParent = parentGo!.transform;
            m_mainObject = m_globalManager.PointCloudMainGo!.transform;
            OctreeLocalCenterRelativeToMainParent = m_mainParent.InverseTransformPoint(rvBoxcenter);
                if (IsCameraHasToBeInitialized)
                {
                    InitializeCamera(Application.isPlaying ? 
                        GlobalManager.CameraType.Player : GlobalManager.CameraType.Editor) ;     
                }
            m_heuristicPixelRatioHdInitialisedValueSaved = m_globalManager.ConfigManager.FrustumCoefficientFromGraphicsConf;

            VSPlayer.OnAfterSwitchingToVr += InitializeCameraBasedOnCurrentCameraType;
            VSPlayer.OnAfterSwitchingToDesktop += InitializeCameraBasedOnCurrentCameraType;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += InitializeCameraBasedOnCurrentCameraType;
            m_globalManager.ConfigManager.OnGraphicsConfigurationUpdated += UpdateUsedParameters;

            Log("[PointCloud] Initialization OK");
            
            // Load parameters from JSON
            ApplyParams(LoadParams());


            FinishedWork.Enqueue((() => !IsLoaded, EndLoad));


            Initialized = true;
            m_globalManager.LoadingRoomBehaviour.InitializeProgressBar();
        }

        private void EndLoad()
        {
            m_loadingRatio = 100;
            IsLoaded = true;
            NotificationManager.Get().CreateNotification("Chargement du nuage de points terminé, vous pouvez vous y téléporter");
        }

        private void UpdateUsedParameters(ConfigurationManager confManager)
        {
            if (m_nextParams != m_cachedParams)
                return;
            m_usedHeuristicPixelRatioHd = confManager.FrustumCoefficient;
            
            m_nextParams.staticLevels = confManager.RamDepth;
            m_nextParams.minNodeSize = confManager.DepthLimit;
            m_nextParams.budget = confManager.MaxPointsNumber;
            ApplyParams();
        }

        public override void   Destroy()
        {
            ReleaseOctrees();
            MainOctreeContext = null;
            FinishedWork = null; // the next Initialize builds the top level again, as on the first start
            IsLoaded = false;
            m_loadingRatio = 0;

            m_frustumId = 0;
            m_bFirstTime = false;
            m_globalManager.ConfigManager.OnGraphicsConfigurationUpdated -= UpdateUsedParameters;
            VSPlayer.OnAfterSwitchingToVr -= InitializeCameraBasedOnCurrentCameraType;
            VSPlayer.OnAfterSwitchingToDesktop -= InitializeCameraBasedOnCurrentCameraType;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= InitializeCameraBasedOnCurrentCameraType;
            Initialized = false;
            
            foreach (var worker in m_workers)
            {
                worker.Interrupt();
            }
            lock (m_workers) m_workers.Clear(); // unlisted, each worker leaves its loop (Interrupt only wakes a waiting one)
        }

        private void InitializeCameraBasedOnCurrentCameraType()
        {

            var cameraType = GlobalManager.CameraType.Player;
            switch(AppState.GetApplicationMode())
            {
                case AppState.PossibleStates.POINT_CLOUD_MODE:
                    cameraType = GlobalManager.CameraType.Player; break;
                case AppState.PossibleStates.WHITE_ROOM:
                    cameraType = GlobalManager.CameraType.VirtualCamera;break;
                case AppState.PossibleStates.PANORAMIC_VIEW_MODE:
                    cameraType = GlobalManager.CameraType.Player; break;
                case AppState.PossibleStates.IDLING:
                    break;
            }
            InitializeCamera(cameraType);
        }

        public void InitializeCamera(GlobalManager.CameraType cameraType)
        {
            m_cameraUsed = m_globalManager.GetCamera(cameraType);
            PrepareRelativeToCameraParametersForOctree();
        }

        private void PrepareRelativeToCameraParametersForOctree()
        {
            if (!m_cameraUsed)
                return;
            ComputeFovParameters(m_cameraUsed);
            ComputePixelSizeTan();
            Hide(m_cameraUsed, "Octree Hidden");
        }

        public Camera? GetCameraUsed()
        {
            return m_cameraUsed;
        }

        public Camera? GetCameraUsed(ScoringContext.ScoringContextType octreeType)
        {
            switch (octreeType)
            {
                case ScoringContext.ScoringContextType.Miniature:
                    return AppState.GetApplicationMode() == AppState.PossibleStates.WHITE_ROOM ?
                        m_globalManager.GetCamera(GlobalManager.CameraType.Player) : 
                        null;

                default:
                    return AppState.GetApplicationMode() == AppState.PossibleStates.POINT_CLOUD_MODE 
                        ? m_cameraUsed : null;
            }
        }

        private float GetHorizontalFovRad()
        {
            return m_horizontalFovDeg;
        }

        public double GetFovTan()
        {
            return m_fovTan;
        }

        public double GetFovCos()
        {
            return m_fovCos;
        }

        private void ComputeHorizontalFov(UnityEngine.Camera camera)
        {
            float vFov = Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
            m_horizontalFovRad = Mathf.Atan(vFov * camera.aspect) * 2;
            m_horizontalFovDeg = m_horizontalFovRad * Mathf.Rad2Deg;
        }

        public void ComputeFovParameters(UnityEngine.Camera camera)
        {
            ComputeHorizontalFov(camera);
            m_fovTan = Math.Tan(m_horizontalFovRad * 0.5d);
            m_fovCos = Math.Cos(m_horizontalFovRad * 0.5d);
           
        }

        public double GetPixelSizeTan()
        {
            return m_pixelSizeTan;
        }

        public double ComputePixelSizeTan()
        {
            m_pixelSizeTan = Math.Tan(ComputePixelSizeInRadian() / 2);
            return m_pixelSizeTan;
        }


        public double ComputePixelSizeInRadian()
        {
            var screenXResolution = Screen.width;
            m_pixelSizeInRadian = m_horizontalFovRad / screenXResolution;
            return m_pixelSizeInRadian;
        }

        public static void Show(UnityEngine.Camera cam, String layerName)
        {
            if (cam == null)
            {
                LogError("[ERROR CAM] Camera is null");
                return;
            }
            int layer = LayerMask.NameToLayer(layerName);
            cam.cullingMask = cam.cullingMask | (1 << layer);
        }

        public static void Hide(UnityEngine.Camera cam, String layerName)
        {
            if (cam == null)
            {
                LogError("[ERROR CAM] Camera is null");
                return;
            }

            int layer = LayerMask.NameToLayer(layerName);
            cam.cullingMask = cam.cullingMask & ~(1 << layer);
        }


        public void Toggle(UnityEngine.Camera cam, String layerName)
        {
            cam.cullingMask = cam.cullingMask ^ (1 << LayerMask.NameToLayer(layerName));
        }

        public void RefreshCameraUsed()
        {
            m_cameraUsed = m_globalManager.GetCamera(GlobalManager.CameraType.Player);
        }

        public override void Update()
        {
            if (!m_bFirstTime)
            {
                m_mainThread = Thread.CurrentThread;
                m_bFirstTime = true;
            }

            if (FreezeFrustum)
            {
                m_frozenFrustum ??= FrustumDefinition.Create(m_cameraUsed!, Params.backupFrustumMeters);
            }
            else
            {
                m_frozenFrustum = null;
            }

            if (MainOctreeContext == null) return;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            mLatestScoringFields = new ScoringFields(this);
            foreach (var sc in m_octrees)
            {
                sc.UpdateFrustumAndTransform(this);              
            }
            
            for (var idx = 0; idx < m_workers.Count; idx++)
            {
                if (!m_workers[idx].IsAlive)
                {
                    m_workers[idx] = MakeWorker(idx, m_workers.Count);
                }
            }

            while (watch.ElapsedMilliseconds < 1 && FinishedWork.TryDequeue(out var work))
            {
                var (when, what) = work;
                if (when())
                {
                    what();
                }
            }

            var deadline = AsyncUtil.Now + new TimeSpan(0, 0, 0, 0, m_loadTimeLimitMS);
            m_frustumId++;
            
            FillPool();
            
            while (AsyncUtil.Now < deadline
                && m_toUpdate.TryTake(out var behaviour)) 
            {
                UpdateOnMainThread(behaviour);
            }
        }

        internal void UpdateOnMainThread([NotNull] VSOctreeNodeBehaviour behaviour)
        {
            behaviour.UpdateOnMainThread(m_octreeLayerDisplayed, m_octreeLayerHidden);
        }
    
        private static int CountDescendants(Transform holder)
        {
            return (holder.childCount + holder.Cast<Transform>().Select(child => CountDescendants(child)).Sum()) + 1;
        }

        public ScoringFields? LatestScoringFields => mLatestScoringFields;

        private void ScoreLoop()
        {
            while (AppRunning)
            {
                var ourCachedParam = mLatestScoringFields;
                if (ourCachedParam != null)
                {
                    var values = ourCachedParam.Value;
                    
                    m_octrees.Where(sc => (sc.Scoring != null))
                        .AsParallel()
                        .ForEach(sc =>
                        {
                            sc.UpdateAndScore();
                        });
                }
                else
                {
                    Thread.Sleep(16);
                }
            }
            
            m_scoringThread = null;
        }

        public bool HasAnyLiveOctree => !(m_octrees.IsNullOrEmpty());
        public bool IsParamsUnChanged => m_nextParams == m_cachedParams;

        public Parameters Params => m_cachedParams;

        
        [Serializable]
        public struct ScoreParams : IEquatable<ScoreParams>
        {
            public double Depth;
            public double targetGranularity;
            public double aroundGranularity;
            public double frustumCutoff;
            public double sphereCutoff;
            public double sphereMultiplier;
            public double nadirDistance;
            public double focusDistance;

            public ScoreParams(
                double frustum,
                double center,
                double granularity,
                double around,
                double depth,
                double pstBias
            )
            {

                Depth = depth;

                targetGranularity = 1.0f;
                aroundGranularity = 0.5f;
                frustumCutoff = 1.0f;
                sphereCutoff = 1.0f;
                sphereMultiplier = 0.8;
                nadirDistance = 1.5f;
                focusDistance = 5.0f;
            }

            public bool Equals(ScoreParams other)
            {
                static bool Eq(double a, double b) => Math.Abs(a - b) < double.Epsilon;

                return 
                    Eq(targetGranularity, other.targetGranularity) 
                    && Eq(aroundGranularity, other.aroundGranularity)
                    && Eq(frustumCutoff, other.frustumCutoff)
                    && Eq(sphereCutoff, other.sphereCutoff)
                    && Eq(sphereMultiplier, other.sphereMultiplier) 
                    && Eq(Depth, other.Depth);
            }
        }

        [Serializable]
        public struct Parameters : IEquatable<Parameters>
        {
            public int bufferSize;
            public uint workers;
            public long budget;
            public float pixelSizeTanHeuristic;
            public float backupFrustumMeters;
            public float minNodeSize;
            public int staticLevels;
            public int smallNodeThreshold;
            public bool doBackTrack;
            public ScoreParams userParams;

            internal static readonly Parameters DEFAULT = new Parameters(
                budget: 15_000_000,
                minNodeSize: 0.15f,
                staticLevels: 5,
                threshold: 500,
                workers: 5,
                buffSize: 5
            );

            public Parameters(
                long budget = 10_000_000,
                float minNodeSize = 0.15f, 
                int staticLevels = 5,
                int threshold = 500,
                uint workers = 5,
                int buffSize = 5
            )
            {
                this.budget = budget;
                this.workers = workers;
                this.minNodeSize = minNodeSize;
                backupFrustumMeters = 0.0f;
                this.staticLevels = staticLevels;
                smallNodeThreshold = threshold;
                doBackTrack = false;
                bufferSize = buffSize;
                pixelSizeTanHeuristic = 0.5f;
                userParams = new ScoreParams(
                    frustum: 1.0f,
                    center: 1.0f,
                    granularity: 1.0f,
                    around: 1.0f,
                    depth: 0.9,
                    pstBias: 0.0f
                );
            }


            public bool Equals(Parameters other)
            {
                return 
                    budget == other.budget
                    && Math.Abs(minNodeSize - other.minNodeSize) < 0.001f
                    && staticLevels == other.staticLevels
                    && smallNodeThreshold == other.smallNodeThreshold 
                    && workers == other.workers 
                    && doBackTrack == other.doBackTrack 
                    && userParams.Equals(other.userParams) 
                    && Math.Abs(backupFrustumMeters - other.backupFrustumMeters) < double.Epsilon 
                    && Math.Abs(pixelSizeTanHeuristic - other.pixelSizeTanHeuristic) < float.Epsilon 
                    && bufferSize == other.bufferSize;
            }

            public override bool Equals(object? obj)
            {
                return obj is Parameters other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(budget, minNodeSize, staticLevels, smallNodeThreshold, bufferSize);
            }

            public static bool operator ==(Parameters left, Parameters right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(Parameters left, Parameters right)
            {
                return !left.Equals(right);
            }

            public void Deconstruct(out int threshold, out float minNodeSize)
            {
                minNodeSize = this.minNodeSize;
                threshold = smallNodeThreshold;
            }
        }

        public void ApplyParams(Parameters? newParams)
        {
            if (newParams != null)
            {
                m_nextParams = newParams.Value;
            }

            ApplyParams();
        }

        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ScoringContext CreateOctreeContext(
            IRvRegion volume, 
            ScoringContext.ScoringContextType type = ScoringContext.ScoringContextType.Segmentation
        )
        {
            var ctx = CreateOctreeContextWithoutAddingToScoring(volume, type,
                type == ScoringContext.ScoringContextType.Segmentation
                    ? m_octrees.Length.ToString()
                    : type.ToString());
            AddScoringContext(ctx);
            if (volume != null)
                UpdateMainOctreeContextRegion();
            return ctx;
        }

        /// <summary>
        /// A context under the given name, its scoring built off the main thread, but left out of the
        /// contexts that are scored and loaded (and of the main region): CreateOctreeContext adds it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ScoringContext CreateOctreeContextWithoutAddingToScoring(IRvRegion volume, ScoringContext.ScoringContextType type, string name)
        {
            var octree = new VSOctreeContext(m_octree) { Name = name };
            if (volume != null)
            {
                octree.SetRegion(volume);
            }

            var holder = new PointCloudHolder(octree.Name, m_octreeLayerHidden, m_octreeLayerDisplayed, m_mainObject);
            var behaviour = MakeNodeOnMainThread(type.ToString());
            behaviour.gameObject.SetParent(holder.Main);
            var scoring = new PointCloudScoring(this, GetNextScoringIndex());
            CallOffThread(() => scoring.BuildScoring(scoring.BuildTopLevelOffThread(octree, behaviour)));
            return new ScoringContext(octree, scoring, holder, type);
        }

        private void UpdateMainOctreeContextRegion()
        {
            MainOctreeContext!.SetRegion(ComputeMainOctreeRegion());
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void AddScoringContext(ScoringContext scoringContext)
        {
            var templist = new List<ScoringContext>(m_octrees) { scoringContext };
            m_octrees = templist.ToArray();
        }

        private IRvRegion ComputeMainOctreeRegion()
        {
            var segmentations = m_octrees.Where(sc => sc.Type == ScoringContext.ScoringContextType.Segmentation);
            IRvRegion outside = new EVERYTHING();
            IRvRegion inside = new OR(segmentations.Select(ctx=>ctx.OctreeContext.GetRegion()).ToArray());
            return new AND(outside, new NOT(inside));
        }

        private int GetNextScoringIndex()
        {
            var idx = m_lastScoringIndex;
            m_lastScoringIndex++;
            return idx;
        }

        private void ApplyParams()
        {

            var nextParams = m_nextParams;
            if (IsHeavyChange(nextParams, m_cachedParams) || FinishedWork == null)
            {
                FinishedWork = new ConcurrentQueue<(Func<bool>, Action)>();
                WorkSession = new ConcurrentQueue<Action>();
                
                BuildTopLevel(nextParams.staticLevels, nextParams.minNodeSize, nextParams.smallNodeThreshold);
                Start();

                var conf = m_globalManager.ConfigManager;
                conf.RamDepth = nextParams.staticLevels;
                conf.DepthLimit = nextParams.minNodeSize;
                conf.MaxPointsNumber = nextParams.budget;
            }

            m_cachedParams = nextParams;

            var workers = (int) nextParams.workers;
            lock (m_workers) // the workers read the list while it is refilled
            {
                m_workers.Clear();
                for (var i = 0; i < workers; i++)
                {
                    var worker = MakeWorker(i, workers);
                    m_workers.Add(worker);
                }
            }

            m_frozenFrustum = m_frozenFrustum?.WithBackup(nextParams.backupFrustumMeters);
        }

        private Thread MakeWorker(int idx, int workers)
        {
            var thread = new Thread(() => WorkLoop(idx)) { Name = $"Octree Worker {idx + 1}/{workers}" };
            thread.Start();
            return thread;
        }

        private bool IsHeavyChange(Parameters next, Parameters prev)
        {
            return (
                prev.staticLevels != next.staticLevels 
                || prev.smallNodeThreshold != next.smallNodeThreshold 
                || Math.Abs(prev.minNodeSize - next.minNodeSize) > 0.001f //float has precision limit
            );
        }

        private void BuildTopLevel(
            int depthStatic,
            float minNodeSize,
            int threshold
        )
        {
            if (m_mainScoringContext.OctreeContext == MainOctreeContext) // a change of the loaded cloud's parameters
                DestroyScoringContext(m_mainScoringContext);
            var nextIdx = GetNextScoringIndex();
            ResetHolders(nextIdx);
            FillPool();
            PointCloudHolder? holder = new PointCloudHolder(
                MainOctreeContext!.Name,
                m_octreeLayerHidden, m_octreeLayerDisplayed,
                m_mainObject
            );
            var rootBehaviour = MakeNodeOnMainThread("ROOT");
            rootBehaviour.transform.parent = holder.Main;
            var scoring = new PointCloudScoring(this, nextIdx);
            CallOffThread(() =>
            {
                var nodes = scoring.BuildTopLevelOffThread( MainOctreeContext, rootBehaviour);
                scoring.BuildScoring(nodes);
            });
            m_mainScoringContext = new ScoringContext(MainOctreeContext, scoring, holder, ScoringContext.ScoringContextType.Main);
            AddScoringContext(m_mainScoringContext);
            m_globalManager.UpdateScoring(m_mainScoringContext.Scoring!);
        }

        private void ResetHolders(int id)
        {
            var oldpool = m_pool;
            m_pool = new ConcurrentBag<VSOctreeNodeBehaviour>();
            oldpool?.Clear();

            if (m_poolHolder != null)
                m_poolHolder.Destroy();

            m_poolHolder = new GameObject("Pool");
            m_poolHolder.SetParent(m_mainObject);
            m_poolHolder.gameObject.SetActive(false);
        }

        public override void   Disable()
        {
            base.Disable();
            ReleaseOctrees();
        }

        private void ReleaseOctrees()
        {
            foreach (var sc in m_octrees)
            {
                sc.Destroy();
            }
        }
        
        private bool IsListedWorker()
        {
            try
            {
                lock (m_workers) return m_workers.Contains(Thread.CurrentThread);
            }
            catch (ThreadInterruptedException)
            {
                return false; // interrupted by Destroy while it waited for the list: it ends
            }
        }

        private void WorkLoop(int index)
        {
            var profiler = new ProfileHelper($"Worker {index}");
            var nextOrigin = 0;
            var limitGrace = AsyncUtil.Now;
            while (AppRunning && IsListedWorker())
            {
                if (!Paused)
                {
                    try
                    {
                        var limitDisplayed = TimeSpan.FromSeconds(m_globalManager.MaxTimeInGraceVisible);
                        var prevGrace = limitDisplayed + TimeSpan.FromSeconds(m_globalManager.MaxTimeInGraceHidden);
                        if (WorkSession.TryDequeue(out var task))
                        {
                            task();
                        }
                        else
                        {
                            var octrees = m_octrees;
                            octrees[nextOrigin++ % octrees.Length].Scoring?.LoadNext(profiler);
                        }

                        if (index == 0 && AsyncUtil.Now - limitGrace > TimeSpan.FromSeconds(1))
                        {
                            m_grace.PeriodicalCleanup(limitDisplayed, prevGrace);
                            limitGrace = AsyncUtil.Now;
                        }
                    }
                    catch (Exception e)
                    {
                        LogException("caught exception", e);
                    }
                }
                else
                {
                    Thread.Sleep(16);
                }
            }
            Log($"killing octree worker thread {index+1}");
        }

        private void DefaultParams()
        {
            m_nextParams = PointCloudManager.Parameters.DEFAULT;
            ApplyParams();
        }

        [NotNull]
        public Material LineMaterial;

        public void SetColliderEnabled(bool value)
        {
            m_bEnableCollider = value;
        }

        private FrustumDefinition? m_frozenFrustum;

        public void CallOffThread(Action func)
        {
            WorkSession.Enqueue(func);
        }

        public bool FreezeFrustum;

        private const  int  MIN_BUFFER              = 1;
        private const  int  MAX_BUFFER              = 250;


        #region getters & utility
       
        public Transform PoolHolderTr => m_poolHolder!.transform;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsActive(PointCloudScoring pointCloudScoring)
        {
            return
                m_octrees.Any(ctx => ctx.Scoring == pointCloudScoring);
        }

        [JetBrains.Annotations.CanBeNull]
        public VSOctreeNodeBehaviour TakeNodeBehavior(
            VSOctreeContextNode ocNode, 
            bool isMainThread = false
        )
        {
            if (SaveFromGrace(ocNode, out var behaviour))
            {
                return behaviour;
            }
            
            if (m_pool!.TryTake(out var result))
            {
                return result;
            }

            if (!isMainThread)
            {
                return null;
            }

            var item = string.Format("New GameObject created for loading {0}, theoretically this doesn't happen at all.", ocNode);

            return MakeNodeOnMainThread(item);
        }

        private VSOctreeNodeBehaviour MakeNodeOnMainThread(string name)
        {
            var behaviour = Object.Instantiate(m_nodePrefab, m_poolHolder!.transform);
            behaviour.name = name;
            behaviour.LinkOnMainThread(this);
            return behaviour;
        }
        
        public void GiveNodeBehaviour([NotNull] VSOctreeNodeBehaviour behaviour)
        {
            if(behaviour.UpdateState( State.FREE))
            {
                behaviour.Release();
                m_pool!.Add(behaviour);              
            }
            else
            {
                LogError("Failed to free node behaviour");
                if (IsInMainThread)
                {
                    Object.Destroy(behaviour.gameObject);
                }
                else
                {
                    FinishedWork.Enqueue((
                        () => behaviour.gameObject,
                        () => Object.Destroy(behaviour.gameObject)
                    ));
                }
            }
        }
        
        public int NodesInGracePeriod => m_grace?.NodesInGracePeriod ?? 0;
        public int InGraceVisible => m_grace?.InGraceVisible ?? 0;
        public int InGraceHidden => m_grace?.InGraceHidden ?? 0;
        public long PointsInGracePeriod => m_grace?.PointsInGracePeriod ?? 0;

        public bool IsInGrace(VSOctreeContextNode node)
        {
            return m_grace.Has(node);
        }

        public bool SaveFromGrace(
            VSOctreeContextNode ocNode, 
            out VSOctreeNodeBehaviour behaviour
        )
        {
            return m_grace.Rescue(ocNode, out behaviour);
        }

        /// <summary>
        /// Move an octree node behaviour to the grace period state.
        /// </summary>
        public void StartGracePeriod([NotNull] VSOctreeNodeBehaviour behaviour)
        {

            var node = behaviour.NodeContext;
            if (node.IsNull)
            {
                LogError("Tried to start grace period on unassigned node. ????");
                GiveNodeBehaviour(behaviour);
                return;
            }

            var state = behaviour.State;
            if (state != State.IN_GRACE_VISIBLE)
            {
                LogError($"StartGracePeriod: unexpected state : {state}");
                return;
            }
            
            m_grace!.StartPeriod(behaviour, node);
        }

        public bool PCDisplayed
        {
            get => m_mainScoringContext.Holder.Main && m_mainScoringContext.Holder.Main.gameObject.activeSelf;
            set
            {
                if(m_mainScoringContext.Holder!.Main)
                    m_mainScoringContext.Holder.Main.gameObject.SetActive(value);
            }
        }

        public void FillPool()
        {
            var pool = m_pool;
            if (pool == null)
                return;
            while (pool.Count < Params.bufferSize)
            {
                pool.Add(MakeNodeOnMainThread("free"));
            }
        }

        public void NeedsUpdate([NotNull] VSOctreeNodeBehaviour behaviour)
        {
            if (IsInMainThread)
            {
                UpdateOnMainThread(behaviour);
            }
            else
            {
                m_toUpdate.Add(behaviour);
            }
        }

        public FrustumDefinition GetCurrentFrustum() => 
            m_frozenFrustum ?? FrustumDefinition.Create(m_cameraUsed!, Params.backupFrustumMeters);

        public FrustumDefinition? GetCurrentFrustum(ScoringContext.ScoringContextType type)
        {
            var camera = GetCameraUsed(type);
            if (camera != null)
            {
                return FrustumDefinition.Create(camera!, Params.backupFrustumMeters);
            }
            return null;
        }

        public override void Quit()
        {
            base.Quit();
            ReleaseOctrees();
        }

        [ItemNotNull]
        private readonly ConcurrentBag<VSOctreeNodeBehaviour> m_toUpdate = new ConcurrentBag<VSOctreeNodeBehaviour>();


        private bool IsInMainThread => Thread.CurrentThread == m_mainThread;

        public long MaxInGrace
        {
            get => m_grace.Max;
            set => m_grace.Max = value;
        }

        public void ShowNode([NotNull] VSOctreeNodeBehaviour behaviour, VSOctreeContextNode node,
            [NotNull] PointCloudScoring sc,
            [CanBeNull] VSOctreeNodeBehaviour parent)
        {
            if (!IsActive(sc))
            {
                LogError("invalid scoring");
                return;
            }

            ShowNode(behaviour, node, parent);
        }

        internal bool ShowNode(
            [NotNull] VSOctreeNodeBehaviour behaviour, 
            VSOctreeContextNode node,
            [CanBeNull] VSOctreeNodeBehaviour parent, 
            bool force = false
        )
        {
            if (node.IsNull)
            {
                LogError("can't load null node");
                return false;
            }
            
            if (SaveFromGrace(node, out var old))
            {
                if(old != behaviour)
                    GiveNodeBehaviour(behaviour);
                old.Show();
                
                return true;
            }
        
            if (behaviour.NodeContext.IsNull || behaviour.NodeContext == node)
            {
                
                if (behaviour.NodeContext.IsNull || force)
                    behaviour.ConstructMesh(node, force, parent);
                behaviour.Show();
                return true;
            }

            LogError("trying to display a node in behavior that already has another node");
            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DestroyScoringContext(ScoringContext sc)
        {
            var contexts = m_octrees.Where(ctx => ctx != sc).ToArray();
            
            sc.Destroy();
            m_octrees = contexts;
            UpdateMainOctreeContextRegion();    
        }

        #endregion
    }
}
