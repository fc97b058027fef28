using System;
using System.Collections;
using System.Collections.Generic;
using Script.Avatars.SteamVrOverride;
using Script.Detection;
using Script.General;
using Script.General.Managers;
using Script.IHM.Desktop.Toolbar;
using Script.IHM.Plan;
using Script.IHM.Premises;
using Script.Learning.GH;
using Script.Licensing.Cryptlex;
using static Script.Licensing.Cryptlex.LicenseMetrics;
using Script.Network.Photon;
using Script.Network.RefactoNetwork;
using static Script.Serialization.StandardSerialization;
using Script.UserMovement;
using Script.Util;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Profiling;
using UnityEngine.Serialization;
using Valve.VR;
using VS.Interaction;
using VS.Util;
using Debug = UnityEngine.Debug;
using LogType = UnityEngine.LogType;
using SnapTurn = Valve.VR.InteractionSystem.SnapTurn;

namespace Script
{
    public class VSPlayer : Valve.VR.InteractionSystem.Player
    {
        #region SCENE_REFERENCES

        /// <summary>
        /// Body collider used in VR
        /// </summary>
        [SerializeField] private Collider m_vrBodyCollider;

        /// <summary>
        /// Body collider used in Desktop
        /// </summary>
        [SerializeField] private Collider m_desktopBodyCollider;

        /// <summary>
        /// Main camera in VR
        /// </summary>
        [SerializeField] private Camera m_vrMainCamera;

        /// <summary>
        /// Main camera in Desktop
        /// </summary>
        [SerializeField] private Camera m_desktopMainCamera;

        /// <summary>
        /// Overlay camera in Desktop
        /// </summary>
        [SerializeField] private Camera m_overlayCameraDesktop;

        /// <summary>
        /// Overlay camera in VR
        /// </summary>
        [SerializeField] private Camera m_overlayCameraVr;

        /// <summary>
        /// Overlay camera canvas in Desktop
        /// </summary>
        [SerializeField] private GameObject m_overlayCameraDesktopCanvas;

        /// <summary>
        /// Overlay camera canvas in VR
        /// </summary>
        [SerializeField] private GameObject m_overlayCameraVRCanvas;

        /// <summary>
        /// Underworld camera in VR
        /// </summary>
        [SerializeField] private Camera m_underworldCameraVR;

        /// <summary>
        /// Underworld camera in Desktop
        /// </summary>
        [SerializeField] private Camera m_underworldCameraDesktop;

        /// <summary>
        /// Left hand of the player
        /// </summary>
        [SerializeField] private VSHand m_vsLeftHand;

        /// <summary>
        /// Right hand of the player
        /// </summary>
        [SerializeField] private VSHand m_vsRightHand;

        /// <summary>
        /// Snap turn of the player
        /// </summary>
        [SerializeField] private SnapTurn m_snapTurnObject;

        /// <summary>
        /// Floor used for teleportation
        /// </summary>
        [SerializeField] private GameObject m_floorTeleport;

        /// <summary>
        /// Detection of the player
        /// </summary>
        [SerializeField] private PlayerDetection m_playerDetection;

        /// <summary>
        /// Photo mode fader camera in Desktop
        /// </summary>
        [SerializeField] private GameObject m_PhotoModeFaderCameraDesktop;

        #endregion

        #region VARIABLES

        /// <summary>
        /// Time between UserTimeNotification called, in minutes
        /// </summary>
        [SerializeField] private int       m_timeBetweenUserTimeNotificationInMinutes = 20;
        
        /// <summary>
        /// Time speed (1/60 = 1 second becomes 1 minute, etc...)
        /// </summary>
        [SerializeField] private int       m_timeSpeed = 1;

        /// <summary>
        /// Stop Coroutine
        /// </summary>
        [SerializeField] private bool      m_continueCoroutine = true;
        

        /// <summary>
        /// time in seconds before showing welcoming message
        /// </summary>
        [SerializeField] private float     m_timeInSecondsBeforeShowingWelcomingMessage = 1.0f;

        /// <summary>
        /// Called before swiching to VR
        /// </summary>
        public static UnityEngine.Events.UnityAction BeforeSwitchingToVr;

        /// <summary>
        /// Called before swiching to Desktop
        /// </summary>
        public static UnityEngine.Events.UnityAction BeforeSwitchingToDesktop;

        /// <summary>
        /// Called after switching to Desktop
        /// </summary>
        public static UnityEngine.Events.UnityAction OnAfterSwitchingToDesktop;

        /// <summary>
        /// Called after switching to VR
        /// </summary>
        public static UnityEngine.Events.UnityAction OnAfterSwitchingToVr;

        /// <summary>
        /// Called when changing between FirstPerson and ThirdPerson when Desktop
        /// </summary>
        public static UnityEngine.Events.UnityAction OnAfterSwitchingBetweenFirstPersonAndThirdDesktop;

        /// <summary>
        /// Called right after Player Start
        /// </summary>
        public static UnityEngine.Events.UnityAction OnAfterStart;

        #endregion

        #region VARIABLES_PRIVATES_OR_HIDDEN

        /// <summary>
        /// Singleton of VSPlayer
        /// </summary>
        protected static VSPlayer _instance;

        /// <summary>
        /// Lock of the singleton
        /// </summary>
        private static readonly object padlock = new object();

        /// <summary>
        /// If VR or Desktop
        /// </summary>
        private CameraMode m_currentCameraMode;

        /// <summary>
        /// Initialization state of the player
        /// </summary>
        private InitializationState m_initializationState;

        /// <summary>
        /// Number of time notifications already sent
        /// </summary>
        private int m_timeNotificationsCounter;

        /// <summary>
        /// Coroutine sending the time notifications
        /// </summary>
        private IEnumerator m_timingCoroutine;

        /// <summary>
        /// If VR already started correctly once
        /// </summary>
        private bool m_vrStartedCorrectlyOnce;

        /// <summary>
        /// Message of Welcome to user
        /// </summary>
        [SerializeField] private GameObject m_welcomingPrefab;

        /// <summary>
        /// Reference of welcomingMessage
        /// </summary>
        private GameObject m_currentWelcomingMessage = null;

        /// <summary>
        /// Color of the player
        /// </summary>
        private Color m_userColor;

        /// <summary>
        /// Animator of the Avatar
        /// </summary>
        [SerializeField] private Animator m_avatarAnimator;

        /// <summary>
        /// Avatar to follow the player
        /// </summary>
        [SerializeField] private GameObject m_currentAvatar;

        /// <summary>
        /// IK Avatar GameObject
        /// </summary>
        [SerializeField] private RootMotion.FinalIK.VRIK m_vrIkAvatar;

        /// <summary>
        /// VR Left Arm Target
        /// </summary>
        [SerializeField] private Transform m_vrIkLeftArmTarget;

        /// <summary>
        /// VR Right Arm Target
        /// </summary>
        [SerializeField] private Transform m_vrIkRightArmTarget;

        /// <summary>
        /// VR Head Target
        /// </summary>
        [SerializeField] private Transform m_vrIkHeadTarget;
        /// <summary>
        /// VR Head Target when half body
        /// </summary>
        [SerializeField] private Transform m_vrHalfBodyHeadTarget;
        
        /// <summary>
        /// Desktop Rigging Interaction Left Arm Target
        /// </summary>
        [FormerlySerializedAs("mRiggingLeftArmDesktopTarget")] 
        [FormerlySerializedAs("m_vrIkLeftArmDesktopTarget")]
        [SerializeField] private Transform m_riggingLeftArmDesktopTarget;

        /// <summary>
        /// Desktop Rigging Interaction Right Arm Target
        /// </summary>
        [FormerlySerializedAs("mRiggingRightArmDesktopTarget")] 
        [FormerlySerializedAs("m_vrIkRightArmDesktopTarget")]
        [SerializeField] private Transform m_riggingRightArmDesktopTarget;

        /// <summary>
        /// Desktop Rigging Interaction Head Target
        /// </summary>
        [FormerlySerializedAs("mRiggingHeadDesktopTarget")] 
        [FormerlySerializedAs("m_vrIkHeadDesktopTarget")]
        [SerializeField] private Transform m_riggingHeadDesktopTarget;

        /// <summary>
        /// If we should only initialize left hand for body part
        /// </summary>
        [SerializeField] private bool m_initializeJustLeftHandForAvatars;

        /// <summary>
        /// The RPM Fallback Poser
        /// </summary>
        [FormerlySerializedAs("m_rpmFallbackPoser")] [SerializeField] private Valve.VR.SteamVR_Skeleton_Poser m_leftRpmFallbackPoser;

        /// <summary>
        /// The RPM Fallback Poser
        /// </summary>
        [SerializeField] private Valve.VR.SteamVR_Skeleton_Poser m_rightRpmFallbackPoser;

        /// <summary>
        /// Avatar Renderers
        /// </summary>
        private List<Renderer> m_avatarRenderers;

        /// <summary>
        /// DesktopMoveManager => is on camera
        /// </summary>
        private VSFallBackCameraController m_desktopFallbackCameraController;

        /// <summary>
        /// Allows compatibility between HurricaneVR Hands and lazy animatio system from RPM
        /// </summary>
        public const string STANDARD_EMOTE_ANIMATION_TO_OVERRIDE = "Emote";

        /// <summary>
        /// The action to use to trigger an update of the user personal infos
        /// </summary>
        public UnityEngine.Events.UnityAction OnAvatarChanged;

