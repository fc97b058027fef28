/*
 * Manages the user in the scene. It starts or stops XR according to license feature flags, and it
 * teleports the player rig between a white room and the point-cloud world, remembering the
 * position and rotation left in each. It also keeps a static list of selection entries, applies
 * visibility modes by recoloring shared materials, and spawns one shared palette. After
 * construction, Initialize must run: it subscribes to license, input and player events, starts the
 * XR coroutine, resolves the point-cloud manager, virtual camera and anchor, then teleports into
 * the white room. Destroy undoes those subscriptions, but only when Initialized and the XR flag
 * are both set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NORRINO;
using Script;
using Script.Interaction.SelectionSystem;
using Script.Interaction.UI;
using Script.Licensing.Cryptlex;
using Script.Segmentation;
using Script.General;
using Script.General.Managers;
using Script.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.XR.Management;
using Valve.VR;
using Object = UnityEngine.Object;

using Player = Valve.VR.InteractionSystem.Player;
using VS.Interaction.SelectionSystem;

[Serializable()]
public class UserManager : VSGenericManager
{
    #region Attributes

    #region Public

    /// <summary>
    /// Falls back to world forward when the player has no head transform, so callers always get a
    /// direction.
    /// </summary>
    public Vector3 PlayerForward
    {
        get
        {
            Transform hmdTransform = VSPlayer.Instance.hmdTransform;
            return hmdTransform != null ? hmdTransform.forward : Vector3.forward;
        }
    }
    
    public float m_translationStep;

    public float m_rotationStep;
    
    public UnityEvent OnHoverDisplayChanged;

    public float m_scaleStep;
    
    public InputManager InputManager;

    public Script.UserMovement.MoveManager moveParameters;

   
    #endregion
    
    #region Player Pos on Visibility
    
    /// <summary>
    /// Null until the player first leaves the point-cloud world for the white room.
    /// SetInitialPlayerPosition checks HasValue on the saved value so that it never overrides a
    /// position the user has already been to.
    /// </summary>
    [SerializeField]
    private Vector3? m_initialPlayerPositionInPointCloud;
    [SerializeField]
    private Vector3? m_savedPlayerPositionInPointCloud;
    
    [SerializeField]
    private Vector3 m_savedPlayerPositionInWhiteRoom = new Vector3(-1000, -1000, -1000);

    /// <summary>
    /// Delay in seconds passed to Invoke of VSPlayer.InitializeTime once XR subsystems have
    /// started.
    /// </summary>
    [SerializeField] private float m_timeOfWaitBeforePlayerInit = 10;
    
    /// <summary>
    /// Rig rotation captured when going from the world to the white room;
    /// TeleportPlayerBackToWorld() restores it only when it has a value.
    /// </summary>
    private Quaternion? m_savedRotationInPointCloud;
    [SerializeField]
    private Quaternion m_savedRotationInWhiteRoom = Quaternion.identity;

    /// <summary>
    /// When set, this wins over the point-cloud initial position in SetInitialPlayerPosition.
    /// </summary>
    private Vector3? m_initialPlayerPositionInPlan;
    
    public KeyPlanCameraBehaviour KeyPlanCameraBehaviour => m_keyPlanCamera;
    #endregion

    #region Interaction Mode
    
    private bool m_isUsingAttachOnClick;
    
    public bool IsUsingAttachOnClick
    {
        get => m_isUsingAttachOnClick;
        // Raises OnAutoGrabToggleChanged on every assignment, even when the value does not change.
        set
        {
            m_isUsingAttachOnClick = value;
            OnAutoGrabToggleChanged?.Invoke();
        }
    }
    #endregion

    #region Orthographic Camera
    
    public UnityEvent OnAutoGrabToggleChanged;
    [SerializeField]
    private OrthoPlanBehaviour m_orthoPlanCamera;
    public OrthoPlanBehaviour OrthoPlanBehaviour => m_orthoPlanCamera;
    
    [SerializeField]
    private KeyPlanCameraBehaviour m_keyPlanCamera;

    /// <summary>
    /// Count of outstanding enable requests; the key plan camera stays active while it is one or
    /// more.
    /// </summary>
    private int m_currentNumberOfUseOfKeyPlanCamera = 0;
    #endregion

    #region In White Room
    [SerializeField]
    private PlayerAnchorBehaviour PlayerAnchorPointInWhiteRoom;

    #endregion
    
    #region Visibility
    public UnityEvent OnVisibilityBackToNormal;

    [FormerlySerializedAs("visibilityColorIntensity")] [SerializeField]
    private float m_visibilityColorIntensity = 1f;

    #endregion

    #region Others

    [SerializeField]
    public GameObject m_whiteRoomFloor;
    
    /// <summary>
    /// The count drives the point-cloud colliders: they are enabled when the list goes from empty
    /// to one entry and disabled when it empties again.
    /// </summary>
    private readonly List<MeasureSensor> m_measureSensorList = new List<MeasureSensor>();

    private PointCloudManager m_pointCloudManager;
    private GameObject m_virtualCam;
    
    /// <summary>
    /// Updated by InteractWithObject only when a selectionnable accepts a state change.
    /// </summary>
    private SelectionInfo m_lastSelectionObject;

    /// <summary>
    /// False while the XR coroutine runs; Destroy does nothing until it is true again.
    /// </summary>
    private bool m_xrInitialized;
    /// <summary>
    /// Lets the first XR run start VR even when the player is already in VR mode; later runs start
    /// VR only when the player is not in VR mode.
    /// </summary>
    private bool m_firstXRInitialization = true;
    
    private GlobalManager m_globalParameters;
    #endregion

    #endregion

    #region Functions

    #region Unity Methods
    /// <summary>
    /// Only registers with the GlobalManager; all other setup waits for Initialize.
    /// </summary>
    public UserManager(GlobalManager instance)
    {
        this.m_globalParameters = instance;
        this.m_globalParameters.Register(this);
    }

    /// <summary>
    /// The empty check comes before Add, so colliders switch on for the first sensor only.
    /// Duplicates are stored separately, so a sensor added twice needs two removals before the
    /// colliders turn off.
    /// </summary>
    public void AddMeasureSensorToList(MeasureSensor measureSensor)
    {
        if (this.m_measureSensorList.Count == 0 && this.m_pointCloudManager)
        {
            this.m_pointCloudManager.SetColliderEnabled(true);
        }
        this.m_measureSensorList.Add(measureSensor);
    }

    /// <summary>
    /// Removing first means the last sensor's removal disables the colliders. Removing a sensor
    /// from an already empty list also reaches the disable call.
    /// </summary>
    public void RemoveMeasureSensorToList(MeasureSensor measureSensor)
    {
        this.m_measureSensorList.Remove(measureSensor);
        if (this.m_measureSensorList.Count == 0 && this.m_pointCloudManager)
        {
            this.m_pointCloudManager.SetColliderEnabled(false);
        }
    }
    
    /// <summary>
    /// Order matters: the XR coroutine and its flag start first, then the managers and camera are
    /// resolved, and then the anchor is found before TeleportPlayerToWhiteRoom uses its position.
    /// Initialized is set only at the end, which the first teleport relies on to reset the rig
    /// rotation.
    /// </summary>
    public override void Initialize()
    {
        #region License

        LicenseGlobalManager licenseManager = LicenseGlobalManager.Instance;
        if (licenseManager)
        {
            // Any change to license features restarts XR initialization, which stops XR first if
            // it is running.
            licenseManager.FeaturesManager?.OnFeaturesChanged.AddListener(StartXrInitialization);
            // Loading the license scene sets both init flags, so Destroy can unsubscribe even if
            // XR setup never finished.
            licenseManager.OnLoadingLicenseScene += AllowCleanUp;
        }

        #endregion

        StartXrInitialization();

        this.m_pointCloudManager = m_globalParameters.PointcloudManager;

        this.InputManager = FindObjectOfType<InputManager>();
        InputManager.OnControllerChanged.AddListener(CheckIfVivePro);

        // If GetCamera throws, the error is logged and m_virtualCam stays null. Later uses of the
        // virtual camera check it or assume a saved point-cloud position.
        try
        {
            m_virtualCam = m_globalParameters.GetCamera(GlobalManager.CameraType.VirtualCamera)?.gameObject;
        }
        catch (Exception)
        {
            Debug.LogError("Virtual Camera not relevant in NORRINO.");

        }

        VSPlayer.OnAfterStart += OnAfterPlayerStart;
        
        if (!PlayerAnchorPointInWhiteRoom)
        {
            PlayerAnchorPointInWhiteRoom = FindObjectOfType<PlayerAnchorBehaviour>(true);
        }
        if (PlayerAnchorPointInWhiteRoom)
        {
            // This first white-room teleport, and later ones without an explicit target, go to
            // this anchor position.
            m_savedPlayerPositionInWhiteRoom = PlayerAnchorPointInWhiteRoom.transform.position;
        }
        else
        {
            DebugUtil.Log(LogType.Error, "[UserManager] No PlayerAnchorBehaviour found in scene. This will mess up the teleportation between White-room and project");
        }
        // Initialized is still false here, so this teleport also applies the saved white-room
        // rotation to the rig.
        TeleportPlayerToWhiteRoom();

        try
        {
            InputManager.OnKeyPIsDown += SwitchBetweenWhiteRoomAndPointCloud;
        }
        catch (Exception e)
        {
            DebugUtil.Log(LogType.Error, e.Message);
        }
        SpawnPalette();
        // All three player mode switches re-apply the underworld display for the current
        // visibility, because the player object may change.
        VSPlayer.OnAfterSwitchingToDesktop += OnDesktopVrModeSwitch;
        VSPlayer.OnAfterSwitchingToVr += OnDesktopVrModeSwitch;
        VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += OnDesktopVrModeSwitch;

        // Goes through the property setter, so the license check, the material setup, the
        // notification and the events all run. If the license lacks the 3D-models flag, the
        // visibility is left unchanged.
        CurrentVisibility = Visibility.VisibleOnly;
        Initialized = true;
    }

    /// <summary>
    /// Attach on click is switched on only for the VivePro controller type and off for any other.
    /// </summary>
    private void CheckIfVivePro()
    {
        IsUsingAttachOnClick = InputManager.ControllerType == InputManager.VrControllerType.VivePro;
    }

    /// <summary>
    /// VisibleOnly, Collision and Gravity hide the underworld. HiddenOnly, Both and none show it,
    /// matching what OnVisibilityChange does for the named modes.
    /// </summary>
    private void OnDesktopVrModeSwitch()
    {
        switch (m_visibility)
        {
                
            case var v when (v == Visibility.VisibleOnly) || 
                                (v == Visibility.Collision) ||
                                (v == Visibility.Gravity):
                DisplayUnderworld(false);
                break;
            default:
                DisplayUnderworld(true);
                break;
        }
    }

    /// <summary>
    /// The flag is cleared before the coroutine starts, so Destroy waits until the new run ends.
    /// </summary>
    private void StartXrInitialization()
    {
        m_xrInitialized = false;
        GlobalManager.StartChildCoroutine(InitializeXrBasedOnLicense());
    }

    /// <summary>
    /// Reads the VR and desktop flags, stops XR if an XR manager exists, then either starts XR or
    /// initializes the desktop player. If no license manager exists, it exits early and the XR flag
    /// stays false.
    /// </summary>
    public IEnumerator InitializeXrBasedOnLicense()
    {
        LicenseGlobalManager licenseManager = LicenseGlobalManager.Instance;
        if (!licenseManager)
        {
            DebugUtil.Log(LogType.Error, "[DEBUG LICENSE] No LicenseGlobalManager found");
            yield break ;
        }
        LicenseFeaturesManager featuresManager = licenseManager.FeaturesManager;
        bool canUseVr = featuresManager.VrFlag;
        bool canUseDesktop = featuresManager.DesktopFlag;

        if (XRGeneralSettings.Instance.Manager)
        {
            // XR is always torn down before a new start, so a feature change cannot leave two
            // loaders running.
            yield return StopXR();
        }
        
        // On the first run with the VR flag, XR starts. If a later run happens while already in
        // VR, it goes to the desktop branch when the desktop flag allows it. With neither flag,
        // nothing is initialized, yet the flag below is still set.
        if ((m_firstXRInitialization || !VSPlayer.Instance.IsVRMode()) && canUseVr)
        {
            m_firstXRInitialization = false;
            yield return StartXR();
        }
        else if (canUseDesktop)
        {
            VSPlayer.Instance.Initialize();
        }

        m_xrInitialized = true;
        Debug.Log($"[DEBUG LICENSE] Features are : Vr = {canUseVr}; Desktop = {canUseDesktop}");
    }
    
    /// <summary>
    /// If no loader becomes active, the player is initialized in desktop mode instead of VR.
    /// </summary>
    private IEnumerator StartXR()
    {
        Debug.Log("[UserManager] Trying to startXR");
        yield return XRGeneralSettings.Instance.Manager.InitializeLoader();

        if (XRGeneralSettings.Instance.Manager.activeLoader == null)
        {
            DebugUtil.Log(LogType.Error, "Initializing XR Failed. Check Editor or Player log for details.");
            VSPlayer.Instance.Initialize();
        }
        else
        {
            Debug.Log("Starting XR...");
            // The before-VR callback fires before the subsystems start, so listeners can prepare
            // first.
            VSPlayer.BeforeSwitchingToVr?.Invoke();
            XRGeneralSettings.Instance.Manager.StartSubsystems();
            // The player's time initialization is delayed by the configured wait through Unity's
            // Invoke by name.
            VSPlayer.Instance.Invoke(nameof(VSPlayer.InitializeTime), m_timeOfWaitBeforePlayerInit);
        }
        Debug.Log("[UserManager] End of startXR");
    }
    
    /// <summary>
    /// Waits up to about two seconds of accumulated frame time for XR initialization to finish. It
    /// stops subsystems and tears down SteamVR only if initialization finished; the player is reset
    /// either way.
    /// </summary>
    private IEnumerator StopXR()
    {
        float maxCountInSeconds = 2.0f;
        float currentCount = 0f;

        // SteamVR is disabled before the wait, so it is off even when the stop itself is skipped.
        SteamVR.enabled = false;
        Debug.Log("[USERMANAGER] Starting to stop XR");

        while (!XRGeneralSettings.Instance.Manager.isInitializationComplete && currentCount < maxCountInSeconds)
        {
            yield return new WaitForEndOfFrame();
            currentCount += Time.deltaTime;
        }

        if (XRGeneralSettings.Instance.Manager.isInitializationComplete)
        {
            Debug.Log("[USERMANAGER] Actual Stopping XR");
            XRGeneralSettings.Instance.Manager.StopSubsystems();
            XRGeneralSettings.Instance.Manager.DeinitializeLoader();
            SteamVR.enabled = false;
            SteamVR.SafeDispose();
            SteamVR.initializedState = SteamVR.InitializedStates.None;
        }

        VSPlayer.Instance.Reset();
        Debug.Log("[USERMANAGER] End Stopping XR]");
    }

    /// <summary>
    /// Hooks the white-room teleport action only when SteamVR is active and the action has a bound
    /// path.
    /// </summary>
    private void OnAfterPlayerStart()
    {
        if (SteamVR.active)
        {
            if (string.IsNullOrEmpty(this.InputManager.TeleportInWhiteRoom.GetPath()))
            {
                return;
            }

            // Removing the handler before adding it keeps a single subscription if this runs more
            // than once.
            this.InputManager.TeleportInWhiteRoom.onStateDown -= SwitchBetweenWhiteRoomAndPointCloud;
            this.InputManager.TeleportInWhiteRoom.onStateDown += SwitchBetweenWhiteRoomAndPointCloud;
        }
    }

    /// <summary>
    /// Adapts the SteamVR action callback to the parameterless switch; the action and source are
    /// ignored.
    /// </summary>
    private void SwitchBetweenWhiteRoomAndPointCloud(SteamVR_Action_Boolean booleanAction, SteamVR_Input_Sources source)
    {
        SwitchBetweenWhiteRoomAndPointCloud();
    }

    /// <summary>
    /// Goes to the white room only when an anchor with a white room exists and that room is
    /// inactive. Every other case, including a missing anchor, goes back to the world.
    /// </summary>
    public void SwitchBetweenWhiteRoomAndPointCloud()
    {
        if (PlayerAnchorPointInWhiteRoom && PlayerAnchorPointInWhiteRoom.WhiteRoom && !PlayerAnchorPointInWhiteRoom.WhiteRoom.activeSelf)
        {
            TeleportPlayerToWhiteRoom();
            _ = m_globalParameters.RoomManager;
        }
        else
        {
            TeleportPlayerBackToWorld();
        }
    }
    #endregion

    #region selectionnable Interaction
    public ISelectionnable GetLastSelected()
    {
        return m_lastSelectionObject?.selectionnable;
    }
    /// <summary>
    /// Returns the first entry for the object in list order; State.Any matches any state, and the
    /// result is null when nothing matches.
    /// </summary>
    public SelectionInfo GetSelectionInfo(GameObject anObject, SelectionInfo.State specificState = SelectionInfo.State.Any)
    {
        return InteractedObjects
            .Where(si => si.ConcernsSameObject(anObject))
            .FirstOrDefault(si => specificState == SelectionInfo.State.Any || specificState == si.state);
    }

    /// <summary>
    /// Returns the first entry for the object whose state differs from the ignored one.
    /// </summary>
    public SelectionInfo GetSelectionInfoIgnoringState(GameObject anObject, SelectionInfo.State ignoredState)
    {
        return InteractedObjects
            .Where(si => si.ConcernsSameObject(anObject))
            .FirstOrDefault(si => ignoredState != si.state);
    }
    
    /// <summary>
    /// Returns an array of every entry for the object, which is empty when none match.
    /// </summary>
    public SelectionInfo[] GetSelectionInfos(GameObject anObject)
    {
        List<SelectionInfo> selectionInfoList = InteractedObjects.Where(si => si.ConcernsSameObject(anObject)).ToList();
        return selectionInfoList.Count < 0 ? null : selectionInfoList.ToArray();
    } 

    /// <summary>
    /// Builds a fresh SelectionInfo; whether it updates an existing entry depends on SelectionInfo
    /// equality.
    /// </summary>
    public bool InteractWithObject(ISelectionnable selectionnable, SteamVR_Input_Sources source, SelectionInfo.State state, UserInfo userInfo = null)
    {
        SelectionInfo selection = new SelectionInfo(selectionnable, source, state, userInfo);
        return InteractWithObject(selection);
    }
    
    /// <summary>
    /// Static, so all UserManager instances share the same entries; CleanFromList removes entries
    /// for destroyed objects.
    /// </summary>
    private static List< SelectionInfo > InteractedObjects { get; set; } = new List<SelectionInfo>();
    /// <summary>
    /// Selections are matched by SelectionInfo equality. A new one is appended; an existing one is
    /// overwritten in place, and the call returns false when its state is unchanged or when the
    /// selectionnable refuses a change to any state but Idling (the old entry is kept).
    /// </summary>
    private bool InteractWithObject(SelectionInfo selection)
    {
        int index = InteractedObjects.IndexOf(selection);
        SelectionInfo.State state = selection.state;
        SelectionInfo oldSelection = null;

        if (index == -1)
        {
            // The index of the new entry is kept so the Idling check below can remove it. A new
            // entry that arrives already Idling is added, removed again, and the call returns
            // true.
            index = InteractedObjects.Count;
            InteractedObjects.Add(selection);
        }
        else
        {
            oldSelection = InteractedObjects[index];
            InteractedObjects[index] = selection;
        }
        if (oldSelection != null)
        {
            if (oldSelection.state == state)
            {
                return false;
            }
            
            // When the selectionnable accepts the transition, the entry stays in the list (even
            // for Idling) and becomes the last selection. A refused transition to Idling falls
            // through to the removal below; any other keeps the old entry.
            if (selection.selectionnable.ChangeState(selection.source, oldSelection.state, state))
            {
                // The slot already holds the new selection; its state is set to the accepted
                // value.
                InteractedObjects[index].state = state;
                
                m_lastSelectionObject = selection;
                
                return true;
            }
            if (state != SelectionInfo.State.Idling)
            {
                // Puts the previous entry back, so a refused change leaves the list as it was.
                InteractedObjects[index] = oldSelection;
                return false;
            }
        }
        // Reached for new entries and for refused changes to Idling; both drop an Idling entry
        // from the list.
        if (state == SelectionInfo.State.Idling)
        {
            InteractedObjects.RemoveAt(index);
        }
        return true;
    }
    #endregion selectionnable Interaction

    #region Variables Management
    [SerializeField]
    private Visibility m_visibility;
    public UnityEvent OnVisibilityChanged;
    public Visibility CurrentVisibility
    {
        get => m_visibility;
        // If the license lacks the 3D-models flag, only a notification is shown; the value is kept
        // and no event fires. Otherwise every assignment, even a repeat, reapplies materials and
        // raises the events. Visibility.none makes OnVisibilityChange throw, so no event fires for
        // it.
        set
        {
            LicenseGlobalManager licenseManager = LicenseGlobalManager.Instance;
            if (licenseManager && !licenseManager.FeaturesManager.Gestion3DModelsFlag)
            {
                licenseManager.FeaturesManager.NotificationForNonExistenceOfGestion3DModelsFlag();
                return;
            }

            m_visibility = value;
            OnVisibilityChange();
            OnVisibilityChanged.Invoke();

            // Only the three modes without an underworld display raise OnVisibilityBackToNormal.
            switch (value)
            {
                case var v when (v == Visibility.VisibleOnly) || 
                                (v == Visibility.Collision) ||
                                (v == Visibility.Gravity):
                    OnVisibilityBackToNormal.Invoke();
                    break;
               
            }
        }
    }
    
    public UnityAction OnVirtualCamInitialPos;
    public GameObject VirtualCameraInstance => m_virtualCam;
    /// <summary>
    /// Does nothing once a point-cloud position has been saved, or when there is no virtual camera.
    /// The plan position wins over the point-cloud one: with both set, the camera goes to the plan
    /// position.
    /// </summary>
    private void SetInitialPlayerPosition()
    {
        if (m_savedPlayerPositionInPointCloud.HasValue)
        {
            return; // do not move player !
        }
        
        if (!m_virtualCam)
        {
            Debug.Log("No virtual camera !");
            return;
        }
        m_virtualCam.transform.position = m_initialPlayerPositionInPlan ?? m_initialPlayerPositionInPointCloud.Value;
        OnVirtualCamInitialPos?.Invoke();
    }
  
    /// <summary>
    /// Stores the plan start position and immediately tries to place the virtual camera.
    /// </summary>
    public void SetInitialPlayerPositionInPlan(Vector3 pos)
    {
        m_initialPlayerPositionInPlan = pos;
       SetInitialPlayerPosition();
    }
    /// <summary>
    /// Stores the point-cloud start position; it is used only while no plan position is set.
    /// </summary>
    public void SetInitialPlayerPositionInCloud(Vector3 pos)
    {
        m_initialPlayerPositionInPointCloud = pos;
        SetInitialPlayerPosition();
    }

    [SerializeField]
    private InteractionMode m_interactionMode = InteractionMode.Normal;
    public UnityEvent OnInteractionModeChanged;
    public InteractionMode CurrentInteractionMode
    {
        get => m_interactionMode;
        // Only Manipulation needs the 3D-models license flag; the other modes are always accepted
        // and raise the event.
        set
        {
            LicenseGlobalManager licenseManager = LicenseGlobalManager.Instance;

            if (value == InteractionMode.Manipulation && licenseManager &&
                !licenseManager.FeaturesManager.Gestion3DModelsFlag)
            {
                licenseManager.FeaturesManager.NotificationForNonExistenceOfGestion3DModelsFlag();
                return;
            }

            m_interactionMode = value;
            OnInteractionModeChanged.Invoke();
        }
    }
    #endregion

    #region Teleportation
    /// <summary>
    /// Uses the last saved white-room head position, or the anchor position from Initialize if the
    /// player has not left yet.
    /// </summary>
    public void TeleportPlayerToWhiteRoom()
    {
        TeleportPlayerToWhiteRoom(m_savedPlayerPositionInWhiteRoom);
    }

    /// <summary>
    /// When arriving from another mode, saves the head position and rig rotation in the point cloud
    /// and parks the virtual camera there. It then switches the app to white-room mode and applies
    /// the saved white-room rotation. When already in the white room, it only moves the head.
    /// </summary>
    public void TeleportPlayerToWhiteRoom(Vector3 posToBeTeleportTo)
    {
        // The player's position hold is released before any transform change.
        VSPlayer.Instance.ReleasePosition();
        
        if (m_orthoPlanCamera)
        {
            m_orthoPlanCamera.gameObject.SetActive(true);
        }
        if (PlayerAnchorPointInWhiteRoom)
        {
            PlayerAnchorPointInWhiteRoom.WhiteRoom.SetActive(true);
        }

        Player player = Player.instance;
        
        if (AppState.GetApplicationMode() != AppState.PossibleStates.WHITE_ROOM)
        {
            m_pointCloudManager.InitializeCamera(GlobalManager.CameraType.VirtualCamera);

            // Saved before the mode switch so TeleportPlayerBackToWorld can return here.
            m_savedPlayerPositionInPointCloud = VSPlayer.Instance.hmdTransform.position;
            m_savedRotationInPointCloud = player.transform.rotation;
            if (m_virtualCam)
            {
                m_virtualCam.transform.position = m_savedPlayerPositionInPointCloud.Value;
            }
            AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
            player.transform.rotation = m_savedRotationInWhiteRoom;
        }

        // During Initialize the mode may already be white room, so the rotation is applied here as
        // well.
        if (!Initialized)
        {
            player.transform.rotation = m_savedRotationInWhiteRoom;
        }
        // The head, not the rig origin, ends at the target position.
        SetUserHMDPositionToSpecificPosition(posToBeTeleportTo);
    }

    /// <summary>
    /// The facing is applied after the move, so it turns around the new head position.
    /// </summary>
    public void TeleportPlayerBackToWhiteRoomAndFacePosition(Vector3 posToBeTeleportTo, Vector3 posToFace)
    {
        TeleportPlayerToWhiteRoom(posToBeTeleportTo);
        FacePosition(posToFace);
    }

    /// <summary>
    /// Uses the saved point-cloud head position when there is one, or else the current virtual
    /// camera position. The saved rotation is applied after the move.
    /// </summary>
    public void TeleportPlayerBackToWorld()
    {
        Vector3 savedPointCloudPos = Vector3.zero;
        if (!m_savedPlayerPositionInPointCloud.HasValue)
        {
            savedPointCloudPos = m_virtualCam.transform.position;
        }
        else{
            savedPointCloudPos = m_savedPlayerPositionInPointCloud.Value;
        }

        TeleportPlayerBackToWorld(savedPointCloudPos);
        if (m_savedRotationInPointCloud.HasValue)
        {
            Player.instance.transform.rotation = m_savedRotationInPointCloud.Value;
        }
    }
    
    /// <summary>
    /// Teleports only for point-cloud or white-room states; for any other state the player just
    /// turns to face the position.
    /// </summary>
    public void TeleportPlayerAndFacePosition(Vector3 posToBeTeleportTo, Vector3 posToFace, AppState.PossibleStates state)
    {
        if (state == AppState.PossibleStates.POINT_CLOUD_MODE)
        {
            TeleportPlayerBackToWorld(posToBeTeleportTo);
        }
        else if (state == AppState.PossibleStates.WHITE_ROOM)
        {
            TeleportPlayerToWhiteRoom(posToBeTeleportTo);
        }
        FacePosition(posToFace);
    }
    
    /// <summary>
    /// Also briefly highlights the model and, for a non-empty title, shows it at the faced
    /// position.
    /// </summary>
    public void TeleportPlayerAndFacePosition(Vector3 posToBeTeleportTo, Vector3 posToFace, GameObject modelGo, string title, AppState.PossibleStates state)
    {
        TeleportPlayerAndFacePosition(posToBeTeleportTo, posToFace, state);
        HighlightModelTemporarily(modelGo);
        if (!string.IsNullOrEmpty(title))
        {
            Tooltip3DHighlight.Instance.DisplayTitle(title, posToFace);
        }
    }
    
    /// <summary>
    /// Same as the single-model version, but each listed object is highlighted without its
    /// children.
    /// </summary>
    public void TeleportPlayerAndFacePosition(Vector3 posToBeTeleportTo, Vector3 posToFace, List<GameObject> modelGos, string title, AppState.PossibleStates state)
    {
        TeleportPlayerAndFacePosition(posToBeTeleportTo, posToFace, state);
        HighlightModelTemporarily(modelGos);
        if (!string.IsNullOrEmpty(title))
        {
            Tooltip3DHighlight.Instance.DisplayTitle(title, posToFace);
        }
    }

    /// <summary>
    /// A null object is ignored; otherwise the object and its descendants that carry Model3DInfo
    /// are highlighted.
    /// </summary>
    public void HighlightModelTemporarily(GameObject modelGo)
    {
        if (!modelGo)
        {
            return;
        }
        Script.Interaction.UI.Model3DInfo info1 = modelGo.GetComponent<Script.Interaction.UI.Model3DInfo>();
        if (info1 != null)
        {
            info1.TemporaryHighlight();
        }

        foreach (Script.Interaction.UI.Model3DInfo info in modelGo.GetComponentsInChildren<Script.Interaction.UI.Model3DInfo>())
        {
            info.TemporaryHighlight();
        }
    }
    /// <summary>
    /// Highlights only Model3DInfo on each listed object itself, not on its children.
    /// </summary>
    public void HighlightModelTemporarily(List<GameObject> modelGos)
    {
        foreach (GameObject modelGo in modelGos)
        {
            Script.Interaction.UI.Model3DInfo info1 = modelGo.GetComponent<Script.Interaction.UI.Model3DInfo>();
            if (info1 != null)
            {
                info1.TemporaryHighlight();
            }
        }
    }

    /// <summary>
    /// Turns the rig about the vertical axis by the signed angle between the flattened head forward
    /// and the flattened direction to the target; a target straight behind gives about 180 degrees.
    /// Because the head is offset from the rig pivot, the rotation moves the head, so the rig is
    /// shifted back by that displacement to keep the head in place.
    /// </summary>
    public static void FacePosition(Vector3 posToFace)
    {
        VSPlayer vsPlayer = VSPlayer.Instance;
        Transform rigTransform = vsPlayer.transform;
        Transform hmdTransform = vsPlayer.hmdTransform;
        Vector3 hmdPos = hmdTransform.position;
                    
        rigTransform.Rotate(Vector3.up, Vector3.SignedAngle(Vector3.ProjectOnPlane(hmdTransform.forward, Vector3.up), Vector3.ProjectOnPlane(posToFace - hmdPos, Vector3.up), Vector3.up));

        Vector3 diff = hmdTransform.position - hmdPos;
        rigTransform.position -= diff;
    }

    /// <summary>
    /// Hides the ortho camera and the white room. When leaving the white room, it saves the head
    /// position and rig rotation there for the next return. It then moves the head to the target,
    /// switches to point-cloud mode and gives the point-cloud manager the player camera.
    /// </summary>
    public void TeleportPlayerBackToWorld(Vector3 posToBeTeleportTo)
    {
        if (m_orthoPlanCamera)
        {
            m_orthoPlanCamera.gameObject.SetActive(false);
        }
        
        VSPlayer.Instance.ReleasePosition();
        if (PlayerAnchorPointInWhiteRoom && PlayerAnchorPointInWhiteRoom.WhiteRoom)
        {
            PlayerAnchorPointInWhiteRoom.WhiteRoom.SetActive(false);
        }
        
        
        if (AppState.GetApplicationMode() == AppState.PossibleStates.WHITE_ROOM)
        {
            VSPlayer vsPlayer = VSPlayer.Instance;
            Transform cameraRigTransform = vsPlayer.transform;

            m_savedPlayerPositionInWhiteRoom = vsPlayer.hmdTransform.position;

            m_savedRotationInWhiteRoom = cameraRigTransform.rotation;
        }
        SetUserHMDPositionToSpecificPosition(posToBeTeleportTo);
        AppState.SetApplicationMode(AppState.PossibleStates.POINT_CLOUD_MODE);
        m_pointCloudManager?.InitializeCamera(GlobalManager.CameraType.Player);
    }
    /// <summary>
    /// Moves the VSPlayer transform so the head lands on the target, using the head's offset from
    /// Player.instance. It does not hide the white room or save any positions, and it passes false
    /// to SetApplicationMode.
    /// </summary>
    public void TeleportPlayerBackToNORRINOWorld(Vector3 posToBeTeleportTo)
    {
        VSPlayer.Instance.ReleasePosition();
        Transform playerTransform = Script.VSPlayer.Instance.transform;
        Vector3 playerOffset = Script.VSPlayer.Instance.hmdTransform.position - Player.instance.transform.position;
        playerTransform.position = posToBeTeleportTo - playerOffset;
        m_pointCloudManager?.InitializeCamera(GlobalManager.CameraType.Player);
        AppState.SetApplicationMode(AppState.PossibleStates.POINT_CLOUD_MODE, false);
    }

    /// <summary>
    /// Moves the rig so the given transform lands on the target. With the camera at (1,1.7,2), the
    /// rig at the origin and a target of (5,1.7,5), the rig moves to (4,0,3).
    /// </summary>
    public static void SetUserHMDPositionToSpecificPosition(Transform camTrsf, Vector3 desiredPos)
    {
        Transform cameraRigTransform = Player.instance.transform;
        Vector3 offset = camTrsf.position - cameraRigTransform.position;
        
        cameraRigTransform.position = desiredPos - offset;
    }
 
    public static void SetUserHMDPositionToSpecificPosition(Vector3 pos)
    {
        SetUserHMDPositionToSpecificPosition(VSPlayer.Instance.hmdTransform, pos);
    }
    /// <summary>
    /// Moves the rig vertically so that its own y equals the target height, when the head's parent
    /// is the rig at unit scale. With the rig at 0, head local y 1.7 and height 1.2, the diff is
    /// 1.2 and the head ends at 2.9. In power wall mode, the camera holder's local y is added to
    /// the height first.
    /// </summary>
    public void SetUserHMDPositionToSpecificHeight(float height)
    {
        Transform camTrsf = VSPlayer.Instance.hmdTransform;
        Vector3 localPos = camTrsf.localPosition;
        if (InputManager.IsPowerWallMode())
        {
            height +=
                GlobalManager.Instance.PowerWallManager.PowerwallCamHolder.localPosition.y;
        }

        float currentHeight = camTrsf.position.y - height;
        float diff = localPos.y - currentHeight;
        Player.instance.transform.position += Vector3.up * diff;
    }
    #endregion

    #region Color / Visibility

    /// <summary>
    /// Applies the current mode to the shared materials and to the underworld. It then passes the
    /// mode to segmentation and the 3D manager and shows a two-second localized notification.
    /// HiddenOnly and Both tint hidden items red and visible ones green at the configured
    /// intensity.
    /// </summary>
    private void OnVisibilityChange()
    {
        Color underworldColor = new Color(0.5f, 0f, 0f, 1.0f);
        Color overworldColor = new Color(0f, 0.5f, 0f, 1.0f);

        string notifString;
        switch (m_visibility)
        {
            case Visibility.VisibleOnly:

                SetLevelDesignMaterialIntensity(0);
                SetCollidableMaterialIntensity(0);
                SetGravitableMaterialIntensity(0);
                
                SetVisibilityMaterialIntensity(0, Visibility.VisibleOnly);
                SetVisibilityMaterialIntensity(0, Visibility.HiddenOnly);

                DisplayUnderworld(false);

                notifString = LocalizationUtil.GetLocalizedString("AssistanceUI", "underworld_visible");
                break;

            case Visibility.HiddenOnly:

                SetLevelDesignMaterialIntensity(1);
                SetCollidableMaterialIntensity(0);
                SetGravitableMaterialIntensity(0);

                SetVisibilityMaterialIntensity(m_visibilityColorIntensity, Visibility.VisibleOnly);
                SetVisibilityMaterialIntensity(m_visibilityColorIntensity, Visibility.HiddenOnly);

                SetVisibilityMaterialColor(underworldColor, Visibility.HiddenOnly);
                SetVisibilityMaterialColor(overworldColor, Visibility.VisibleOnly);

                DisplayUnderworld(true);

                notifString = LocalizationUtil.GetLocalizedString("AssistanceUI", "underworld_hidden");
                break;

            case Visibility.Both:

                SetLevelDesignMaterialIntensity(1);
                SetCollidableMaterialIntensity(0);
                SetGravitableMaterialIntensity(0);

                SetVisibilityMaterialIntensity(m_visibilityColorIntensity, Visibility.VisibleOnly);
                SetVisibilityMaterialIntensity(m_visibilityColorIntensity, Visibility.HiddenOnly);

                SetVisibilityMaterialColor(underworldColor, Visibility.HiddenOnly);
                SetVisibilityMaterialColor(overworldColor, Visibility.VisibleOnly);

                DisplayUnderworld(true);

                notifString = LocalizationUtil.GetLocalizedString("AssistanceUI", "underworld_both");
                break;

            case Visibility.Collision:

                SetLevelDesignMaterialIntensity(1);
                SetGravitableMaterialIntensity(0);

                SetVisibilityMaterialIntensity(0, Visibility.VisibleOnly);
                SetVisibilityMaterialIntensity(0, Visibility.HiddenOnly);

                DisplayUnderworld(false);
                // The collision tint is switched on after everything else is reset, so only
                // collidable items stand out.
                SetCollidableMaterialIntensity(1);

                notifString = LocalizationUtil.GetLocalizedString("AssistanceUI", "collision_world");
                break;

            case Visibility.Gravity:

                SetLevelDesignMaterialIntensity(1);
                SetCollidableMaterialIntensity(0);

                SetVisibilityMaterialIntensity(0, Visibility.VisibleOnly);
                SetVisibilityMaterialIntensity(0, Visibility.HiddenOnly);

                DisplayUnderworld(false);
                // The gravity tint is likewise switched on last, after the other overrides are
                // zeroed.
                SetGravitableMaterialIntensity(1);

                notifString = LocalizationUtil.GetLocalizedString("AssistanceUI", "gravity_world");
                break;

            default:
                // Reached for Visibility.none, which has no material setup.
                throw new ArgumentOutOfRangeException();
        }

        SegmentationManager.Instance.SetVisibilityMode(m_visibility);
        NotificationManager.Get().CreateTemporaryNotification(notifString, 2f);
        GlobalManager.Instance.Manager3D.ChangeVisibilityTo(m_visibility);
    }
    
    private void DisplayUnderworld(bool display)
    {
        VSPlayer.Instance.DisplayUnderworld(display);
    }

    /// <summary>
    /// The transparent non-segmented material gets the color at 0.5 alpha; both segmented materials
    /// get it unchanged. Visibility values other than HiddenOnly and VisibleOnly change nothing.
    /// </summary>
    private void SetVisibilityMaterialColor(Color color, Visibility visibility)
    {
        int colorId = Shader.PropertyToID("_OverrideColor");
        GlobalResources resources = GlobalManager.Instance.GetResources();

        Color cTransp = color;
        cTransp.a = 0.5f;
        switch (visibility)
        {
            case Visibility.HiddenOnly:
                resources.hiddenOpaqueMaterial.SetColor(colorId, color);
                resources.hiddenTransparentMaterial.SetColor(colorId, cTransp);
                
                resources.hiddenOpaqueSegmentedMaterial.SetColor(colorId, color);
                resources.hiddenTransparentSegmentedMaterial.SetColor(colorId, color);
                break;
            
            case Visibility.VisibleOnly:
                resources.visibleOpaqueMaterial.SetColor(colorId, color);
                resources.visibleTransparentMaterial.SetColor(colorId, cTransp);
                
                resources.visibleOpaqueSegmentedMaterial.SetColor(colorId, color);
                resources.visibleTransparentSegmentedMaterial.SetColor(colorId, color);
                break;
        }
    }

    /// <summary>
    /// Writes the same intensity to all four materials of the chosen group; other visibility values
    /// are ignored.
    /// </summary>
    private void SetVisibilityMaterialIntensity(float intensity, Visibility visibility)
    {
        int intensityId = Shader.PropertyToID("_OverrideColorIntensity");
        GlobalResources resources = GlobalManager.Instance.GetResources();

        switch (visibility)
        {
            case Visibility.HiddenOnly:
                resources.hiddenOpaqueMaterial.SetFloat(intensityId, intensity);
                resources.hiddenTransparentMaterial.SetFloat(intensityId, intensity);
                
                resources.hiddenOpaqueSegmentedMaterial.SetFloat(intensityId, intensity);
                resources.hiddenTransparentSegmentedMaterial.SetFloat(intensityId, intensity);
                break;
            
            case Visibility.VisibleOnly:
                resources.visibleOpaqueMaterial.SetFloat(intensityId, intensity);
                resources.visibleTransparentMaterial.SetFloat(intensityId, intensity);
                
                resources.visibleOpaqueSegmentedMaterial.SetFloat(intensityId, intensity);
                resources.visibleTransparentSegmentedMaterial.SetFloat(intensityId, intensity);
                break;
        }
    }

    /// <summary>
    /// Reads the collidable color already on the opaque visible material and writes it back. It
    /// writes the same color at 0.5 alpha to the transparent one, and the activation to both;
    /// hidden and segmented materials are untouched.
    /// </summary>
    private void SetCollidableMaterialIntensity(float intensity)
    {
        GlobalResources resources = GlobalManager.Instance.GetResources();
        
        int intensityId = Shader.PropertyToID("_OverrideCollidableColorActivation");
        int colorId = Shader.PropertyToID("_OverrideCollidableColor");

        Color color = resources.visibleOpaqueMaterial.GetColor(colorId);
        Color cTransp = new Color(color.r, color.g, color.b, 0.5f);

        resources.visibleOpaqueMaterial.SetColor(colorId, color);
        resources.visibleOpaqueMaterial.SetFloat(intensityId, intensity);

        resources.visibleTransparentMaterial.SetColor(colorId, cTransp);
        resources.visibleTransparentMaterial.SetFloat(intensityId, intensity);
    }
    
    /// <summary>
    /// Works like the collidable version, using the gravitable color and activation properties on
    /// the visible opaque and transparent materials.
    /// </summary>
    private void SetGravitableMaterialIntensity(float intensity)
    {
        GlobalResources resources = GlobalManager.Instance.GetResources();
        
        int intensityId = Shader.PropertyToID("_OverrideGravitableColorActivation");
        int colorId = Shader.PropertyToID("_OverrideGravitableColor");

        Color color = resources.visibleOpaqueMaterial.GetColor(colorId);
        Color cTransp = new Color(color.r, color.g, color.b, 0.5f);

        resources.visibleOpaqueMaterial.SetColor(colorId, color);
        resources.visibleOpaqueMaterial.SetFloat(intensityId, intensity);

        resources.visibleTransparentMaterial.SetColor(colorId, cTransp);
        resources.visibleTransparentMaterial.SetFloat(intensityId, intensity);
    }

    /// <summary>
    /// The level design material is driven through the collidable activation property.
    /// </summary>
    private void SetLevelDesignMaterialIntensity(float intensity)
    {
        int intensityId = Shader.PropertyToID("_OverrideCollidableColorActivation");
        GlobalResources resources = GlobalManager.Instance.GetResources();

        resources.levelDesignMaterial.SetFloat(intensityId, intensity);
    }
    #endregion

    #region Palette
    /// <summary>
    /// Counts requests: for example, two enables and one disable leave the camera active. More
    /// disables than enables push the counter below zero, and it then needs extra enables to reach
    /// one.
    /// </summary>
    public void OnKeyPlanCameraEnableOrDisable(bool isEnabled)
    {
        this.m_currentNumberOfUseOfKeyPlanCamera += isEnabled ? 1 : -1;
        if (this.m_keyPlanCamera)
        {
            this.m_keyPlanCamera.gameObject.SetActive(this.m_currentNumberOfUseOfKeyPlanCamera >= 1);
        }
    }

    [SerializeField]
    private GameObject m_palettePrefab;
    
    /// <summary>
    /// Static, so all UserManager instances share one palette; it is spawned lazily by the
    /// accessors below.
    /// </summary>
    private static Palette s_instanceOfPalette;

    /// <summary>
    /// Creates the palette under the rig, places it in front of the head, and starts it hidden. The
    /// desktop-switch hide handler is subscribed only when a palette is actually created.
    /// </summary>
    private void SpawnPalette()
    {
        if (s_instanceOfPalette)
        {
            return;
        }

        s_instanceOfPalette = Object.Instantiate(m_palettePrefab, Vector3.zero, Quaternion.identity, Player.instance.transform).GetComponent<Palette>();
        ReplacePaletteInFrontOfUser();

        s_instanceOfPalette.gameObject.SetActive(false);
        VSPlayer.OnAfterSwitchingToDesktop += DeactivatePalette;
    }
    
    /// <summary>
    /// Puts the palette 0.45 ahead along the horizontal head direction and 0.25 below the head,
    /// facing that direction.
    /// </summary>
    private static void ReplacePaletteInFrontOfUser()
    {
        Transform hmdTransform = Script.VSPlayer.Instance.hmdTransform;
        Vector3 playerForwardInHorPlane = Vector3.ProjectOnPlane(hmdTransform.forward, Vector3.up).normalized;

        Vector3 newPos = hmdTransform.position - 0.25f * Vector3.up + playerForwardInHorPlane * 0.45f;
        Quaternion rotation = Quaternion.LookRotation(playerForwardInHorPlane);
        s_instanceOfPalette.transform.SetPositionAndRotation(newPos, rotation);
    }
    
    private void DeactivatePalette()
    {
        if (s_instanceOfPalette)
        {
            s_instanceOfPalette.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Spawns the palette if needed, then toggles it and returns its new active state. The check
    /// uses activeInHierarchy, so a palette under an inactive parent counts as hidden and gets
    /// activated and placed.
    /// </summary>
    public static bool SwitchPaletteStateWithoutInput(UnityAction actionOnActivation = null, UnityAction actionOnDeactivation = null)
    {
        if(!s_instanceOfPalette) 
        {
            GlobalManager.Instance.UserManager.SpawnPalette();
        }

        bool paletteIsActiveAfter = false;
        if (!s_instanceOfPalette.gameObject.activeInHierarchy) {
            s_instanceOfPalette.gameObject.SetActive(true);
            ReplacePaletteInFrontOfUser();
            actionOnActivation?.Invoke();
            paletteIsActiveAfter = true;
        }
        else {
            s_instanceOfPalette.gameObject.SetActive(false);
            actionOnDeactivation?.Invoke();
            paletteIsActiveAfter = false;
        }
        return paletteIsActiveAfter;
    }

    /// <summary>
    /// Spawns through the global UserManager when no palette exists, so the caller always gets an
    /// instance.
    /// </summary>
    public static Palette GetInstanceOfPalette()
    {
        if (!s_instanceOfPalette)
        {
            GlobalManager.Instance.UserManager.SpawnPalette();
        }
        return s_instanceOfPalette;
    }

    /// <summary>
    /// Uses Unity's object-to-bool conversion, which is false once the palette has been destroyed.
    /// </summary>
    public static bool IsPaletteAlreadyInstantiated()
    {
        return s_instanceOfPalette;
    }

    /// <summary>
    /// The distance runs along the full head forward, pitch included, before the height is
    /// replaced. Looking 60 degrees down with a distance of 0.5 leaves the palette 0.25 ahead
    /// horizontally. Nothing happens if no palette exists.
    /// </summary>
    public static void MovePalette(float offsetY, float distanceZfromPlayer)
    {
        if (s_instanceOfPalette != null)
        {
            Transform paletteTransform = s_instanceOfPalette.transform;
            VSPlayer vsPlayer = VSPlayer.Instance;
            Vector3 headPos = vsPlayer.hmdTransform.position;

            paletteTransform.position = headPos + (vsPlayer.hmdTransform.forward * distanceZfromPlayer);
            
            Vector3 pos = paletteTransform.position;
            paletteTransform.position = new Vector3(pos.x, headPos.y - offsetY, pos.z);
        }
    }

    /// <summary>
    /// Detaches the palette only when it has a DefaultSelectionnable that is currently attached to
    /// a hand.
    /// </summary>
    public static void DetachPaletteFromHand()
    {
        DefaultSelectionnable selectionnable = s_instanceOfPalette.gameObject.GetComponent<DefaultSelectionnable>();
        if (selectionnable && selectionnable.attached)
        {
            selectionnable.attachedToHand.DetachObject(s_instanceOfPalette.gameObject);
        }
    }
    #endregion
    
    #endregion

    #region Enums

    public enum Visibility
    {
        VisibleOnly,
        HiddenOnly,
        Both,
        Collision,
        Gravity,
        /// <summary>
        /// OnVisibilityChange has no case for this value and throws for it.
        /// </summary>
        none
    }

    public enum InteractionMode
    {
        Normal,
        Hover,
        Manipulation,
        None,
    }

    /// <summary>
    /// Iterates over a copy so entries can be removed during the loop; every entry for the object
    /// is removed.
    /// </summary>
    public void CleanFromList(GameObject go)
    {
        foreach (SelectionInfo selectionInfo in InteractedObjects.ToArray())
        {
            if (selectionInfo.ConcernsSameObject(go))
            {
                InteractedObjects.Remove(selectionInfo);
            }
        }
    }

    /// <summary>
    /// Marks both init steps as done, so Destroy can unsubscribe even if XR setup never finished.
    /// </summary>
    private void AllowCleanUp()
    {
        Initialized = true;
        m_xrInitialized = true;
    }
    
    /// <summary>
    /// Returns with a warning while either init step is unfinished, so the handlers stay
    /// subscribed. Otherwise it removes each handler that Initialize, OnAfterPlayerStart and
    /// SpawnPalette added.
    /// </summary>
    public override void Destroy()
    {
        if (!Initialized || !m_xrInitialized)
        {
            DebugUtil.Log(LogType.Warning, $"[UserManager] Destroying while initialization not finished : main initialization = {Initialized}; XR initialization = {m_xrInitialized}");
            return;
        }

        LicenseGlobalManager licenseManager = LicenseGlobalManager.Instance;
        if (licenseManager)
        {
            licenseManager.FeaturesManager.OnFeaturesChanged.RemoveListener(StartXrInitialization);
            licenseManager.OnLoadingLicenseScene -= AllowCleanUp;
        }

        VSPlayer.OnAfterStart -= OnAfterPlayerStart;
        
        if (InputManager)
        {
            // Removes the SteamVR action handler that OnAfterPlayerStart may have added.
            InputManager.TeleportInWhiteRoom.onStateDown -= SwitchBetweenWhiteRoomAndPointCloud;
        }
        InputManager.OnKeyPIsDown -= SwitchBetweenWhiteRoomAndPointCloud;
        VSPlayer.OnAfterSwitchingToDesktop -= OnDesktopVrModeSwitch;
        VSPlayer.OnAfterSwitchingToVr -= OnDesktopVrModeSwitch;
        VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= OnDesktopVrModeSwitch;
        VSPlayer.OnAfterSwitchingToDesktop -= DeactivatePalette;

        InputManager.OnControllerChanged.RemoveListener(CheckIfVivePro);
    }
    
    #endregion
}
