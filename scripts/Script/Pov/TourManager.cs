/*
 * Keeps the list of points of interest for a loaded project, decides which are shown around the
 * user, and handles entering and leaving a panoramic station. Initialize reads the project into
 * station POIs, fills a pool of thumbnail textures and syncs the floor plan. Each frame, Update
 * fades the panorama by the user's distance from the selected station and shows or hides POIs
 * within DisplayingDistance of the head. Each shown representation is a display context stored in
 * a dictionary keyed by POI and display type, and the display manager creates and destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Script.General;
using Script.General.Managers;
using Script.General.Project;
using Script.IHM.Plan;
using Script.IHM.Premises;
using Script.POI;
using Script.Pov.IO;
using Script.Interaction.UI;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using VS;
using VS.Util;
using Object = System.Object;

namespace Script.Pov
{
    [Serializable]
    public class TourManager : VSGenericManager
    {
        /// <summary>
        /// This is the number of thumbnail textures Initialize creates up front;
        /// PushOnTexture2DPool can grow the pool beyond it.
        /// </summary>
        private static int s_texture2DPoolSize = 100;
        public EatablePovBehaviour m_prefabTextureSphereUHD;
        public GameObject SkyBoxHolderGo { get; private set; }
        private GlobalManager m_globalParameters;
        private Vector3 m_headPosition;
        [SerializeField] private AnchorPlan m_anchorPlan;

        [SerializeField] private Material defaultMaterial;
        /// <summary>
        /// This is null while no panorama is entered. OnExitPoi reads Value from it, so it must be
        /// set whenever that method runs.
        /// </summary>
        [SerializeField] private POV? m_currentSelectedPOV;

        public PanoramicPOV GetCurrentStation()
        {
            return m_currentSelectedPOV?.panoramic;
        }

        private bool m_flagExecuteChangeLayer = true;
        public List<VsPOI> AllPointsOfInterest { get; } = new List<VsPOI>();
        private bool m_isPhotoModeFaderCameraActive = false;
        /// <summary>
        /// A key for one representation of a POI. The same POI object can have one entry per
        /// display type, and equality compares the POI by reference.
        /// </summary>
        private struct HashKey : IEquatable<HashKey>
        {
            public VsPOI poi;
            private VSDisplayContext.DisplayType displayType;

            internal HashKey(VsPOI poi, VSDisplayContext.DisplayType displayType)
            {
                this.poi = poi;
                this.displayType = displayType;
            }

            public bool Is(VSDisplayContext.DisplayType type)
            {
                return this.displayType == type;
            }

            public bool Equals(HashKey other)
            {
                return ReferenceEquals(poi, other.poi) && displayType == other.displayType;
            }

            public override bool Equals(object obj)
            {
                return obj is HashKey a && Equals(a);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(this.poi, (int)this.displayType);
            }
        }

        /// <summary>
        /// Holds the live representations. Removing an entry has to go together with destroying its
        /// context through the display manager, as UnDisplay does.
        /// </summary>
        private Dictionary<HashKey, VSDisplayContext> m_currentlyDisplayedPOIs = new();

        public ProjectRoot ProjectPovRoot { get; private set; } // each project will provide a new tour manager

        /// <summary>
        /// m_initProcess is static, so every instance returns the task stored by Initialize; before
        /// that, the base task is used.
        /// </summary>
        public override Task<bool> InitProcess => m_initProcess ?? base.InitProcess;
        public GameObject m_stationsDataGroup { get; private set; }
        public int DisplayingDistance = 10;
        [SerializeField] private float m_exitGap = 0.75f;
        /// <summary>
        /// The fade runs from this value up to m_exitGap. Update divides by m_exitGap minus this
        /// value, so the difference must stay positive.
        /// </summary>
        [Tooltip("This one must be lower than m_exitGap")] [SerializeField] private float m_minGapBeforeFading = 0.2f;

        /// <summary>
        /// Returns null when no project is loaded or when no floor name matches exactly; string
        /// Equals is case-sensitive.
        /// </summary>
        public ProjectFloor GetFloorByName(String name)
        {
            var project = ProjectPovRoot;
            if (project == null) return null;
            return project.GetAllPlanchers().FirstOrDefault(floor => floor.Name.Equals(name));
        }

        /// <summary>
        /// When a room manager exists, the POI is linked to its room and floor. User-defined POIs
        /// are shown in the world at once and announced with ADD. Panoramic POVs wait for
        /// UpdateDisplayedPoiList to show them.
        /// </summary>
        public void AddPOI(VsPOI poi)
        {
            AllPointsOfInterest.Add(poi);

            if (m_roomManager)
            {
                m_roomManager.LinkItemWithRoom(poi);
                m_roomManager.LinkItemWithFloor(poi);
            }
            else
            {
                Debug.Log("No Room Manager to handle new POI's room");
            }

            if (poi is UserDefinedPOI userDefinedPoi)
            {
                DisplayPOI(userDefinedPoi, VSDisplayContext.DisplayType.POI_WORLD);
                OnPOIUpdate.Invoke(userDefinedPoi, SessionManager.ActionType.ADD);
            }
        }

        public void DeletePOI(VsPOI poi)
        {
            AllPointsOfInterest.Remove(poi);

            if (m_roomManager)
            {
                m_roomManager.UnLinkItemWithRoom(poi);
                m_roomManager.UnLinkItemWithFloor(poi);
            }

            // This is tried for every POI and does nothing when no such entry is registered.
            UnDisplay(poi, VSDisplayContext.DisplayType.POV_W_TEXTURE);
            // Panoramic POVs have no listener event to clear.
            if (poi is not UserDefinedPOI userDefinedPoi) return;

            UnDisplay(userDefinedPoi, VSDisplayContext.DisplayType.POI_WORLD);
            OnPOIUpdate.Invoke(userDefinedPoi, SessionManager.ActionType.REMOVE);
            userDefinedPoi.DestroyAllRepresentations();
        }

        public void DeletePOIViaBehaviour(POIBehaviour poiBehaviour)
        {
            DeletePOI(poiBehaviour.poi);
        }

        /// <summary>
        /// It starts as an empty delegate, so Invoke needs no null check.
        /// </summary>
        public UnityAction<UserDefinedPOI, SessionManager.ActionType> OnPOIUpdate =
            delegate { return; };

        public TourManager(GlobalManager manager)
        {
            m_globalParameters = manager;
            m_globalParameters.Register(this);
        }

        /// <summary>
        /// Both the site structure entry and the root entry must resolve to a path. Initialize
        /// calls First on the root path list and relies on this check having passed.
        /// </summary>
        public override bool IsReadyForInitialization() 
        {
            var siteStructureInfo = m_globalParameters.GetProjectInfos(ProjectReader.ProjectFileNames.SiteStructure);
            if (siteStructureInfo.IsNullOrEmpty() || m_globalParameters.GetProjectPathName(siteStructureInfo).IsNullOrEmpty())
            {
                DebugUtil.Log(LogType.Error, "[TourManager][Initialization] No site structure path found. Not supported anymore. Please check the project.conf file.");
                return false;
            }
            var rootInfo = m_globalParameters.GetProjectInfos(ProjectReader.ProjectFileNames.Root);
            if (rootInfo.IsNullOrEmpty() || m_globalParameters.GetProjectPathName(rootInfo).IsNullOrEmpty())
            {
                DebugUtil.Log(LogType.Error, "[TourManager][Initialization] No rootPath found. Can't initialize ProjectRoot without rootPath.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// ReadProject passes this flag to ProjectRoot, so it only takes effect if it is set before
        /// the project is read.
        /// </summary>
        private bool m_locatorActivated = false;

        public void EnableLocatorLoading(bool enable)
        {
            m_locatorActivated = enable;
        }

        public override void Initialize()
        {
            //Save the skybox material at init
            defaultMaterial = UnityEngine.Object.Instantiate(RenderSettings.skybox);
            // The room and display managers are fetched before ReadProject, because ReadProject
            // shows each station through m_displayManager.
            m_roomManager = m_globalParameters.RoomManager;
            m_displayManager = m_globalParameters.Get<DisplayManager>();
            SkyBoxHolderGo = new GameObject("SkyBoxHolderGo");

            var rootPath = m_globalParameters.GetProjectPathName(m_globalParameters.GetProjectInfos(ProjectReader.ProjectFileNames.Root)).First();

            ReadProject(rootPath); 
            m_stationsDataGroup = m_globalParameters.PanoMainGo;

            // The pool is filled before any thumbnail is requested, so the first 100 pulls reuse
            // these textures.
            for (var i = 0; i < s_texture2DPoolSize; ++i)
            {
                m_texture2DPool.Enqueue(CreateThumbTexture());
            }

            // GameObject.Find returns null when this hierarchy path is missing, so the scene must
            // contain it before GetComponent can succeed.
            m_anchorPlan = GameObject.Find("PrefabsFromEltefenWithAvatarsNewHome/Environment/Plans").GetComponent<AnchorPlan>();
            m_anchorPlan.InitializePlan();
            // Applying the plan's current floor sets the initial key-plan alpha and key-plan
            // visibility.
            PlanChanged(m_anchorPlan.CurrentFloor);

            // The lambda awaits nothing, so Initialized is set on a thread-pool thread, possibly
            // after Initialize has returned. InitProcess exposes this task.
            m_initProcess = Task.Run(async () => // Don't need to finish to return
            {
                return Initialized = true;
            });
        }

        public readonly Queue<Texture2D> m_texture2DPool = new();

        private static Texture2D CreateThumbTexture()
        {
            // A 256 by 128 RGBA32 texture with no mipmaps, created in linear color space (the last
            // argument is true).
            return new Texture2D(256, 128, TextureFormat.RGBA32, false, true);
        }

        /// <summary>
        /// Replaces any entry with the same POI and type and asks the display manager to show the
        /// new context. The replaced context is returned rather than destroyed, and the callers in
        /// this class ignore it.
        /// </summary>
        private VSDisplayContext DisplayPOI(VsPOI poi, VSDisplayContext.DisplayType type)
        {
            var key = new HashKey(poi, type);
            m_currentlyDisplayedPOIs.Remove(key, out var previous);
            VSDisplayContext display = new VSDisplayContext(poi, type);
            m_currentlyDisplayedPOIs.Add(key, display);
            DisplayPOI(display);

            return previous;
        }

        private void DisplayPOI(VSDisplayContext context)
        {
            m_displayManager?.DisplayAsync(context);
        }

        public override void Destroy()
        {
            // UnDisplay on a context only calls the display manager and never touches the
            // dictionary, so iterating Values here is allowed; the dictionary is cleared
            // afterwards.
            m_currentlyDisplayedPOIs.Values.ForEach(rep => UnDisplay(rep));
            m_currentlyDisplayedPOIs.Clear();
            Initialized = false;

            if (SkyBoxHolderGo)
            {
                GameObjectUtil.Destroy(SkyBoxHolderGo);
            }
        }

        public bool ReadProject(string rootPath)
        {
            // All POIs, user-defined ones included, and their representations are cleared before
            // the path check. A null path therefore leaves an empty list and returns false.
            AllPointsOfInterest.Clear();
            m_currentlyDisplayedPOIs.Values.ForEach(rep => UnDisplay(rep));
            m_currentlyDisplayedPOIs.Clear();
          
            if (rootPath == null)
            {
                return false;
            }

            try
            {
                var sitesInfo = GlobalManager.Instance.GetProjectInfos(ProjectReader.ProjectFileNames.SiteStructure);
                // An empty path is passed when no site structure entry exists.
                var siteStructurePath = sitesInfo.IsNullOrEmpty() ? "" : sitesInfo[0].GetPath();
                ProjectPovRoot = new ProjectRoot(rootPath, siteStructurePath, m_globalParameters.ProjectReader?.Vyp, m_locatorActivated);
            }
            catch (Exception e)
            {
                // When ProjectRoot construction throws, ProjectPovRoot keeps its previous value.
                Debug.LogError(e);
                return false;
            }

            // GENERATE STATION POINT ON THE SCENE
            if (ProjectPovRoot.IsValid)
            {
                foreach (var locator in ProjectPovRoot.GetAllLocators())
                {
                    if (locator.Locator == null)
                    {
                        continue;
                    }

                    var povPoi = new PanoramicPOV(locator);
                    AllPointsOfInterest.Add(povPoi);
                    DisplayPOI(povPoi, VSDisplayContext.DisplayType.POV_W_TEXTURE);
                }
            }

            return ProjectPovRoot.IsValid;
        }

        /// <summary>
        /// A snapshot of the entered station. Its position is copied when the station is selected,
        /// and representation is the skybox context shown for it.
        /// </summary>
        [Serializable]
        private struct POV
        {
            public PanoramicPOV panoramic;
            public Vector3 position;
            public VSDisplayContext representation;
        }

        public override void Update()
        {
            // The head position is cached here for UpdateDisplayedPoiList later in the same frame.
            m_headPosition = VSPlayer.Instance.hmdTransform.position;

            var appState = AppState.GetApplicationMode();
            if (appState == AppState.PossibleStates.PANORAMIC_VIEW_MODE ||
                appState == AppState.PossibleStates.POINT_CLOUD_MODE)
            {
                if (m_currentSelectedPOV != null)
                {
                    // UI could be drawn on pano -> don't change player position unless needed
                    if (appState == AppState.PossibleStates.PANORAMIC_VIEW_MODE)
                    {
                        var xzPosPlayer = new Vector3(VSPlayer.Instance.GhostPosition.x, 0, VSPlayer.Instance.GhostPosition.z);
                        var xzpositionStation = new Vector3(m_currentSelectedPOV.Value.position.x, 0, m_currentSelectedPOV.Value.position.z);
                        var distanceXZ = Vector3.Distance(xzPosPlayer, xzpositionStation);
                        // The vertical gap counts half. For example, a player 0.3 to the side and
                        // 0.2 below the station gives 0.3 + 0.1 = 0.4.
                        var distanceY = Math.Abs(VSPlayer.Instance.GhostPosition.y - m_currentSelectedPOV.Value.position.y) / 2f;
                        var distance = distanceXZ + distanceY;

                        if (distance > m_minGapBeforeFading)
                        {
                            // With the defaults 0.2 and 0.75, alpha falls linearly from 1 at
                            // distance 0.2 to 0 at 0.75. At 0.475, alpha is 1 - 0.275 / 0.55 =
                            // 0.5.
                            var alpha = 1 - ((distance - m_minGapBeforeFading) / (m_exitGap - m_minGapBeforeFading));

                            if (alpha > 1) { alpha = 1; }
                            if (alpha < 0) { alpha = 0; }

                            GlobalManager.Instance.SetPovRenderPassAlpha(alpha);

                            // The layers are shown once alpha drops below 0.3, which with the
                            // defaults means a distance beyond about 0.585.
                            if ((1 - alpha) > 0.7f)
                            {
                                ChangeLayersStateBasedOnPanoramicFade(true);
                            }
                            else
                            {
                                ChangeLayersStateBasedOnPanoramicFade(false);
                            }

                            // The fader camera is only used outside VR. The flag keeps it from
                            // being activated again until OnExitPoi resets it.
                            if (!m_isPhotoModeFaderCameraActive && !VSPlayer.Instance.IsVRMode())
                            {
                                VSPlayer.Instance.ActivatePhotoModeFaderCamera(true);
                                m_isPhotoModeFaderCameraActive = true;
                            }

                            VSPlayer.Instance.SetPhotoModeFaderCameraAlpha(1 - alpha);

                            // The skybox restore and mode switch happen before OnExitPoi, which
                            // still needs m_currentSelectedPOV to be set.
                            if (distance > m_exitGap)
                            {
                                RenderSettings.skybox = defaultMaterial;
                                AppState.SetApplicationMode(AppState.PossibleStates.POINT_CLOUD_MODE, true, null);
                                OnExitPoi();
                            }
                        }
                        else
                        {
                            //Raise precedent opacity value to avoid fading of humanHeightUi
                            ChangeLayersStateBasedOnPanoramicFade(false);
                        }
                    }
                    else
                    {
                        // A POV that is still selected in point-cloud mode is left immediately.
                        OnExitPoi();
                    }
                }

                // Without a display manager, the POI list update is skipped for this frame.
                if (!m_displayManager)
                {
                    Debug.LogError("[TourManager] No display Manager in app");
                    return;
                }

                UpdateDisplayedPoiList();
            }
            else if (m_currentSelectedPOV != null)
            {
                OnExitPoi();
            }
        }

        private void ChangeLayersStateBasedOnPanoramicFade(bool showLayer)
        {
            // This only acts in VR and only when the requested state differs from the last one.
            // The flag starts true, so a first call to show the layers does nothing.
            if (!VSPlayer.Instance.IsVRMode()) return;

            if (m_flagExecuteChangeLayer == showLayer) return;

            var cam = VSPlayer.Instance.GetCurrentCamera();
            if (showLayer)
            {
                PointCloudManager.Show(cam, "3D_Models_World");
                PointCloudManager.Show(cam, "3D_Models_Keyplan");
                PointCloudManager.Show(cam, "Annotations");
                PointCloudManager.Show(cam, "Behavior_hovered");
            }
            else
            {
                PointCloudManager.Hide(cam, "3D_Models_World");
                PointCloudManager.Hide(cam, "3D_Models_Keyplan");
                PointCloudManager.Hide(cam, "Annotations");
                PointCloudManager.Hide(cam, "Behavior_hovered");
            }

            m_flagExecuteChangeLayer = showLayer;
        }

        private void OnExitPoi()
        {
            // The skybox is removed from the old selection before the selection is cleared and
            // listeners are notified. The pass alpha is then reset to fully opaque and the
            // player's position is released.
            m_currentSelectedPOV.Value.panoramic.UnDisplaySkyBox();
            m_currentSelectedPOV = null;
            OnPOVChanged.Invoke();
            VSHumainHeightBehaviour.SetUserHeadToHumanHeightViaAutomaticPicking(10f, true, VSPlayer.Instance.hmdTransform.position);
            GlobalManager.Instance.SetPovRenderPassAlpha(1);
            VSPlayer.Instance.ReleasePosition();
            VSPlayer.Instance.OverrideTutorialLandmarkMaxRadiusAllowedWhenFixed = false;

            VSPlayer.Instance.ActivatePhotoModeFaderCamera(false);
            m_isPhotoModeFaderCameraActive = false;
        }

        private void UpdateDisplayedPoiList()
        {
            var cameraPosition = m_headPosition;
            // Squared distances avoid a square root; for example, DisplayingDistance 10 is
            // compared against 100.
            var sqrDist_maxDistance = DisplayingDistance * DisplayingDistance;

            foreach (var poi in this.AllPointsOfInterest)
            {
                var closeEnough = RvUtilGeom.SquareDistance(poi.Position, cameraPosition) <= sqrDist_maxDistance;
                var type = poi switch
                {
                    UserDefinedPOI _ => VSDisplayContext.DisplayType.POI_WORLD,
                    PanoramicPOV _ => VSDisplayContext.DisplayType.POV_W_TEXTURE,
                    _ => throw new ArgumentException("unexpected POI type"),
                };
                if (closeEnough)
                {
                    DisplayIfNot(poi, type);
                }
                else
                {
                    UnDisplay(poi, type);
                }
            }
        }

        /// <summary>
        /// A representation is created only when none exists for that key, so a POI that stays in
        /// range is not re-created every frame.
        /// </summary>
        private void DisplayIfNot(VsPOI poi, VSDisplayContext.DisplayType targetType)
        {
            var key = new HashKey(poi, targetType);
            if (!m_currentlyDisplayedPOIs.ContainsKey(key))
            {
                DisplayPOI(poi, targetType);
            }
        }

        /// <summary>
        /// Expects every child of FloorMainGo to carry RealFloorBehaviour. Players on other floors
        /// get the hint alpha and players on this floor get normal alpha; then the local user's
        /// icon is updated.
        /// </summary>
        public void ChangeUsersKeyPlanAlpha(ProjectFloor projectFloor)
        {
            foreach (Transform child in m_globalParameters.FloorMainGo.transform)
            {
                RealFloorBehaviour realFloor = child.GetComponent<RealFloorBehaviour>();

                if (realFloor.ProjectFloor != projectFloor)
                {
                    foreach (var player in realFloor.GetPlayersOnThisFloor())
                    {
                        player.SetOtherKeyPlanHintAlpha();
                    }
                }
                else
                {
                    foreach (var player in realFloor.GetPlayersOnThisFloor())
                    {
                        player.SetOtherKeyPlanAlphaToNormal();
                    }
                }
            }

            ChangePlayerAlpha(projectFloor);
        }

        public void ChangePlayerAlpha(ProjectFloor projectFloor)
        {
            if (!VSPlayer.Instance.GetCurrentPlayerFloor()) return;

            var color = VSPlayer.Instance.GetKeyPlanHint().UserIcon.color;
            // The local icon alpha is 0.5 when the user is on another floor and 1 otherwise; the
            // earlier return leaves it unchanged while the user has no floor.
            color.a = VSPlayer.Instance.GetCurrentPlayerFloor().ProjectFloor != projectFloor ? 0.5f : 1f;
            VSPlayer.Instance.GetKeyPlanHint().UserIcon.color = color;
        }

        /// <summary>
        /// Only existing key-plan entries are changed, and only their Active state, set to whether
        /// their POI lies on the new floor. Writing Active leaves the dictionary unchanged, so
        /// iterating the filtered pairs is allowed. A null plan skips the alpha update but still
        /// updates the entries.
        /// </summary>
        public void PlanChanged(ProjectFloor plan)
        {
            bool NeedsRemoving(KeyValuePair<HashKey, VSDisplayContext> pair)
            {
                var (key, _) = pair;
                return key.Is(VSDisplayContext.DisplayType.POI_KEYPLAN) || key.Is(VSDisplayContext.DisplayType.POV_KEYPLAN);
            }

            if (plan)
            {
                ChangeUsersKeyPlanAlpha(plan);
            }

            foreach (var pair in m_currentlyDisplayedPOIs.Where(NeedsRemoving))
            {
                var (key, display) = pair;
                display.Active = key.poi.IsOnFloor(plan);
            }
        }

        /// <summary>
        /// Returns true if the POI has an entry for at least one of the given types.
        /// </summary>
        private bool IsCurrentlyDisplayed(VsPOI item, params VSDisplayContext.DisplayType[] types)
        {
            foreach (VSDisplayContext.DisplayType type in types)
            {
                if (this.m_currentlyDisplayedPOIs.ContainsKey(new HashKey(item, type)))
                {
                    return true;
                }
            }

            return false;
        }

        private void UnDisplayAny(VsPOI item, params VSDisplayContext.DisplayType[] types)
        {
            foreach (VSDisplayContext.DisplayType type in types)
            {
                UnDisplay(item, type);
            }
        }

        private void UnDisplay(VsPOI item, VSDisplayContext.DisplayType type)
        {
            var key = new HashKey(item, type);
            UnDisplay(key);
        }

        private void UnDisplay(HashKey hashKey)
        {
            // Only a registered key leads to a destroy call; an unknown key is ignored.
            if (m_currentlyDisplayedPOIs.Remove(hashKey, out var rep))
            {
                UnDisplay(rep);
            }
        }

        private void UnDisplay(VSDisplayContext rep)
        {
            m_displayManager?.DestroyAsync(rep);
        }

        public UnityEvent OnPOVChanged = new UnityEvent();

        /// <summary>
        /// The skybox context is kept in m_currentSelectedPOV, not in m_currentlyDisplayedPOIs, so
        /// Destroy and ReadProject do not remove it. Choosing another station destroys it here.
        /// </summary>
        public void LoadStationImageIntoSkybox(EatablePovBehaviour eatablePov)
        {
            if (eatablePov.Panoramic == null) return;

            POV pov  = new POV()
            {
                panoramic = eatablePov.Panoramic,
                position = eatablePov.Panoramic.Position,
                representation = new VSDisplayContext(eatablePov.Panoramic, VSDisplayContext.DisplayType.POV_SKYBOX)
            };

            var previous = m_currentSelectedPOV?.representation;
            if (previous != null)
            {
                m_displayManager.DestroyAsync(previous);
            }
            
            m_displayManager.DisplayAsync(pov.representation);

            UserManager.SetUserHMDPositionToSpecificPosition(pov.position);

            // Listeners run before m_currentSelectedPOV is updated, so GetCurrentStation still
            // returns the previous station inside them.
            OnPOVChanged.Invoke();

            // AddComponent adds another ZoomDesktop on every call.
            VSPlayer.Instance.gameObject.AddComponent<ZoomDesktop>();
            //Update appState
            m_currentSelectedPOV = pov;
            AppState.SetApplicationMode(AppState.PossibleStates.PANORAMIC_VIEW_MODE, true, null);
        }

        public void PushOnTexture2DPool(Texture2D texture)
        {
            // Null or destroyed textures are dropped. The pool has no upper bound.
            if (texture)
            {
                this.m_texture2DPool.Enqueue(texture);
            }
        }

        public Texture2D PullOnThumbTexture2DPool()
        {
            if (this.m_texture2DPool is { Count: > 0 })
            {
                return this.m_texture2DPool.Dequeue();
            }

            // A fresh texture is created when the pool is empty.
            return CreateThumbTexture();
        }

        public void PrepareToEat(VsPOI povNodeItem)
        {
            // Loading uses a context of its own, separate from the one LoadStationImageIntoSkybox
            // later displays.
            var display = new VSDisplayContext(povNodeItem, VSDisplayContext.DisplayType.POV_SKYBOX);
            m_displayManager.LoadAsync(display);
        }

        public List<VsPOI> GetStationsOnFloor(ProjectFloor planMdFloor)
        {
            // The result includes every POI type found on that floor.
            return AllPointsOfInterest.FindAll(poi => poi.IsOnFloor(planMdFloor)).ToList();
        }

        [CanBeNull]
        public GameObject GetKeyplanGameObject(PanoramicPOV stationPOI)
        {
            var hashKey = new HashKey(stationPOI, VSDisplayContext.DisplayType.POV_KEYPLAN);
            return m_currentlyDisplayedPOIs.TryGetValue(hashKey, out var rep)
                ? rep.Object
                : null;
        }

        public GameObject GetStationGameObject(VsPOI keyplanPOI)
        {
            // The station key-plan entry is tried first, then the user POI key-plan entry; the
            // result is null when neither exists.
            return GetAny(keyplanPOI, VSDisplayContext.DisplayType.POV_KEYPLAN, VSDisplayContext.DisplayType.POI_KEYPLAN)?.Object;
        }

        private DisplayManager m_displayManager;
        private RoomManager m_roomManager;
        private static Task<bool> m_initProcess;

        public void LinkAllPointsOfInterestWithFloorsAndRooms()
        {
            // m_roomManager is used without a null check, so this needs Initialize to have run
            // with a room manager present.
            AllPointsOfInterest.ForEach(m_roomManager.LinkItemWithRoom);
            AllPointsOfInterest.ForEach(m_roomManager.LinkItemWithFloor);
        }

        /// <summary>
        /// Returns the first registered context in the order the types are given, or null if none
        /// is registered.
        /// </summary>
        [CanBeNull]
        private VSDisplayContext GetAny(VsPOI item, params VSDisplayContext.DisplayType[] types)
        {
            foreach (VSDisplayContext.DisplayType type in types)
            {
                if (this.m_currentlyDisplayedPOIs.TryGetValue(new HashKey(item, type), out var rep))
                {
                    return rep;
                }
            }

            return null;
        }
    }
}