        /// <summary>
        /// The action to use to trigger an update of the user personal infos
        /// </summary>
        public UnityEngine.Events.UnityAction OnUserDescriptionChanged;

        /// <summary>
        /// Floor the player is currently on
        /// </summary>
        private RealFloorBehaviour m_currentFloor;

        /// <summary>
        /// Position the player is locked at
        /// </summary>
        private Vector3 m_fixedPosition;

        /// <summary>
        /// If the player is locked at a position
        /// </summary>
        private bool m_isFixedInSpace;

        /// <summary>
        /// Radius allowed around the locked position
        /// </summary>
        private float m_currentAllowedRadiusAroundPosition = 0.5f;

        /// <summary>
        /// If the allowed radius is ignored when the player is locked
        /// </summary>
        private bool m_overrideTutorialLandmarkMaxRadiusAllowedWhenFixed;

        /// <summary>
        /// Cached component of the photo mode fader camera
        /// </summary>
        private CameraToRawImage m_cameraToRawImageDesktop;

        /// <summary>
        /// Current vertical rotation in PowerWall mode
        /// </summary>
        private float m_currentXRotationPowerWall;

        #endregion

        #region PLAYER_VARIABLES

        /// <summary>
        /// User Height
        /// </summary>
        [SerializeField] private float m_userHeight;

        #endregion

        #region Accessors

        /// <summary>
        /// The player's color
        /// </summary>
        public Color UserColor => m_userColor;


        /// <summary>
        /// Returns the BodyCollider which is currently active (VR or Desktop).
        /// </summary>
        public Collider BodyCollider => !IsVRMode() ? m_desktopBodyCollider : m_vrBodyCollider;

        /// <summary>
        /// The Current Avatar Animator
        /// </summary>
        public Animator AvatarAnimator => m_avatarAnimator;

        /// <summary>
        /// The current avatar in the scene representing the user
        /// </summary>
        public Transform AvatarTransform => m_currentAvatar ? m_currentAvatar.transform : null;

        /// <summary>
        /// The current avatar URL in the scene representing the user
        /// </summary>
        public string AvatarIdentifier => GlobalManager.Instance.AvatarManager.GetAvatarUrl();

        /// <summary>
        /// The VR Left Arm rigging
        /// </summary>
        public Transform VrIkLeftArmTarget => m_vrIkLeftArmTarget;

        /// <summary>
        /// The VR Right Arm rigging
        /// </summary>
        public Transform VrIkRightArmTarget => m_vrIkRightArmTarget;

        /// <summary>
        /// The VR Head rigging
        /// </summary>
        public Transform VrIkHeadTarget => m_vrIkHeadTarget;

        /// <summary>
        /// The Desktop Left Arm rigging
        /// </summary>
        public Transform RiggingLeftArmDesktopTarget => m_riggingLeftArmDesktopTarget;

        /// <summary>
        /// The Desktop Right Arm rigging
        /// </summary>
        public Transform RiggingRightArmDesktopTarget => m_riggingRightArmDesktopTarget;

        /// <summary>
        /// The Desktop Head rigging
        /// </summary>
        public Transform RiggingHeadDesktopTarget => m_riggingHeadDesktopTarget;

        /// <summary>
        /// The DesktopVersion of the camera
        /// </summary>
        public VSFallBackCameraController DesktopFallbackController => m_desktopFallbackCameraController;

        /// <summary>
        /// The LeftFallBackPose
        /// </summary>
        public Valve.VR.SteamVR_Skeleton_Poser LeftFallBackPoser => m_leftRpmFallbackPoser;

        /// <summary>
        /// The RightFallBackPose
        /// </summary>
        public Valve.VR.SteamVR_Skeleton_Poser RightFallBackPoser => m_rightRpmFallbackPoser;

        #region Account Version

        /// <summary>
        /// Updates the player's current floor
        /// </summary>
        public void SetCurrentPlayerFloor(RealFloorBehaviour newFloor)
        {
            m_currentFloor = newFloor;
        }

        /// <summary>
        /// Gets the player's current floor
        /// </summary>
        public RealFloorBehaviour GetCurrentPlayerFloor()
        {
            return m_currentFloor;
        }

        /// <summary>
        /// The height of the current user
        /// </summary>
        public float UserHeight
        {
            get
            {
                if (m_userHeight < 0.05f) m_userHeight = eyeHeight + 0.08f;
                return m_userHeight;
            }
            set
            {
                m_userHeight = value;
                StartResizingCurrentAvatar();

                // Force update third person camera position
                m_desktopFallbackCameraController?.ResetThirdPersonCameraPositionBasedOnUserHeight();
            }
        }

        /// <summary>
        /// The name of the current user
        /// </summary>
        public string UserName { 
            get => GlobalManager.Instance.ConfigManager.NetworkUserName; 
            private set => GlobalManager.Instance.ConfigManager.NetworkUserName = value;
        }

        /// <summary>
        /// The name of the current user's company
        /// </summary>
        public string UserCompanyName { 
            get => GlobalManager.Instance.ConfigManager.NetworkUserCompanyName; 
            private set => GlobalManager.Instance.ConfigManager.NetworkUserCompanyName = value; 
        }

        public bool IsInitialized => m_initializationState == InitializationState.HasInitialized;

        /// <summary>
        /// If the player is locked at a position
        /// </summary>
        public bool IsFixedInSpace => m_isFixedInSpace;

        /// <summary>
        /// HMD position kept across the updates of the frame
        /// </summary>
        public Vector3 GhostPosition => m_ghostPosition;

        /// <summary>
        /// If the allowed radius is ignored when the player is locked
        /// </summary>
        public bool OverrideTutorialLandmarkMaxRadiusAllowedWhenFixed
        {
            get => m_overrideTutorialLandmarkMaxRadiusAllowedWhenFixed;
            set => m_overrideTutorialLandmarkMaxRadiusAllowedWhenFixed = value;
        }

        /// <summary>
        /// Detection of the player
        /// </summary>
        public PlayerDetection PlayerDetection => m_playerDetection;

        #endregion

        #endregion

        #region Initialization


        /// <summary>
        /// Called Once, to Initialize our Player
        /// </summary>
        public void Initialize()
        {
            // Only the first call in the None state starts initialization; later calls return
            // until Reset or ResetPowerWall puts the state back to None.
            if (m_initializationState != InitializationState.None) return;
            
            m_initializationState = InitializationState.CanBeInitialized;
            StartCoroutine(Start());
        }
        
        /// <summary>
        /// Set the reset settings
        /// </summary>
        public void Reset()
        {
            m_initializationState = InitializationState.None;
            rigSteamVR.SetActive(true);
            m_vrMainCamera.gameObject.SetActive(true);
            rig2DFallback.SetActive(false);
            m_snapTurnObject?.gameObject.SetActive(false);
        }

        /// <summary>
        /// Set the reset settings for the PowerWall
        /// </summary>
        public void ResetPowerWall()
        {
            m_initializationState = InitializationState.None;
            m_snapTurnObject?.gameObject.SetActive(false);
        }

        /// <summary>
        /// Awake
        /// </summary>
        protected override void Awake()
        {
            if (Instance && Instance != this)
            {
                DestroyImmediate(gameObject);
                return;
            }

            base.Awake();

            // Subscribe to useful managers
            ConfigurationManager configurationManager = GlobalManager.Instance.ConfigManager;
            configurationManager.OnUserConfigurationUpdated += StartResizingCurrentAvatar;

            OnAfterStart += OnAfterStartCall;

            GlobalManager.Instance.MovementsManager.OnPhysicalModeChange += OnUsePhysicalChange;
        }

        /// <summary>
        /// Called when MoveManager states that the UsePhysical have changed
        /// </summary>
        private void OnUsePhysicalChange()
        {
            m_floorTeleport.SetActive(GlobalManager.Instance.MovementsManager.PhysicalMode == MoveManager.PhysicalType.None);
        }

        /// <summary>
        /// Called right after Start
        /// </summary>
        private void OnAfterStartCall()
        {
            if (IsVRMode())
            {
                m_currentCameraMode = CameraMode.Vr;
                OnSwitchingToVr();
                OnAfterSwitchingToVr?.Invoke();

                InitializeDefaultNavigationModeBasedOnConfigurationManager();
                // Launch some metrics
                LicenseGlobalManager.Instance.UnitIncrementMetrics(Metrics.Vr);
            }
            else
            {
                OnAfterSwitchingToDesktop?.Invoke();
                LicenseGlobalManager.Instance.UnitIncrementMetrics(Metrics.Desktop);
            }
            
            LicenseGlobalManager.Instance.UnitIncrementMetrics(Metrics.Launch);
        }

        /// <summary>
        /// Start
        /// </summary>
        protected override IEnumerator Start()
        {
            // Start only runs once Initialize has set CanBeInitialized, so Unity's automatic call
            // to Start does nothing and the body runs from the coroutine started by Initialize.
            if (m_initializationState != InitializationState.CanBeInitialized) yield break;

            m_initializationState = InitializationState.IsInitializing;

            Debug.Log("[VSPLAYER] OnStart : Start Called = " + SteamVR.initializedState);

            // The base Start enumerator is created here but only run in the branch where SteamVR
            // is usable; in the other branch it is never iterated.
            IEnumerator enumerator = base.Start();

            // SteamVR takes some time to initialize. If not initialized yet, wait the next frame.
            float maxWaitingTimeForSteamVrInitialization = 5.0f;
            float currentCount = 0.0f;
            // The wait ends when SteamVR leaves None or Initializing, or after about 5 seconds
            // counted only over frames spent in None; time spent in Initializing does not count,
            // so a SteamVR that stays in Initializing keeps this loop waiting.
            while ((SteamVR.initializedState == SteamVR.InitializedStates.None
                    || SteamVR.initializedState == SteamVR.InitializedStates.Initializing
                   ) // Due to init, check if SteamVR is there
                   && currentCount < maxWaitingTimeForSteamVrInitialization)
            {
                yield return null;

                // Wait for initialization if needed
                if (SteamVR.initializedState == SteamVR.InitializedStates.None)
                {
                    currentCount += Time.deltaTime;
                }
            }

            // A missing SteamVR instance is treated the same as an uninitialized one and leads to
            // the desktop fallback.
            if ((SteamVR.initializedState == SteamVR.InitializedStates.None)
                || (SteamVR.instance == null))
            {
                Debug.Log("[VSPLAYER] OnStart : InitializationState is None");
                // The camera mode is read from whether the desktop rig is active, so it must be
                // set before IsVRMode decides whether to switch.
                InitializeHeadsetChanges();
                if (IsVRMode())
                {
                    Debug.Log("[VSPLAYER] OnStart : IsVr but switching to Desktop because can't use steamVR due to XR initialization issues");
                    // The warning that no headset is usable is shown only if VR has never started
                    // correctly in this object's lifetime, so later re-initializations fail
                    // silently.
                    if(!m_vrStartedCorrectlyOnce)
                    {
                        string failMessage = LocalizationUtil.GetLocalizedString("AssistanceUI", "CantUseVRCheckIfHMDConnected");
                        NotificationManager.Get().CreateTemporaryNotification(failMessage, 6.0f);
                    }
                    SwitchBetweenVrAndDesktop();
                }
            }
            else
            {
                Debug.Log("[VSPLAYER] OnStart : Starting standard Player.Start");
                yield return enumerator;
                Debug.Log("[VSPLAYER] OnStart : Ending standard Player.Start");

                InitializeHeadsetChanges();
                m_vrStartedCorrectlyOnce = true;
            }

            // The fallback controller is looked up lazily on the desktop camera, so later resizing
            // and third-person camera calls can reach it.
            if (!m_desktopFallbackCameraController)
            {
                m_desktopFallbackCameraController = GetMainDesktopCamera().gameObject.GetComponent<VSFallBackCameraController>();
            }

            StartResizingCurrentAvatar();
            InitializeActivationOfObjectsDependingOnUserMode();

            // OnAfterStart runs OnAfterStartCall, which raises the mode events and license
            // metrics; it must come after the mode and objects are set up.
            OnAfterStart?.Invoke();

            // As a last thing to do
            InitializeUserWelcomeAndTimeNotifications();

            InitializeLinkWithLicenseManager();

            // The state only becomes HasInitialized at the very end, so IsInitialized stays false
            // while the coroutine waits on SteamVR.
            m_initializationState = InitializationState.HasInitialized;
        }

        /// <summary>
        /// Initializes the default navigation mode based on the value found in the ConfigurationManager
        /// </summary>
        private void InitializeDefaultNavigationModeBasedOnConfigurationManager()
        {
            if (leftHand is VSHand vsHand)
            {
                vsHand.NavigationHolder.SelectedNavMode = GlobalManager.Instance.ConfigManager.NavigationMode;
            }
        }

        /// <summary>
        /// Depending on the current running mode, this method will activate the correct interaction systems.
        /// </summary>
        private void InitializeActivationOfObjectsDependingOnUserMode()
        {
            if (IsVRMode())
            {
                m_vsLeftHand.gameObject.SetActive(true);
                m_vsRightHand.gameObject.SetActive(true);

                m_snapTurnObject?.gameObject.SetActive(true);

                Debug.Log("[VSPLAYER] OnStart : IsVr");

                GlobalManager.Instance.DestroyPrefabNonDesktopLicense();
            }
            else
            {
                // Prevent the user to use desktop if the basic license was bought
                if (!CanUseDesktop())
                {
                    DisableDesktopModeAndInformUser();
                }
                // If desktop mode is a feature enabled on the current license, destroy the "non-account" desktop prefab.
                else
                {
                    GlobalManager.Instance.DestroyPrefabNonDesktopLicense();
                }
            }
        }

        /// <summary>
        /// Initializes all necessary features for welcoming and notifications about user time
        /// </summary>
        private void InitializeUserWelcomeAndTimeNotifications()
        {
            // The interval in seconds is 60 times the minutes divided by the time speed; with 20
            // minutes and speed 1 it gives 1200 seconds, and with speed 60 it gives 20 seconds.
            // The int division happens after the float product, and a time speed of zero would
            // divide by zero.
            int timingBeforeInvoke = Mathf.RoundToInt(60f * m_timeBetweenUserTimeNotificationInMinutes / m_timeSpeed);
            // Only one notification coroutine runs at a time; it clears this field when it stops,
            // which lets a later initialization start a new one.
            if (m_timingCoroutine == null)
            {
                m_timingCoroutine = CustomUserTimeNotificationInvokeRepeating(timingBeforeInvoke, timingBeforeInvoke);
                StartCoroutine(m_timingCoroutine);
            }
        }

        /// <summary>
        /// Initializes link with the LicenseManager by registering all necessary methods on events for mutual communication
        /// </summary>
        private void InitializeLinkWithLicenseManager()
        {
            // Register to Launcher (easier), so when loading a configured project, this object destroys itself
            LicenseGlobalManager launcherLicense = LicenseGlobalManager.Instance;
            if (!launcherLicense)
            {
                DebugUtil.Log(LogType.Error, "[DEBUG LICENSE] No LicenseGlobalManager found");
                return;
            }

            // Removing before adding keeps the handler registered only once when initialization
            // runs more than once.
            launcherLicense.OnLoadingLicenseScene -= ClearPlayer;
            launcherLicense.OnLoadingLicenseScene += ClearPlayer;
        }

        #endregion
        
        #region Update

        /// <summary>
        /// Update
        /// </summary>
        protected override void Update()
        {
            // Keep the Spot on the same place. Even after a translation from the rig.
            if (m_isFixedInSpace)
            {
                // The fixed-position clamp runs before the SteamVR check, so it also applies on
                // desktop and when SteamVR is not initialized.
                ResetPlanarPositionToFixedPosition();
            }

            // Check if VR can be used on current PC (blocking "SteamVR has not been initialized" prompt)
            if (SteamVR.initializedState != SteamVR.InitializedStates.InitializeSuccess) return;

            if (headsetOnHead != null)
            {
                // Can be very useful for debug with several headset
                if (headsetOnHead.GetStateDown(SteamVR_Input_Sources.Head))
                {
                    // Returning here skips the removal check on the frame the headset is placed.
                    OnHeadsetPlaced();
                    return;
                }
                
                if (headsetOnHead.GetStateUp(SteamVR_Input_Sources.Head))
                {
                    OnHeadsetRemoved();
                }
            }
        }

        /// <summary>
        /// Verify if the current user has the rights to use the desktop mode or only the VR
        /// </summary>
        /// <returns></returns>
        bool CanUseDesktop()
        {
            ///li = null <=> Logiciel launched from the editor 
            LicenseGlobalManager li = LicenseGlobalManager.Instance;
            // Without a license manager, desktop use is allowed.
            if (!li) return true;

            return li.FeaturesManager.DesktopFlag;
        }

        #endregion

        #region BEFORE ADVANCED VERSION

        private void UserTimeNotification()
        {
            m_timeNotificationsCounter++;
            // Elapsed time is the count of notifications times the interval, not measured time;
            // for example, the fourth notification at 20 minutes gives 80 minutes, shown as 1 hour
            // and 20 minutes.
            int timeInMinutes = m_timeNotificationsCounter * m_timeBetweenUserTimeNotificationInMinutes;
            int hours = timeInMinutes / 60;
            int minutes = timeInMinutes % 60;
            string msg = "Temps d'utilisation : ";
            if (hours > 0)
            {
                msg += (hours > 1 ? hours + " heures" : hours + " heure");

                if (minutes > 0)
                {
                    msg += " et " + minutes + " minutes";
                }
            }
            else
            {
                msg += minutes + " minutes";
            }
            
            NotificationManager.Get().CreateNotification(msg);
        }

        /// <summary>
        /// Messages of welcome
        /// </summary>
        /// <returns></returns>
        private IEnumerator WelcomingCoroutine(float waitingTimeBeforeInstantiatingMessage)
        {
            // Nothing is shown without a prefab, and a second message is not created while one
            // already exists.
            if (!m_welcomingPrefab) yield break;
            if (m_currentWelcomingMessage) yield break;

            yield return new WaitForSecondsRealtime(waitingTimeBeforeInstantiatingMessage);

            Vector3 forward = hmdTransform.forward;
            // The message is placed 2 metres ahead on the horizontal plane; when looking straight
            // up or down the flattened vector is zero, so world forward is used instead.
            forward.y = 0f;

            forward = forward.normalized;

            if (forward.Equals(Vector3.zero))
            {
                forward = Vector3.forward;
            }

            m_currentWelcomingMessage = Instantiate(m_welcomingPrefab, hmdTransform.position + (2f * forward),
                Quaternion.identity, transform);
        }
        
        #endregion

        /// <summary>
        /// Disables all desktop input and informs the current user to buy the desktop plug's to expand their experience
        /// with Bridge.
        /// </summary>
        private void DisableDesktopModeAndInformUser()
        {
            Debug.Log("[VSPlayer] Deactivating Input");
            // Desktop input, the camera controller and the desktop UI are all disabled so the
            // desktop mode cannot be used without the license feature.
            InputManager.ActivateAllDesktopInput(false);
            VSFallBackCameraController camScript 
                = m_desktopMainCamera.GetComponent<VSFallBackCameraController>();
            if (camScript)
            {
                camScript.enabled = false;
            }

            /// Lock inputs and informs user to buy the desktop plug to use desktop mode
            IHMManager.Instance.HideAllDesktopUI(true);
            GlobalManager.Instance.ExecuteNoDesktopLicense();
        }

        #region PUBLIC METHODS

        /// <summary>
        /// Initializes the player when it is called by the license or other ways like editor use case (by m_initializationState).
        /// </summary>
        public void InitializeTime()
        {
            // SteamVR is enabled before initialization so that Start can wait for its
            // initialization.
            SteamVR.enabled = true;
            Initialize();
        }
        #endregion

        #region Tools

        /// <summary>
        /// Coroutine que se répète
        /// </summary>
        private IEnumerator CustomUserTimeNotificationInvokeRepeating(int timeBeforeFirstIteration, int timeBetweenIterations)
        {
            // Real-time waits keep counting when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(timeBeforeFirstIteration);
            
            // Clearing m_continueCoroutine stops the loop only after the current wait ends; one
            // more notification is not sent.
            while (m_continueCoroutine)
            {
                UserTimeNotification();
                yield return new WaitForSecondsRealtime(timeBetweenIterations);
            }

            m_timingCoroutine = null;
        }

        /// <summary>
        /// Called when headset state changed
        /// </summary>
        /// <param name="fromAction"></param>
        /// <param name="fromSource"></param>
        /// <param name="newState"></param>
        private void HeadsetOnHeadOnChange(SteamVR_Action_Boolean fromAction, SteamVR_Input_Sources fromSource, bool newState)
        {
            if (newState)
            {
                OnAfterSwitchingToVr?.Invoke();
            }
            else
            {
                OnAfterSwitchingToDesktop?.Invoke();
            }
        }

        #endregion
        #region SETTERS

        public void SwitchBetweenVrAndDesktop()
        {
            switch(m_currentCameraMode)
            {
                case CameraMode.Vr:

                    BeforeSwitchingToDesktop?.Invoke();

                    m_currentCameraMode = CameraMode.Desktop;
                    OnSwitchingToDesktop();

                    // Time scale is brought back to 1 if it was paused, so desktop motion and
                    // animation run after the switch.
                    if (Time.timeScale == 0f) Time.timeScale = 1f;

                    OnAfterSwitchingToDesktop?.Invoke();
                    break;

                case CameraMode.Desktop:

                    BeforeSwitchingToVr?.Invoke();

                    m_currentCameraMode = CameraMode.Vr;
                    OnSwitchingToVr();

                    OnAfterSwitchingToVr?.Invoke();
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region TOOLS

        /// <summary>
        /// Getter for the HMD
        /// WARN : returns the main head of the current Player. If Desktop => FallbackObjects; If Vr => VRCamera; It does not return the mainCam!!
        /// </summary>
        [Tooltip("Warning : returns the main head of the current Player. If Desktop => FallbackObjects; If Vr => VRCamera; It does not return the mainCam!!")]
        public override Transform hmdTransform => GetCurrentHmdTransform();
        
        /// <summary>
        /// non lazy singleton
        /// </summary>
        public static VSPlayer Instance
        {
            get
            {
                // The lookup is locked and cached; after the cached object is destroyed, Unity's
                // null comparison makes the next call search the scene again.
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = FindObjectOfType<VSPlayer>();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Always get the hand currently in gameObject.SetActive(true) state
        /// </summary>
        public override Valve.VR.InteractionSystem.Hand leftHand
        {
            get
            {
                switch (m_currentCameraMode)
                {
                    case CameraMode.Vr:
                        return base.leftHand;
                    case CameraMode.Desktop:
                        // In desktop mode both hand getters return the same single active hand.
                        return GetFirstActiveHand();
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Always get the hand currently in gameObject.SetActive(true) state
        /// </summary>
        public override Valve.VR.InteractionSystem.Hand rightHand
        {
            get
            {
                switch (m_currentCameraMode)
                {
                    case CameraMode.Vr:
                        return base.rightHand;
                    case CameraMode.Desktop:
                        return GetFirstActiveHand();
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// On choppe la main gauche, pour que le OnKeyEvent des mains fonctionnent!
        /// </summary>
        /// <returns></returns>
        private Valve.VR.InteractionSystem.Hand GetFirstActiveHand()
        {
            foreach (Valve.VR.InteractionSystem.Hand h in hands)
            {
                if (!h.gameObject.activeInHierarchy) continue;
                // The first active hand that is left or of type Any is returned; the result is
                // null if none is active.
                if (h.handType == SteamVR_Input_Sources.LeftHand 
                    || h.handType == SteamVR_Input_Sources.Any) 
                    return h;
            }

            // Should never happen
            return null;
        }

        /// <summary>
        /// Getter for the Overlay Camera
        /// </summary>
        public Camera GetVrOverlayCamera()
        {
            return m_overlayCameraVr;
        }

        /// <summary>
        /// Getter for the Overlay Camera
        /// </summary>
        public Camera GetDesktopOverlayCamera()
        {
            return m_overlayCameraDesktop;
        }

        /// <summary>
        /// Getter for the Overlay Camera
        /// </summary>
        public Camera GetOverlayCamera()
        {
            switch (m_currentCameraMode)
            {
                case CameraMode.Vr:
                    return m_overlayCameraVr;
                case CameraMode.Desktop:
                    return m_overlayCameraDesktop;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Returns the transform of the current camera
        /// </summary>
        /// <returns></returns>
        public Transform GetCurrentCameraTransform()
        {
            return GetCurrentCamera().transform;
        }
        
        /// <summary>
        /// Returns the current Camera
        /// </summary>
        public Camera GetCurrentCamera()
        {
            switch (m_currentCameraMode)
            {
                case CameraMode.Vr:
                    return m_vrMainCamera;
                case CameraMode.Desktop:
                    return GetCurrentDesktopCamera();
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Getter for the Underworld Camera
        /// </summary>
        public Camera GetUnderworldCamera()
        {
            switch (m_currentCameraMode)
            {
                case CameraMode.Vr:
                    return m_underworldCameraVR;
                case CameraMode.Desktop:
                    return m_underworldCameraDesktop;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Displays the underworld
        /// </summary>
        public void DisplayUnderworld(bool display)
        {
            // NameToLayer returns -1 for an unknown layer name, and shifting 1 by -1 sets the top
            // bit instead of that layer.
            int underworldLayer = LayerMask.NameToLayer("3D_Models_World");
            int keyPlanLayer = LayerMask.NameToLayer("3D_Models_Keyplan");
            int uiLayer = LayerMask.NameToLayer("UI");
            int worldLayer = LayerMask.NameToLayer("World");

            Camera currentCamera = GetCurrentCamera();
            int cullingMask = currentCamera.cullingMask;

            PostProcessingBehaviour postBehaviour = currentCamera.GetComponent<PostProcessingBehaviour>();
            if (postBehaviour)
            {
                postBehaviour.enabled = display;
            }

            // Showing the underworld removes these four layers from the main camera and lets the
            // underworld camera draw; hiding it adds them back. Post-processing is turned on or
            // off together with it.
            if (display)
            {
                cullingMask &= ~(1 << underworldLayer);
                cullingMask &= ~(1 << keyPlanLayer);
                cullingMask &= ~(1 << uiLayer);
                cullingMask &= ~(1 << worldLayer);
            }
            else
            {
                cullingMask |= (1 << underworldLayer);
                cullingMask |= (1 << keyPlanLayer);
                cullingMask |= (1 << uiLayer);
                cullingMask |= (1 << worldLayer);
            }

            currentCamera.cullingMask = cullingMask;

            Camera cam = GetUnderworldCamera();
            cam.enabled = display;
            if (display)
            {
                // The underworld camera copies the main camera's field of view so the two views
                // line up.
                cam.fieldOfView = currentCamera.fieldOfView;
            }
        }

        /// <summary>
        /// Returns the GameObject of the current Player's Main Camera VR
        /// </summary>
        public Camera GetMainVrCamera()
        {
            return m_vrMainCamera;
        }
        
        /// <summary>
        /// Returns the GameObject of the current Player's Main Camera
        /// </summary>
        public Camera GetMainDesktopCamera()
        {
            return m_desktopMainCamera;
        }

        /// <summary>
        /// Returns the camera manager
        /// </summary>
        /// <returns></returns>
        public VSFallBackCameraController GetFallBackController()
        {
            if (!m_desktopFallbackCameraController)
            {
                m_desktopFallbackCameraController = GetMainDesktopCamera().gameObject.GetComponent<VSFallBackCameraController>();
            }

            return m_desktopFallbackCameraController;
        }

        /// <summary>
        /// Gets the camera the desktop user is using
        /// </summary>
        /// <returns></returns>
        public Camera GetCurrentDesktopCamera()
        {
            // If we are in FallBack mode and that the third person is activated
            if (m_desktopFallbackCameraController && m_desktopFallbackCameraController.ThirdPersonEnabled)
            {
                return m_desktopFallbackCameraController.ThirdPersonCam;
            }

            return m_desktopMainCamera;
        }

        /// <summary>
        /// Gets The Current Overlay Camera Canvas
        /// </summary>
        public GameObject GetOverlayCameraCanvas()
        {
            switch (m_currentCameraMode)
            {
                case CameraMode.Vr:
                    return m_overlayCameraVRCanvas;
                case CameraMode.Desktop:
                    return m_overlayCameraDesktopCanvas;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets the Overlay Camera In VR
        /// </summary>
        public GameObject GetOverlayCameraVRCanvas()
        {
            return m_overlayCameraVRCanvas;
        }

        /// <summary>
        /// Gets the Overlay Camera In Desktop
        /// </summary>
        public GameObject GetOverlayCameraDesktopCanvas()
        {
            return m_overlayCameraDesktopCanvas;
        }

        /// <summary>
        /// Get the HMD transform in current mode
        /// </summary>
        /// <returns></returns>
        private Transform GetCurrentHmdTransform()
        {
            switch (m_currentCameraMode)
            {
                // In desktop mode this returns the main desktop camera, even when the third-person
                // camera is the one rendering.
                case CameraMode.Vr:     return m_vrMainCamera.transform;
                case CameraMode.Desktop:return m_desktopMainCamera.transform;
                default:                throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Verify if game in VR is active
        /// </summary>
        /// <returns></returns>
        public bool IsVRMode()
        {
            return m_currentCameraMode == CameraMode.Vr;
        }

        #endregion

        #region SPATIAL_INFORMATIONS_VISUALS

        public void ActivatePhotoModeFaderCamera(bool setActive)
        {
            // The photo mode fader exists only on desktop, so these calls do nothing in VR.
            if (IsVRMode())
                return;
            m_PhotoModeFaderCameraDesktop.SetActive(setActive);
        }

        public void SetPhotoModeFaderCameraAlpha(float newAlpha)
        {
            if (IsVRMode())
                return;
            // The CameraToRawImage component is looked up on first use and cached.
            if(m_cameraToRawImageDesktop == null)
            {
                m_cameraToRawImageDesktop = m_PhotoModeFaderCameraDesktop.GetComponent<CameraToRawImage>();
            }
            m_cameraToRawImageDesktop.SetAlpha(newAlpha);
        }

        public void RestartPhotoModeFaderCamera()
        {
            // Order of steps: deactivate, reset the render pass alpha to 1 and the fader alpha to
            // 0, then reactivate, so the fader starts transparent.
            ActivatePhotoModeFaderCamera(false);
            GlobalManager.Instance.SetPovRenderPassAlpha(1f);
            SetPhotoModeFaderCameraAlpha(0);
            ActivatePhotoModeFaderCamera(true);
        }
        
        /// <summary>
        /// The Keyplan User Hint
        /// </summary>
        [SerializeField] private KeyplanFOVBehaviour m_keyplanHint;
        /// <summary>
        /// Gets the keyplan FOV behaviour
        /// </summary>
        public KeyplanFOVBehaviour GetKeyPlanHint()
        {
            return m_keyplanHint;
        }

        /// <summary>
        /// Updates the keyplan
        /// </summary>
        public void UpdateKeyPlanHint(Color color)
        {
            m_keyplanHint.UserIcon.color = color;
        }

        /// <summary>
        /// Updates the user's color
        /// </summary>
        public void SetUserColor(Color color)
        {
            m_userColor = color;
            UpdateKeyPlanHint(color);
        }

        #endregion
        #region CAMERA

        /// <summary>
        /// Initializes changes according to PC Activation
        /// </summary>
        [SerializeField] private DesktopToolBar m_desktopToolbar;

        /// <summary>
        /// Initializes changes according to PC Activation
        /// </summary>
        [SerializeField] private GameObject m_desktopMainGameObject;

        /// <summary>
        /// Initializes changes according to PC Activation
        /// </summary>
        [SerializeField] private GameObject m_vrMainGameObject;

        /// <summary>
        /// Initializes changes according to PC Activation
        /// </summary>
        [SerializeField] List<GameObject> m_vrGameObjectsOtherThanMain;

        /// <summary>
        /// Initializes changes according to PC Activation
        /// </summary>
        [SerializeField] List<GameObject> m_desktopGameObjectsOtherThanMain;

        /// <summary>
        /// Gets the desktop toolbar
        /// </summary>
        public DesktopToolBar GetDesktopToolbar()
        {
            return m_desktopToolbar;
        }
        
        /// <summary>
        /// Initializes changes according to PC Activation
        /// </summary>
        private void InitializeHeadsetChanges()
        {
            // The mode comes from the rig's active state, not from the stored mode.
            m_currentCameraMode = rig2DFallback.activeInHierarchy ? CameraMode.Desktop : CameraMode.Vr;
            Transform mainCamTransform = m_vrMainCamera.transform;
            if (m_currentCameraMode == CameraMode.Desktop)
            {
                mainCamTransform = m_desktopMainCamera.transform;
            }

            //Put the audio listener in the MainCamera
            if (audioListener)
            {
                // The audio listener is moved under the active main camera so sounds are heard
                // from the user's head.
                Transform audioTransform = audioListener.transform;
                audioTransform.parent = mainCamTransform;
                audioTransform.localPosition = Vector3.zero;
                audioTransform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Called when BridgeIsSwitching to Desktop
        /// </summary>
        private void OnSwitchingToDesktop()
        {
            // Existing tools are destroyed before the VR rig is turned off.
            ToolBehaviour.DestroyAllExistingTools();
            Transform myTr = m_vrMainGameObject.transform;
            
            // The desktop rig takes over the VR rig's position and rotation so the user does not
            // jump when the mode changes.
            Vector3 pos = myTr.position;
            Quaternion rotation = myTr.rotation;
            
            m_vrMainGameObject.SetActive(false);

            foreach (GameObject go in m_vrGameObjectsOtherThanMain)
            {
                go.SetActive(false);
            }

            m_desktopMainGameObject.transform.SetPositionAndRotation(pos ,rotation);
            m_desktopMainGameObject.SetActive(true);

            foreach (GameObject go in m_desktopGameObjectsOtherThanMain)
            {
                go.SetActive(true);
            }

            if (audioListener)
            {
                //Put the audio listener in the MainCamera
                Transform audioTransform = audioListener.transform;
                audioTransform.parent = m_desktopMainCamera.transform;
                audioTransform.localPosition = Vector3.zero;
                audioTransform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Called when BridgeIsSwitching to VR
        /// </summary>
        private void OnSwitchingToVr()
        {
            Transform myTr = m_desktopMainGameObject.transform;

            Vector3 pos = myTr.position;
            Quaternion rotation = myTr.rotation;

            m_desktopMainGameObject.SetActive(false);

            m_vrMainGameObject.transform.SetPositionAndRotation(pos, rotation);
            m_vrMainGameObject.SetActive(true);

            foreach (GameObject go in m_vrGameObjectsOtherThanMain)
            {
                go.SetActive(true);
            }

            foreach (GameObject go in m_desktopGameObjectsOtherThanMain)
            {
                go.SetActive(false);
            }

            if (audioListener)
            {
                //Put the audio listener in the MainCamera
                Transform audioTransform = audioListener.transform;
                audioTransform.parent = m_vrMainCamera.transform;
                audioTransform.localPosition = Vector3.zero;
                audioTransform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Gets the VR main Game Object
        /// </summary>
        public GameObject GetVrMainGameObject()
        {
            return m_vrMainGameObject;
        }

        /// <summary>
        /// Clears The player
        /// </summary>
        private void ClearPlayer()
        {
            Transform rootTr = transform.parent;
            GameObjectUtil.Destroy(rootTr != null ? rootTr.gameObject : gameObject);
        }

        #endregion

        #region HEADSET_STATUT

        /// <summary>
        /// Called when headset is Placed
        /// </summary>
        private void OnHeadsetPlaced()
        {
            StopIdleAnimation();
            Debug.Log("<b>SteamVR Interaction System</b> Headset placed on head");
        }

        /// <summary>
        /// Called when headset is Removed
        /// </summary>
        private void OnHeadsetRemoved()
        {
            StartIdleAnimation();
            Debug.Log("<b>SteamVR Interaction System</b> Headset removed");
        }
        #endregion

        #region AVATAR

        /// <summary>
        /// Registers a new current avatar and remove the old ones
        /// </summary>
        public void SetCurrentAvatar(GameObject avatar, bool isFullBodied=true)
        {
            GameObject oldAvatar = null;
            RootMotion.FinalIK.VRIK oldVrIk = null;

            // The desktop body collider is moved back to the desktop rig before the old avatar is
            // destroyed, so it is not destroyed with the old avatar; it is put back on the new
            // avatar at the end.
            Transform vs_BodyColliderTr = m_desktopBodyCollider.transform;
            vs_BodyColliderTr.SetParent(Instance.rig2DFallback.transform);
            vs_BodyColliderTr.localScale = Vector3.one;

            // The old avatar and its VRIK are kept aside and are only destroyed after the new
            // avatar is set up.
            if (m_currentAvatar)
            {
                oldAvatar = m_currentAvatar;
                m_currentAvatar = null;
            }

            if (m_vrIkAvatar)
            {
                oldVrIk = m_vrIkAvatar;
                m_vrIkAvatar = null;
            }

            m_avatarRenderers?.Clear();
            // Children of the IK targets from the previous avatar are taken off their parents now,
            // so the new setup does not find them, and they are destroyed later.
            List<Transform> trToRemove = GetTransformToDestroyFromPreviousAvatar(); // gets tr of previous AVATAR

            m_currentAvatar = avatar;

            // Reset layer
            GameObject childSkin = m_currentAvatar.GetComponentInChildren<SkinnedMeshRenderer>().gameObject;
            if (childSkin)
            {
                childSkin.layer = LayerMask.NameToLayer("Player");
            }

            m_avatarAnimator = m_currentAvatar.GetComponent<Animator>();
            if (m_avatarAnimator)
            {
                // The animator is disabled here; the avatar manager drives the avatar.
                m_avatarAnimator.enabled = false;
            }
            
            Transform avatarTr = m_currentAvatar.transform;

            HandleInitializationAndPositioning(isFullBodied, avatarTr); // create the vrik components on current avatar
            ClearOldReferences(oldAvatar, oldVrIk, trToRemove); // destroy ALL previous avatars trs and vriks components
            StartResizingCurrentAvatar();
            
            // Other users get the new avatar in the updated description.
            SendUserLatestDescription();


            if (!IsVRMode())
            {
                // The cast requires the desktop body collider to be a CapsuleCollider. A full body
                // puts the capsule centre 0.75 units up, and a half body centres it on the avatar.
                CapsuleCollider vs_MainBodyColliderReference = (CapsuleCollider)m_desktopBodyCollider;
                vs_MainBodyColliderReference.transform.SetParent(avatar.transform);
                vs_MainBodyColliderReference.transform.localPosition = new Vector3(0, 0.1f, 0);
                vs_MainBodyColliderReference.center = isFullBodied ? new Vector3(0, 0.75f, 0) : Vector3.zero;
            }
        }

        /// <summary>
        /// Initializes the avatar (VRIK, OverrideTransforms, etc...) and positions it
        /// </summary>
        private void HandleInitializationAndPositioning(bool isFullBodied, Transform avatarTr)
        {
            bool isVrMode = IsVRMode();

            AvatarManager avatarManager = GlobalManager.Instance.AvatarManager;

            if (isFullBodied)
            {
                // A full body avatar is placed with its feet at height 0 before the IK is set up.
                ResetAvatarPositionToFeetPosition();
                // Only the full body setup gives a VRIK back; after a half body setup m_vrIkAvatar
                // stays null.
                avatarManager.SetFullBodyAvatar(avatarTr, transform, hmdTransform, m_avatarAnimator, isVrMode,
                    isVrMode
                        ? (m_vrIkHeadTarget, m_vrIkRightArmTarget, m_vrIkLeftArmTarget)
                        : (m_riggingHeadDesktopTarget, m_riggingRightArmDesktopTarget, m_riggingLeftArmDesktopTarget),
                    out m_vrIkAvatar);
            }
            else
            {
                avatarManager.SetHalfBodyAvatar(avatarTr, hmdTransform.parent, hmdTransform, isVrMode,
                    isVrMode
                        ? (m_vrHalfBodyHeadTarget, m_vrIkRightArmTarget, m_vrIkLeftArmTarget)
                        : (m_riggingHeadDesktopTarget, m_riggingRightArmDesktopTarget, m_riggingLeftArmDesktopTarget));
            }

            if (isVrMode)
            {
                InitializeReadyPlayerMeHands();
            }

            OnAvatarChanged?.Invoke();
        }

        /// <summary>
        /// Resets the avatar position so that its feet are on the floor
        /// </summary>
        private void ResetAvatarPositionToFeetPosition()
        {
            Vector3 localPos = m_currentAvatar.transform.localPosition;
            localPos.y = 0.0f;

            m_currentAvatar.transform.localPosition = localPos;
        }

        /// <summary>
        /// Resizes the head of the camera if it's a half body avatar
        /// </summary>
        private void HandleResizingOfHalfBodies()
        {
            if (AvatarManager.IsAvatarFullBody(m_currentAvatar)) return;

            // A half body has no legs to scale, so the desktop camera is simply placed at the
            // user's height.
            m_desktopMainCamera.transform.localPosition = Vector3.up * m_userHeight;
            AvatarManager.SetHalfBodyHeadPositionAndReturnHead(m_currentAvatar.transform, hmdTransform);
        }

        /// <summary>
        /// Gets the list of transforms to destroy from the current avatar
        /// </summary>
        private List<Transform> GetTransformToDestroyFromPreviousAvatar()
        {
            List<Transform> trToRemove = new();
            // Only the first-level children of the three VR IK targets are collected.
            trToRemove.AddRange(GameObjectUtil.GetChildrenOrderedByLevel(m_vrIkHeadTarget, 1, false));
            trToRemove.AddRange(GameObjectUtil.GetChildrenOrderedByLevel(m_vrIkRightArmTarget, 1, false));
            trToRemove.AddRange(GameObjectUtil.GetChildrenOrderedByLevel(m_vrIkLeftArmTarget, 1, false));

            // As we are going to destroy our tr of the first status, we want to set their parent to null so that we do not check them anymore
            foreach (Transform tr in trToRemove)
            {
                tr.parent = null;
            }

            return trToRemove;
        }

        /// <summary>
        /// Makes sure to destroy all references of a previous avatar
        /// </summary>
        private void ClearOldReferences(GameObject oldAvatar, RootMotion.FinalIK.VRIK oldVrIk, List<Transform> trToRemove)
        {
            // We destroy our tr of the first status
            foreach (Transform tr in trToRemove)
            {
                Destroy(tr.gameObject);
            }

            if (oldAvatar) GameObjectUtil.Destroy(oldAvatar);
            if (oldVrIk) GameObjectUtil.Destroy(oldVrIk);
        }

        /// <summary>
        /// Initializes SteamVR HandOverride controllers to be used for ready Player Me Avatars
        /// </summary>
        private void InitializeReadyPlayerMeHands()
        {
            (Transform forearmL, Transform leftHandTransform) = GlobalManager.Instance.AvatarManager.GetForearmAndHand(m_vrIkAvatar, leftHand.handType);

            // After the left hand is mapped, the right hand is skipped when only the left hand is
            // configured or when the right hand is not a VSHand.
            if (leftHand is not VSHand leftVsHand)
            {
                DebugUtil.Log(LogType.Error, "[AVATAR RPM] Error while initializing leftHand. LeftHand referenced byt the VSPlayer is not a VSHand.");
                return;
            }

            VsRenderModel poser = VsRenderModel.AddSkeletonMapping(
                leftHandTransform.gameObject, forearmL.gameObject,
                m_leftRpmFallbackPoser, leftVsHand.handType);
            leftVsHand.RenderModelInstance = poser.gameObject;
            leftVsHand.ReInitializeControllerOnChange();

            if (m_initializeJustLeftHandForAvatars) return;

            (Transform forearmR, Transform rightHandTransform) = GlobalManager.Instance.AvatarManager.GetForearmAndHand(m_vrIkAvatar, rightHand.handType);

            if (rightHand is not VSHand rightVsHand)
            {
                DebugUtil.Log(LogType.Error, "[AVATAR RPM] Error while initializing rightHand. RightHand referenced byt the VSPlayer is not a VSHand.");
                return;
            }

            poser = VsRenderModel.AddSkeletonMapping(
                rightHandTransform.gameObject, forearmR.gameObject,
                m_rightRpmFallbackPoser, rightVsHand.handType);
            rightVsHand.RenderModelInstance = poser.gameObject;
            rightVsHand.ReInitializeControllerOnChange();
        }

        /// <summary>
        /// Starts the idle animation of the player/avatar
        /// </summary>
        private void StartIdleAnimation()
        {
            // Idle animation is changed only when there is an avatar, an animator and a VRIK,
            // which means a full body avatar.
            if (!m_currentAvatar || !m_avatarAnimator || !m_vrIkAvatar) return;
            AvatarManager.SetVrIkIdleAnimation(m_avatarAnimator, m_vrIkAvatar, true);
            
            /// This is intended to be a fallback to make sure the idle animation goes through on the network of your headset was not detecting correctly and not sending the message
            if (PhotonNetworkManager.IsConnectedToRoom)
            {
                PhotonNetworkManager.Instance.PhotonNetworkHelper.SendIdleState(true);
            }
        }

        /// <summary>
        /// Stops the idle animation of the player/avatar
        /// </summary>
        private void StopIdleAnimation()
        {
            if (!m_currentAvatar || !m_avatarAnimator || !m_vrIkAvatar) return;
            AvatarManager.SetVrIkIdleAnimation(m_avatarAnimator, m_vrIkAvatar, false);

            /// This is intended to be a fallback to make sure the idle animation goes through on the network of your headset was not detecting correctly and not sending the message
            if (PhotonNetworkManager.IsConnectedToRoom)
            {
                PhotonNetworkManager.Instance.PhotonNetworkHelper.SendIdleState(false);
            }
        }

        private void OnDestroy()
        {
            // The notification coroutine is stopped and all subscriptions made in Awake and
            // initialization are removed, so destroyed objects are not called.
            if (m_timingCoroutine != null)
            {
                StopCoroutine(m_timingCoroutine);
            }

            OnAfterStart -= OnAfterStartCall;
            
            ConfigurationManager configurationManager = GlobalManager.Instance.ConfigManager;
            configurationManager.OnUserConfigurationUpdated -= StartResizingCurrentAvatar;

            GlobalManager.Instance.MovementsManager.OnPhysicalModeChange -= OnUsePhysicalChange;

            /// Disconnect from a possible loading scene launch from LicenseManager (e.g. : loading scene with video in it)
            LicenseGlobalManager launcherLicense = LicenseGlobalManager.Instance;
            if (!launcherLicense)
            {
                DebugUtil.Log(LogType.Error, "[DEBUG LICENSE] No LicenseGlobalManager found");
                return;
            }

            launcherLicense.OnLoadingLicenseScene -= ClearPlayer;
        }

        /// <summary>
        /// Starts the coroutine that resizes the current avatar and calculate the correct movements.
        /// </summary>
        private void StartResizingCurrentAvatar(ConfigurationManager configurationManager=null)
        {
            // Every height or configuration change starts a new resize coroutine; nothing stops
            // the previous one, so they may overlap.
            StartCoroutine(ResizeCurrentAvatar());
        }

        #endregion

        #region PUBLIC TOOLS

        /// <summary>
        /// Resizes the current avatar and call the right methods to place correctly the camera.
        /// </summary>
        /// <returns></returns>
        public IEnumerator ResizeCurrentAvatar()
        {
            if (!m_currentAvatar) yield break;

            // Without an animator, only half body desktop avatars are adjusted; VR half bodies are
            // left alone.
            if (!m_avatarAnimator)
            {
                if (!IsVRMode())
                {
                    HandleResizingOfHalfBodies();
                }

                yield break;
            }

            AvatarManager avatarManager = GlobalManager.Instance.AvatarManager;
            // The resize may take several frames; after it, the feet are put back at height 0 and
            // the new height is sent.
            yield return avatarManager.ResizeAvatar(UserHeight, m_avatarAnimator, m_vrIkAvatar, false);
            ResetAvatarPositionToFeetPosition();

            SendUserLatestDescription();

        }

        /// <summary>
        /// Plays the desktop animation
        /// </summary>
        /// <param name="animationClip"></param>
        public void PlayDesktopAnimation(AnimationClip animationClip)
        {
            // If the clip is already playing nothing happens; this reads clip info index 0, which
            // throws when the first layer has no clip.
            if (m_avatarAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name == animationClip.name) return;

            // The animator is rebound before the VR check, so this also happens in VR.
            m_avatarAnimator.Rebind();
            
            if (IsVRMode())
            {
                Debug.LogWarning("[PLAYER] Trying to play desktop's animations while in VR. Is not possible at the moment.");
                return;
            }

            if (PhotonNetworkManager.IsConnectedToRoom)
            {
                PhotonNetworkManager.Instance.PhotonNetworkHelper.SendEmote(animationClip.name);
            }

            AnimatorOverrideController cachedAnimatorOverrideController = new AnimatorOverrideController();

            // An existing override controller is reused; otherwise a new one wraps the current
            // controller so the emote slot can be replaced.
            if (m_avatarAnimator.runtimeAnimatorController is AnimatorOverrideController animatorOverrideController)
            {
                cachedAnimatorOverrideController = animatorOverrideController;
            }
            else
            {
                cachedAnimatorOverrideController.runtimeAnimatorController = m_avatarAnimator.runtimeAnimatorController;
            }

            // The clip replaces the "Emote" slot, and the trigger then plays it.
            cachedAnimatorOverrideController[STANDARD_EMOTE_ANIMATION_TO_OVERRIDE] = animationClip;
            m_avatarAnimator.runtimeAnimatorController = cachedAnimatorOverrideController;

            m_avatarAnimator.SetTrigger(DesktopEmotesMenu.Emote);
        }

        #endregion

        #region Metrics
        
        #region Object Sended Through The Network

        [Serializable]
        public class PlayerUpdateStateMessage
        {
            public SerializableTransform SerializedHead;
            public SerializableTransform SerializedLeftHand;
            public SerializableTransform SerializedRightHand;
            public SerializableTransform SerializedBody;

            // (7 (3 pos (vect3) and 4 rot (quat)) * 4 bytes) * 4 transforms
            public static readonly int SIZE_OF = (7 * 4) * 4;

            public PlayerUpdateStateMessage()
            {

            }

            public static PlayerUpdateStateMessage Read(byte[] data, int offset, out int out_offset)
            {
                PlayerUpdateStateMessage playerUpdateState = new PlayerUpdateStateMessage();

                // Fields are read in the same order they are written: head, left hand, right hand,
                // body.
                playerUpdateState.SerializedHead =      SerializableTransform.Read(data, offset, out offset);
                playerUpdateState.SerializedLeftHand =  SerializableTransform.Read(data, offset, out offset);
                playerUpdateState.SerializedRightHand = SerializableTransform.Read(data, offset, out offset);
                playerUpdateState.SerializedBody =      SerializableTransform.Read(data, offset, out offset);

                out_offset = offset;
                return playerUpdateState;
            }

            public static int Write(PlayerUpdateStateMessage playerUpdateState, byte[] data, int offset)
            {
                int start_offset = offset;

                offset += SerializableTransform.Write(playerUpdateState.SerializedHead, data, offset);
                offset += SerializableTransform.Write(playerUpdateState.SerializedLeftHand, data, offset);
                offset += SerializableTransform.Write(playerUpdateState.SerializedRightHand, data, offset);
                offset += SerializableTransform.Write(playerUpdateState.SerializedBody, data, offset);

                return offset - start_offset;
            }

            public static object Deserialize(byte[] data)
            {
                int offset = 0;
                return Read(data, 0, out offset);
            }

            public static byte[] Serialize(object playerUpdate) //Have to cast because of delegate
            {
                PlayerUpdateStateMessage playerUpdateState = (PlayerUpdateStateMessage)playerUpdate;

                byte[] data = new byte[SIZE_OF];
                Write(playerUpdateState, data, 0);

                return data;
            }
        }

        [Serializable]
        public class PlayerDescriptionStateMessage
        {
            #region Properties
            public string UserName = "";
            public string UserCompanyName = "";

            public string AvatarUrl;

            public byte IsVr;

            public float UserHeight;
            public SerializableColor UserColor;

            /// <summary>
            /// 255 is the default state, and IsStateValid treats both 255 and 0 as not set.
            /// </summary>
            public byte UserState = 255;

            #endregion

            public const int MAX_SIZE_NAME = 50;
            /// <summary>
            /// The base buffer is 156 bytes plus the colour size; room for the content of the
            /// three strings is added to it when serializing.
            /// </summary>
            private static readonly int MAX_ARRAY_SIZE = 156 + SerializableColor.SIZE_OF;

            public PlayerDescriptionStateMessage()
            {

            }

            public static PlayerDescriptionStateMessage Read(byte[] data, int offset, out int out_offset)
            {
                Profiler.BeginSample("PlayerDescriptionStateMessageRead");

                PlayerDescriptionStateMessage playerUpdateState = new PlayerDescriptionStateMessage();

                // The read order must match Write exactly: name, company, avatar URL, VR flag,
                // height, colour, state.
                playerUpdateState.UserName = Message.ReadString(data, offset, out offset);
                playerUpdateState.UserCompanyName = Message.ReadString(data, offset, out offset);
                playerUpdateState.AvatarUrl = Message.ReadString(data, offset, out offset);
                playerUpdateState.IsVr = Message.ReadByte(data, offset, out offset);
                playerUpdateState.UserHeight = Message.ReadFloat(data, offset, out offset);
                playerUpdateState.UserColor = SerializableColor.Read(data, offset, out offset);
                playerUpdateState.UserState = Message.ReadByte(data, offset, out offset);

                out_offset = offset;

                Profiler.EndSample();

                return playerUpdateState;
            }

            public static int Write(PlayerDescriptionStateMessage playerUpdateState, byte[] data, int offset)
            {
                Profiler.BeginSample("PlayerDescriptionStateMessageWrite");

                int start_offset = offset;

                offset += Message.WriteString(playerUpdateState.UserName, data, offset);
                offset += Message.WriteString(playerUpdateState.UserCompanyName, data, offset);
                offset += Message.WriteString(playerUpdateState.AvatarUrl, data, offset);
                offset += Message.WriteByte(playerUpdateState.IsVr, data, offset);
                offset += Message.WriteFloat(playerUpdateState.UserHeight, data, offset);
                offset += SerializableColor.Write(playerUpdateState.UserColor, data, offset);
                offset += Message.WriteByte(playerUpdateState.UserState, data, offset);

                Profiler.EndSample();

                return offset - start_offset;
            }

            public static object Deserialize(byte[] data)
            {
                int offset = 0;
                return Read(data, 0, out offset);
            }

            public static byte[] Serialize(object playerUpdate) //Have to cast because of delegate
            {
                PlayerDescriptionStateMessage playerUpdateState = (PlayerDescriptionStateMessage)playerUpdate;

                // The description is written into a buffer sized for its strings and then copied
                // into an array of the exact written size.
                int stringsLength = (playerUpdateState.UserName?.Length ?? 0)
                                    + (playerUpdateState.UserCompanyName?.Length ?? 0)
                                    + (playerUpdateState.AvatarUrl?.Length ?? 0);
                byte[] buffer = new byte[MAX_ARRAY_SIZE + System.Text.Encoding.UTF8.GetMaxByteCount(stringsLength)];
                int realSize = Write(playerUpdateState, buffer, 0);

                byte[] data = new byte[realSize];
                Array.Copy(buffer, 0, data, 0, realSize);

                return data;
            }

            public static bool IsStateValid(byte value)
            {
                return value != 255 && value != 0;
            }
        }

        #endregion

        /// <summary>
        /// Builds the description of the local user
        /// </summary>
        public PlayerDescriptionStateMessage GetPlayerDescription()
        {
            return new PlayerDescriptionStateMessage
            {
                UserName = UserName,
                UserCompanyName = UserCompanyName,
                AvatarUrl = AvatarIdentifier,
                IsVr = IsVRMode() ? (byte)1 : (byte)0,
                UserColor = new SerializableColor(UserColor),
                UserHeight = UserHeight,
                UserState = (byte)AppState.GetApplicationMode()
            };
        }

        /// <summary>
        /// Builds the update of the local user's head, hands and body
        /// </summary>
        public PlayerUpdateStateMessage GetPlayerUpdateState()
        {
            Transform leftHandTr, rightHandTr, headTr;
            if (IsVRMode())
            {
                leftHandTr = VrIkLeftArmTarget;
                rightHandTr = VrIkRightArmTarget;
                // The head always comes from the main camera, which is the HMD in VR and the
                // desktop camera otherwise.
                headTr = hmdTransform;
            }
            else
            {
                leftHandTr = RiggingLeftArmDesktopTarget;
                rightHandTr = RiggingRightArmDesktopTarget;
                headTr = hmdTransform;
            }

            return new PlayerUpdateStateMessage
            {
                SerializedHead = new SerializableTransform(headTr, false),
                SerializedLeftHand = new SerializableTransform(leftHandTr, false),
                SerializedRightHand = new SerializableTransform(rightHandTr, false),
                SerializedBody = CreateBodyPosition()
            };
        }

        /// <summary>
        /// Serializes the body position, from the avatar if any or else from the player
        /// </summary>
        public SerializableTransform CreateBodyPosition()
        {
            Transform avatarTr = AvatarTransform;
            // The body uses the avatar when there is one, and the player's own transform
            // otherwise.
            return new SerializableTransform(avatarTr ? avatarTr : transform, false);
        }

        /// <summary>
        /// Builds the learning update of the local user
        /// </summary>
        public LearningPlayerStateUpdateMessage GetLearningPlayerStateUpdate()
        {
            return new LearningPlayerStateUpdateMessage { PlayerUpdateState = GetPlayerUpdateState() };
        }

        /// <summary>
        /// Builds the learning description of the local user
        /// </summary>
        public LearningPlayerDescriptionStateMessage GetLearningPlayerDescription()
        {
            return new LearningPlayerDescriptionStateMessage { PlayerDescriptionState = GetPlayerDescription() };
        }

        public void SendUserLatestDescription()
        {
            // Outside a room only the local event is raised.
            if (PhotonNetworkManager.IsConnectedToRoom)
            {
                PhotonNetworkManager photonNetworkManager = PhotonNetworkManager.Instance;
                // Informs users of our changes (like description or other emissions)
                PlayerDescriptionStateMessage playerDescriptionState = GetPlayerDescription();
                // The description is both sent as a message and stored as a user property, so
                // users who join later can also read it.
                photonNetworkManager.PhotonNetworkHelper.SendChangeOfLocalUserDescription(playerDescriptionState);
                photonNetworkManager.PhotonNetworkInstance.ChangeUserDescriptionProperty(playerDescriptionState);
            }

            // Inform the other entities about our Description update && Store it in PlayerPrefs
            OnUserDescriptionChanged?.Invoke();
        }

        /// <summary>
        /// Locks the player at the current HMD position
        /// </summary>
        public void LockAtCurrentPosition()
        {
            LockAtPosition(hmdTransform.position, 0.5f);
        }

        /// <summary>
        /// Locks the player at the given position, within the allowed radius
        /// </summary>
        public void LockAtPosition(Vector3 positionToBeLockedAt, float allowedRadius = 0.5f)
        {
            m_isFixedInSpace = true;
            m_fixedPosition = positionToBeLockedAt;
            m_currentAllowedRadiusAroundPosition = allowedRadius;
            // Locking sets the flag and stores the position before the movement manager is told,
            // so Update clamps from the next frame.
            GlobalManager.Instance.MovementsManager.LockMovement(m_isFixedInSpace);
        }

        /// <summary>
        /// Releases the position, held by calling method LockAtCurrentPosition()
        /// </summary>
        public void ReleasePosition()
        {
            // Releasing when nothing is locked does nothing.
            if (!m_isFixedInSpace) return;

            m_isFixedInSpace = false;
            GlobalManager.Instance.MovementsManager?.LockMovement(m_isFixedInSpace);
        }

        /// <summary>
        /// Brings the HMD back within the allowed radius around the locked position
        /// </summary>
        private void ResetPlanarPositionToFixedPosition()
        {
            Vector3 hmdPosition = hmdTransform.position;
            Vector3 offset = hmdPosition - m_fixedPosition;
            float allowedRadius = m_currentAllowedRadiusAroundPosition;
            // With the override, the radius is zero and height counts as well, so the HMD is
            // pulled exactly back to the point in 3D; otherwise only the horizontal distance past
            // the radius is removed.
            if (OverrideTutorialLandmarkMaxRadiusAllowedWhenFixed)
            {
                allowedRadius = 0f;
            }
            else
            {
                offset.y = 0f;
            }

            // For example, with the HMD 0.8 away horizontally and a radius of 0.5, it is moved 0.3
            // back toward the point, to the edge of the circle.
            float exceedingDistance = offset.magnitude - allowedRadius;
            if (exceedingDistance > 0f)
            {
                UserManager.SetUserHMDPositionToSpecificPosition(hmdPosition - exceedingDistance * offset.normalized);
            }
        }

        /// <summary>
        /// HMD position calculated and reused after both AC3D-based/detection OR motion-capture updates AND muevement translations and natural movements updates.
        /// Reset after before any update, bto that updates can be done in two steps.
        /// </summary>
        private Vector3 m_ghostPosition = Vector3.zero;

        /// <summary>
        /// Reset the ghost position before any update, for the modification of user position at frame occurs in two steps.
        /// </summary>
        public void StartGhostPositionAtCurrentPosition()  // GhostPosition : part of fixed rig behaviour mechanism (1/2)
        => m_ghostPosition = hmdTransform.position;
        
        public void Translate(Vector3 translation, Space relativeTo)
        {
            base.transform.Translate(translation, relativeTo);
            // The ghost position follows the rig translation so a second update in the same frame
            // starts from the translated HMD position.
            m_ghostPosition += translation;  // GhostPosition : part of fixed rig behaviour mechanism (2/2)
        }

        /// <summary>
        /// Rotates the player vertically (up and down) or horizontally (left or right).
        /// </summary>
        public void RotatePowerWallMode(Vector3 newRotation)
        {
            if (newRotation.x != 0)
            {
                // The x component turns the tracking origin horizontally; the y component tilts
                // the PowerWall view.
                m_snapTurnObject.RotateUpdateTrackingOriginTransformY(newRotation.x, rigSteamVR.transform);
            }

            if (newRotation.y != 0)
            {
                // The vertical tilt is kept within ±60 degrees; a step that would go past it is
                // ignored completely rather than clamped.
                if (m_currentXRotationPowerWall + newRotation.y > 60f ||
                    m_currentXRotationPowerWall + newRotation.y < -60f) return;
                
                m_currentXRotationPowerWall += newRotation.y;

                Transform holder = GlobalManager.Instance.PowerWallManager.PowerwallCamHolder;
                Transform container = GlobalManager.Instance.PowerWallManager.GetWindowContainer();


                // The camera holder and the window container are turned by the same negated angle,
                // so the windows stay lined up with the camera.
                float angleToSet = holder.localEulerAngles.x + newRotation.y * -1f;
                holder.localRotation = Quaternion.Euler(angleToSet, 0, 0);
                
                container.RotateAround(holder.position, holder.right, newRotation.y * -1f);
            }
        }

        /// <summary>
        /// Resets the player's vertical (up and down) rotation.
        /// </summary>
        public void ResetVerticalOrientationPowerWall()
        {
            // This clears only the holder rotation and the counter; the window container keeps its
            // rotation.
            GlobalManager.Instance.PowerWallManager.PowerwallCamHolder.localRotation = Quaternion.identity;
            m_currentXRotationPowerWall = 0f;
        }

        /// <summary>
        /// Enables the desktop hands to grab and interact with anything in the environment.
        /// </summary>
        public void EnableDesktopHands()
        {
            if (IsVRMode()) return;

            Valve.VR.InteractionSystem.Hand hand = GetFirstActiveHand();

            // GetFirstActiveHand can return null when no hand is active, and this line would then
            // throw.
            hand.enabled = true;
        }

        /// <summary>
        /// Disables the desktop hands to prevent grabbing and interacting with anything in the environment.
        /// </summary>
        public void DisableDesktopHands()
        {
            if (IsVRMode()) return;

            Valve.VR.InteractionSystem.Hand hand = GetFirstActiveHand();

            hand.enabled = false;
        }

        #endregion

        /// <summary>
        /// Camera mode of the player
        /// </summary>
        private enum CameraMode
        {
            Vr = 0,
            Desktop = 1,
        }

        /// <summary>
        /// Initialization state of the player
        /// </summary>
        private enum InitializationState
        {
            None = 0,
            CanBeInitialized = 1,
            IsInitializing = 2,
            HasInitialized = 3,
            FailedInitializing = 4,
        }
    }
}
