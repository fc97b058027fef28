/*
 * Moves the player according to the navigation holders (desktop or VR hands) that register with
 * it. Each frame, Update goes through the active holders, turns keyboard, mouse or controller
 * input into a direction and a ramped speed, and translates or rotates the player. In Realistic
 * physical mode, Update moves nothing; FixedUpdate turns the same input into an acceleration
 * pushed through the player's PhysicMovingBehaviour instead. Location areas report changes, and a
 * deferred coroutine works out which area holds the player, leaving Realistic mode when none does.
 * The update methods read the player and physics behaviour that Initialize resolves, so it must
 * run before them.
 */
using System;
using System.Collections.Generic;
using Script.General;
using Script.General.Managers;
using Script.Interaction;
using Script.Interaction.Nav;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using static Script.General.AppState;
using static Script.General.Managers.GlobalManager;
using static Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI;
using static Script.UserMovement.MoveManager.MovementMode;
using static Script.UserMovement.MoveManager.PhysicalType;
using static UnityEngine.Vector3;

namespace Script.UserMovement
{
    /// <summary>
    /// Manager registered with the GlobalManager in its constructor and driven through the Update,
    /// FixedUpdate, Initialize and Destroy overrides of VSGenericManager.
    /// </summary>
    [Serializable]
    public class MoveManager : VSGenericManager
    {
        /// <summary>
        /// Seconds a holder takes to accelerate from zero to the maximum speed; maxSpeed divided by
        /// this is the acceleration used in SetHoldersCurrentSpeed.
        /// </summary>
        [SerializeField] private float m_maxTimeToReachMaxSpeed = 2.0f;
        /// <summary>
        /// Lowest starting speed when a desktop holder begins to accelerate, so movement starts at
        /// a visible rate instead of at zero.
        /// </summary>
        [SerializeField] private float m_initialSpeedDesktop = 0.5f;
        /// <summary>
        /// Same starting floor as the desktop one, used instead when the player is in VR mode.
        /// </summary>
        [SerializeField] private float m_initialSpeedVr = 0.25f;
        /// <summary>
        /// Multiplier on ExportedSpeed for mouse-scroll movement in ProcessMouseInput.
        /// </summary>
        [SerializeField] private float m_scrollFactor = 6.0f;
        /// <summary>
        /// Extra multiplier on the scroll factor in Realistic mode; with the defaults, scroll speed
        /// becomes 6 × 20 = 120 × ExportedSpeed.
        /// </summary>
        [SerializeField] private float m_boostScrollPhysicOn = 20.0f;
        /// <summary>
        /// Multiplier on ExportedSpeed or ExportedSpeedVertical while panning with the middle mouse
        /// button.
        /// </summary>
        [SerializeField] private float m_panFactor = 2.0f;
        
        /// <summary>
        /// Source of every movement input; Initialize logs an error when it is not assigned.
        /// </summary>
        [SerializeField] private InputManager m_inputManager;
        /// <summary>
        /// Found among the player's children during Initialize if not assigned; its GameObject is
        /// turned on or off from the holders' modes.
        /// </summary>
        [SerializeField] private SnapTurn m_snapTurnManager;
        
        
        
        // Holders registration
        private readonly List<NavigationHolder> m_holders = new();
        
        // THe delta time to trigger the instant switch of physical mode
        private readonly float m_delayInstantSwitchTrigger = 0.5f;

        #region Navigation Param

        [Serializable]
        public enum MovementMode
        {
            Free,
            HorizontalNavigation,
            Teleportation,
            VerticalNavigation,
            [Obsolete]
            TeleportationAndFree,
            None,
            PowerWallRotateHead
        }

        #endregion

        /// <summary>
        /// GlobalManager passed to the constructor, which registers this manager with it.
        /// </summary>
        private readonly GlobalManager m_globalParameters;

        #region Physic Movement

        /// <summary>
        /// Backing value for MaxStepHeight; setting it through the property raises
        /// OnStepHeightChange.
        /// </summary>
        private float m_maxStepHeight = 0.4f;

        public enum PhysicalType
        {
            None, OnlyCollision, Realistic
        }

        /// <summary>
        /// Areas scanned by OnLocationAreaChangeCoroutine; InitAreaLocations subscribes to each
        /// one.
        /// </summary>
        private List<LocationArea> m_locationAreas = new();
        /// <summary>
        /// Shareable areas, scanned after the ones above, so an occupied Shareable area overrides
        /// them.
        /// </summary>
        private List<Script.Shareable.LocationArea> m_shareableLocationAreas = new();
        
        

        #endregion


        #region Public API

        private VSPlayer m_player;

        /// <summary>
        /// Current physical mode; FixedUpdate moves the player only in Realistic, and
        /// ProcessNavigationHolders only outside it.
        /// </summary>
        private PhysicalType m_physicalMode = PhysicalType.None;

        public PhysicalType PhysicalMode
        {
            get => m_physicalMode;
            // A request for Realistic is accepted only while the player is in WhiteRoom or
            // LevelDesign; anywhere else the mode stays as it was. Every other value is stored as
            // given. Whatever the outcome, the switch delay restarts and OnPhysicalModeChange
            // fires.
            set
            {
                if (value == Realistic)
                {
                    switch (m_playerLocation)
                    {
                        case PlayerLocationArea.WhiteRoom:
                        case PlayerLocationArea.LevelDesign:
                            m_physicalMode = Realistic;
                            break;
                    }
                }
                
                // Release realistic mode
                else if (value != Realistic)
                {
                    m_physicalMode = value;
                }
                // Raises m_isSwitchingPhysics for half a second, which defers the location check
                // so a mode switch is not undone at once by location handling.
                WaitSwitchingPhysics();
                OnPhysicalModeChange?.Invoke();
            }
        }

        public UnityAction OnPhysicalModeChange;

        public UnityEvent OnStepHeightChange;

        private bool m_isSwitchingPhysics;
        private System.Collections.IEnumerator m_waitSwitchingPhysicsCoroutine;

        /// <summary>
        /// Restarts the half-second window on each call. The running coroutine is stopped first,
        /// because otherwise it would clear the flag and the field before the newer window ended.
        /// </summary>
        private void WaitSwitchingPhysics()
        {
            if (m_waitSwitchingPhysicsCoroutine != null)
            {
                GlobalManager.Instance.StopCoroutine(m_waitSwitchingPhysicsCoroutine); // Important
            }
            m_waitSwitchingPhysicsCoroutine = WaitSwitchingPhysicsCoroutine();
            GlobalManager.Instance.StartCoroutine(m_waitSwitchingPhysicsCoroutine);
        }

        /// <summary>
        /// Keeps m_isSwitchingPhysics true for m_delayInstantSwitchTrigger seconds, then clears it
        /// together with the coroutine reference so the next call starts clean.
        /// </summary>
        private System.Collections.IEnumerator WaitSwitchingPhysicsCoroutine()
        {
            m_isSwitchingPhysics = true;
            yield return new WaitForSeconds(m_delayInstantSwitchTrigger);
            m_isSwitchingPhysics = false;
            m_waitSwitchingPhysicsCoroutine = null;
        }

        public float MaxStepHeight
        {
            get => m_maxStepHeight;
            set
            {
                m_maxStepHeight = value;
                OnStepHeightChange?.Invoke();
            }
        }
        
        private PhysicMovingBehaviour m_physicMovingBehaviour;
        
        /// <summary>
        /// Values used to drive the desktop avatar animator; always zero in VR mode.
        /// </summary>
        public Vector2 AnimatorInput
        {
            get
            {
                return VSPlayer.Instance.IsVRMode() ? Vector2.zero : m_animationInput;
            }
        }
        /// <summary>
        /// x holds the forward speed and y the turning speed, both written by
        /// ProcessingKeyboardInput and cleared when desktop movement input is off.
        /// </summary>
        private Vector2 m_animationInput;

        /// <summary>
        /// Set by Update and FixedUpdate respectively; IsMoving is true if either one last saw
        /// movement.
        /// </summary>
        private bool m_isMovingUpdate = false;
        private bool m_isMovingFixedUpdate = false;
        private PlayerLocationArea m_playerLocation;

        public UnityAction OnPlayerLocationChange;

        /// <summary>
        /// Return true if the player is moving, false otherwise
        /// </summary>
        public bool IsMoving => m_isMovingUpdate || m_isMovingFixedUpdate;

        /// <summary>
        /// Return the current direction of movement of the player
        /// </summary>
        /// <returns> a normalize vector containing the x and z axis </returns>
        public Vector3 GetMoveDirection()
        {
            // Reads from the PhysicMovingBehaviour found in Initialize, so this fails if called
            // before initialization.
            return m_physicMovingBehaviour.Direction;
        }

        /// <summary>
        /// Return true if the player is fixed in space, if so it will no longer be able to move
        /// </summary>
        public bool IsFixedInSpace { get; private set; }

        #endregion


        #region System methods


        public override void Update()
        {
            base.Update();
            ProcessNavigationHolders();
        }

        /// <summary>
        /// VR path: reads the hand's joystick axis, builds a camera-relative direction, computes a
        /// target speed (the vertical config speed in VerticalNavigation) and ramps the holder's
        /// current speed toward it.
        /// </summary>
        private VSHand CalculateDirAndSpeedForVr(NavigationHolder holder, out Vector3 dir, out float speed)
        {
            var selectedNavMode = holder.SelectedNavMode;
            var vrHand = holder.Hand;
            var moveInput = m_inputManager.ChooseMoveDirection.GetAxis(vrHand.handType);
            dir = ComputeDirection(vrHand, selectedNavMode, moveInput);
            var maxSpeed = ComputeSpeed(vrHand, selectedNavMode == VerticalNavigation
                ? GlobalManager.Instance.ConfigManager.ExportedSpeedVertical
                : GlobalManager.Instance.ConfigManager.ExportedSpeed, moveInput);
            SetHoldersCurrentSpeed(holder, out speed, maxSpeed);
            return vrHand;
        }

        /// <summary>
        /// Ramps holder.CurrentSpeed toward maxSpeed and writes the result back. Example in VR with
        /// maxSpeed 2 and the default 2 s ramp: acceleration is 1/s, so starting from 0 with dt
        /// 0.02 the speed is max(0.25, 0) + 0.02 = 0.27. A maxSpeed of 0 stops at once, with no
        /// deceleration.
        /// </summary>
        private void SetHoldersCurrentSpeed(NavigationHolder holder, out float speed, float maxSpeed)
        {
            if (maxSpeed == 0)
            {
                speed = 0;
            }
            else
            {
                float deltaTime = Time.deltaTime;
                if (maxSpeed >= holder.CurrentSpeed)
                {
                    // Acceleration per second; reaching maxSpeed from zero takes
                    // m_maxTimeToReachMaxSpeed seconds.
                    float deltaSpeed = maxSpeed / (m_maxTimeToReachMaxSpeed);
                    float initSpeed = VSPlayer.Instance.IsVRMode() ? m_initialSpeedVr : m_initialSpeedDesktop;
                    // The current speed is raised to at least the initial speed, then the frame's
                    // increment is added, capped at maxSpeed.
                    speed = Mathf.Min(maxSpeed, Mathf.Max(initSpeed, holder.CurrentSpeed) + deltaSpeed * deltaTime);
                }
                else
                {
                    // Deceleration is based on the holder's InitialSpeedWhenDecelerating, not on
                    // maxSpeed, and never drops below the new lower target.
                    float deltaSpeed = holder.InitialSpeedWhenDecelerating / (m_maxTimeToReachMaxSpeed);
                    speed = Mathf.Max(maxSpeed, holder.CurrentSpeed - deltaSpeed * deltaTime);
                }
            }

            holder.CurrentSpeed = speed;
        }

        /// <summary>
        /// Non-physical movement, run every frame. In Realistic mode it returns at once and leaves
        /// m_isMovingUpdate unchanged, since FixedUpdate handles movement there.
        /// </summary>
        private void ProcessNavigationHolders()
        {
            // No move if physic only movement
            if (PhysicalMode == Realistic)
            {
                return;
            }

            if (m_holders.IsNullOrEmpty())
            {
                m_isMovingUpdate = false;
                return;
            }
            if (!m_player.IsInitialized)
                return;
            var moved = false;

            foreach (var holder in m_holders)
            {
                // Skips destroyed holders (Unity null) and inactive ones.
                if (!holder || !holder.gameObject.activeInHierarchy)
                    continue;
                
                Vector3 dir = zero;
                float speed = 0;
                VSHand associatedHand;
                bool isDesktopHolder = false;
                // Desktop holders go through keyboard and mouse processing; any other holder is
                // treated as a VR hand.
                switch (holder)
                {
                    // DESKTOP
                    case DesktopNavigationHolder desktopHolder:
                        associatedHand = CalculateDirAndSpeedForDesktop(desktopHolder, out dir, out speed);
                        isDesktopHolder = true;
                        break;

                    // VR
                    default:
                        associatedHand = CalculateDirAndSpeedForVr(holder, out dir, out speed);
                        break;
                }
                if (associatedHand)
                {
                    var hasMoved = dir.magnitude > 0;
                    if (hasMoved)
                    {
                        // Speeds above the base ExportedSpeed count as sprinting, and the hand's
                        // UI raycast is turned off during a sprint.
                        var hasToSprint = speed > GlobalManager.Instance.ConfigManager.ExportedSpeed;
                        var uiRay = associatedHand ? associatedHand.ActiveRaycastForUI : null;
                        if (uiRay != null)
                        {
                            uiRay.enabled = !hasToSprint;
                        }
                    }
                    moved = moved || hasMoved;

                    // Displacement for this frame; for example dir (0,0,1), speed 2 and dt 0.016
                    // move the player 0.032 units forward.
                    Vector3 movement = dir * (speed * Time.deltaTime);

                    // Up / Down with keyboard arrows key
                    if (isDesktopHolder && InputManager.MoveInputActivated)
                    {
                        float keyUpDown = m_inputManager.DesktopVerticalInput 
                                            * GlobalManager.Instance.ConfigManager.ExportedSpeedVertical 
                                            * Time.deltaTime;
                        movement += up * (m_inputManager.IsSprinting ? GlobalManager.Instance.ConfigManager.SprintMultiplier * keyUpDown : keyUpDown);
                    }
                    
                    // Powerwall mode direction manipulation
                    if (InputManager.IsPowerWallMode())
                    {
                        // With a gamepad in power wall mode, the holder both translates and
                        // rotates the player, the rotation being the gamepad increment scaled by
                        // the power wall flystick rotation speed.
                        if(InputManager.Instance.IsGamepadConnected)
                        {
                            // Translation (gamepad)
                            m_player.Translate(movement, Space.World);
                            // Rotation
                            var increment = GlobalManager.Instance.PowerWallManager.FlystickRotationSpeed * 
                                            (Vector2)m_inputManager.RotationIncrement;
                            m_player.RotatePowerWallMode(
                                increment
                                * Time.deltaTime);
                        }
                        else if(InputManager.IsFlystickMapsToRotationPowerWall())
                        {
                            // Rotation (flystick)
                            var rotationIncrement = m_inputManager.ChooseRotateDirection.GetAxis(associatedHand.handType);
                            // When the flystick is mapped to rotation, its rotate axis turns the
                            // player and the computed translation is dropped for this frame.
                            m_player.RotatePowerWallMode(rotationIncrement * Time.deltaTime);
                        }
                        else
                        {
                            // Translation (flystick)
                            m_player.Translate(movement, Space.World);
                        }
                    }
                    else
                    {
                        // Translation
                        m_player.Translate(movement, Space.World);
                    }
                }
            }
            
            // Holds true if any active holder produced a non-zero direction this frame.
            m_isMovingUpdate = moved;

        }

        /// <summary>
        /// Recomputes snap-turn permission per hand: a hand may snap turn only while its holder is
        /// in VerticalNavigation or None, because the other modes use its axis to move. The
        /// SnapTurn object stays active while either hand may snap turn.
        /// </summary>
        private void SetSnapTurnStateIfNecessary()
        {
            foreach (var holder in m_holders)
            {
                if (holder.Hand == VSPlayer.Instance.leftHand)
                {
                    m_snapTurnManager.canUseLeftHand = holder.SelectedNavMode == VerticalNavigation || holder.SelectedNavMode == MovementMode.None;
                }
                if (holder.Hand == VSPlayer.Instance.rightHand)
                {
                    m_snapTurnManager.canUseRightHand = holder.SelectedNavMode == VerticalNavigation || holder.SelectedNavMode == MovementMode.None;
                }
            }
            m_snapTurnManager.gameObject.SetActive(m_snapTurnManager.canUseLeftHand || m_snapTurnManager.canUseRightHand);
        }

        private void SetSnapTurnStateIfNecessary(Hand hand, MovementMode selectedMode)
        {
            if(!m_snapTurnManager || !m_snapTurnManager.snapLeftAction.activeBinding || !m_snapTurnManager.snapRightAction.activeBinding)
                return;
            var handType = hand.handType;
            SteamVR_Input_Sources activeDevice;
            try
            {
                activeDevice = handType == SteamVR_Input_Sources.LeftHand ? m_snapTurnManager.snapLeftAction.GetActiveDevice(SteamVR_Input_Sources.Any) : m_snapTurnManager.snapRightAction.GetActiveDevice(SteamVR_Input_Sources.Any);
            }
            catch (Exception)
            {
                Debug.Log($"MoveManager :: No active device found for left hand snapTurn");
                return;
            }
            
            switch (selectedMode)
            {
                case Free:
                case HorizontalNavigation:
                    if (handType == activeDevice)
                        m_snapTurnManager.gameObject.SetActive(false);
                    break;
                case Teleportation:
                    if (handType == activeDevice)
                        m_snapTurnManager.gameObject.SetActive(false);
                    break;
                case VerticalNavigation:
                    if (handType == activeDevice)
                        m_snapTurnManager.gameObject.SetActive(true);
                    break;
                case MovementMode.None:
                    if (handType == activeDevice)
                        m_snapTurnManager.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Keeps s_allowedTeleportSources in step with one hand's mode. Head means no hand may
        /// teleport, Any means both, and LeftHand or RightHand means that hand alone. Example: from
        /// Head, the left hand picking Teleportation gives LeftHand; the right then picking it
        /// gives Any; the left leaving it gives RightHand; the right leaving it gives Head.
        /// </summary>
        private void SetTeleportStateIfNecessary(Hand hand, MovementMode selectedMode)
        {
            // if we want to use teleport..
            if (selectedMode == Teleportation)
            {
                // .. and not allowed yet
                if (s_allowedTeleportSources == hand.otherHand.handType)
                {
                    // allow this hand to teleport
                    s_allowedTeleportSources = SteamVR_Input_Sources.Any;
                }

                // .. and both hands are already allowed to
                if (s_allowedTeleportSources == SteamVR_Input_Sources.Head)
                {
                    // only allow this hand to teleport and disable the other
                    s_allowedTeleportSources = hand.handType;
                }
            }
            else
            {
                // Leaving teleportation while both hands had it leaves only the other hand;
                // leaving it while only this hand had it leaves no hand.
                if (s_allowedTeleportSources == SteamVR_Input_Sources.Any)
                {
                    s_allowedTeleportSources = hand.otherHand.handType;
                }
                else if (s_allowedTeleportSources == (hand.handType))
                {
                    s_allowedTeleportSources = SteamVR_Input_Sources.Head;
                }
            }
        }

        /// <summary>
        /// Shared across instances; starts at Head, meaning no hand may teleport until one selects
        /// Teleportation.
        /// </summary>
        public static SteamVR_Input_Sources s_allowedTeleportSources = SteamVR_Input_Sources.Head;

        /// <summary>
        /// VR path used by FixedUpdate: computes direction and an unramped target speed from the
        /// hand's axis, always based on ExportedSpeed. As in Update, the UI raycast is turned off
        /// while sprinting.
        /// </summary>
        private Vector3 ComputeDirectionAndSpeed(VSHand hand, MovementMode selectedNavMode, out float speed)
        {
            var moveInput = m_inputManager.ChooseMoveDirection.GetAxis(hand.handType);
            var dir = ComputeDirection(hand, selectedNavMode, moveInput);
            speed = ComputeSpeed(hand, GlobalManager.Instance.ConfigManager.ExportedSpeed, moveInput);
            
            if(dir.magnitude > 0) {
                var hasToSprint = speed > GlobalManager.Instance.ConfigManager.ExportedSpeed;
                var uiRay = hand.ActiveRaycastForUI;
                if (uiRay) {
                    uiRay.enabled = !hasToSprint;
                }
            }
            return dir;
        }

        /// <summary>
        /// Physical movement, run only in Realistic mode when holders and a PhysicMovingBehaviour
        /// exist; in any other case it clears m_isMovingFixedUpdate.
        /// </summary>
        public override void FixedUpdate() {
            if (m_holders.IsNullOrEmpty() || !m_physicMovingBehaviour || PhysicalMode != Realistic)
            {
                m_isMovingFixedUpdate = false;
                return;
            }

            if (!m_player.IsInitialized)
                return;

            // Desktop

            var moved = false;
            
            foreach (var holder in m_holders)
            {
                var navMode = holder.SelectedNavMode;
                // Vertical, None and Teleportation modes push no force in physical mode.
                if(navMode == VerticalNavigation || navMode == MovementMode.None || navMode == Teleportation)
                    continue; // no movements for these navigation modes

                Vector3 movement;
                var speed = 0f;
                var hand = (VSHand)null;
                switch (holder)
                {
                    // DESKTOP
                    case DesktopNavigationHolder desktopHolder:
                        // In Realistic mode the desktop direction is the raw input, so the physics
                        // behaviour receives the unprocessed axes together with the ramped speed.
                        hand = CalculateDirAndSpeedForDesktop(desktopHolder, out movement, out speed);
                        break;
                    // VR
                    default:
                        hand = holder.Hand;
                        movement = ComputeDirectionAndSpeed(hand, holder.SelectedNavMode, out speed);
                        break;
                }
                
                if (hand)
                {
                    // The physics behaviour turns the direction and speed into an acceleration;
                    // only a non-zero result is applied as a force.
                    var acc = m_physicMovingBehaviour.GetPhysicalMoveAcceleration(movement, speed);

                    // With the flystick mapped to rotation in power wall mode, rotation takes the
                    // place of the force, while moved still reflects the computed acceleration.
                    if (InputManager.IsPowerWallMode() && InputManager.IsFlystickMapsToRotationPowerWall())
                    {
                        // Rotation
                        var rotationIncrement = m_inputManager.ChooseRotateDirection.GetAxis(hand.handType);
                        m_player.RotatePowerWallMode(rotationIncrement * Time.fixedDeltaTime);
                    }
                    else if (acc.magnitude > 0)
                    {
                        m_physicMovingBehaviour.AddForceToRigidbody(acc);
                    }
                    moved |= acc.magnitude > 0;
                }
            }
                
            m_isMovingFixedUpdate = moved;
            
        }

        /// <summary>
        /// Returns a unit direction, or zero when movement is blocked. Outside power wall mode, the
        /// move axis needs an active binding and a mode other than None, and when a MoveNow action
        /// is bound it must be held. Power wall mode skips both checks.
        /// </summary>
        private Vector3 ComputeDirection(Hand hand, MovementMode selectedNavMode, Vector2 input)
        {
            if (!InputManager.IsPowerWallMode() && (!m_inputManager.ChooseMoveDirection.activeBinding ||
                                                    selectedNavMode == MovementMode.None))
                return zero;
            
            if (!InputManager.IsPowerWallMode() && m_inputManager.MoveNow.activeBinding &&
                !m_inputManager.MoveNow.GetState(hand.handType))
                return zero;

            // In Realistic mode the raw axes are returned as (x, y, 0) without camera projection
            // or normalization, for the physics behaviour to read.
            if (PhysicalMode == Realistic && selectedNavMode != VerticalNavigation)
            {
                return input;
            }
            
            var moveDirection = default(Vector3);
            
            var camT = m_player.GetCurrentCameraTransform();
            // Camera-relative move; it is normalized below so only the direction is kept, while
            // ComputeSpeed uses the input magnitude.
            var movement = (input.x * camT.right + input.y * camT.forward);
            
            var dir = movement.normalized;

            // Any mode without a case, such as Teleportation or PowerWallRotateHead, leaves the
            // direction at zero.
            switch (selectedNavMode)
            {
                case Free:
                    moveDirection = dir;
                    break;
                case HorizontalNavigation:
                    dir.y = 0;
                    moveDirection = dir;
                    break;
                case VerticalNavigation:
                    // Vertical mode reacts only when the stick is mostly forward or back: input
                    // (0.2, -0.7) gives (0, -1, 0), while (0.8, 0.3) gives zero.
                    if (!(Mathf.Abs(input.x) > Mathf.Abs(input.y)))
                    {
                        moveDirection = new Vector3(0, input.y, 0);
                    }

                    break;
            }

            return moveDirection.normalized;
        }

        /// <summary>
        /// Target speed is baseSpeed × stick magnitude, times SprintMultiplier when sprinting.
        /// Example: base 2 and input (0.3, 0.4) give 2 × 0.5 = 1. Sprint comes from a pinch grab on
        /// the hand, or from the gamepad sprint state in power wall mode with a gamepad connected.
        /// </summary>
        private static float ComputeSpeed(VSHand hand, float baseSpeed, Vector2 input)
        {
            bool sprint;
            if (InputManager.IsPowerWallMode())
            {
                // In powerwall, allow the mode gamepad tandem if button is pressed
                if (InputManager.Instance.IsGamepadConnected)
                {
                    sprint = InputManager.Instance.IsSprinting;
                }
                else
                {
                    sprint = hand.GetBestGrabbingType(GrabTypes.Pinch) == GrabTypes.Pinch;
                }
            }
            else
            {
                sprint = hand.GetBestGrabbingType(GrabTypes.Pinch) ==
                         GrabTypes.Pinch;
            }

            if (!sprint)
            {
                // use the input vectors magnitude for speed, and keep direction vector normalized
                return baseSpeed * input.magnitude;
            }
            return baseSpeed * input.magnitude * GlobalManager.Instance.ConfigManager.SprintMultiplier;
        }

        #endregion


        #region Initialisation

        /// <summary>
        /// Registers with the given GlobalManager as soon as it is built.
        /// </summary>
        public MoveManager(GlobalManager instance)
        {
            m_globalParameters = instance;
            m_globalParameters.Register(this);
        }

        /// <summary>
        /// Resolves the player, its PhysicMovingBehaviour and, if unset, a SnapTurn among its
        /// children (inactive ones included), then subscribes to area, location and
        /// navigation-change events that Destroy later removes. A missing InputManager is logged
        /// but does not stop initialization.
        /// </summary>
        public override void Initialize()
        {
            if (!m_inputManager)
            {
                Debug.LogError("[MoveManager] No InputManager has been set.");
            }

            // Turns on the movement action set for every input source.
            m_inputManager?.Movements?.Activate(SteamVR_Input_Sources.Any);
            
            m_player = VSPlayer.Instance;
            
            m_physicMovingBehaviour = m_player.GetComponent<PhysicMovingBehaviour>();
            if(!m_snapTurnManager)
                m_snapTurnManager = m_player.GetComponentInChildren<SnapTurn>(true);

            InitAreaLocations();
            
            OnPlayerLocationChange += OnPlayerEnterNewLocation;
            var configManager = GlobalManager.Instance.ConfigManager;
            configManager.OnNavigationChange += OnNavigationChange;
            Initialized = true;
        }

        /// <summary>
        /// On a navigation-settings change, updates the teleport permission for each active holder,
        /// then the snap-turn state for all holders.
        /// </summary>
        private void OnNavigationChange()
        {
            foreach (var h in m_holders)
            {
                if(!h || !h.gameObject.activeInHierarchy)
                    continue;
                SetTeleportStateIfNecessary(h.Hand, h.SelectedNavMode);
            }
            
            SetSnapTurnStateIfNecessary();
        }

        #endregion

        /// <summary>
        /// Leaves Realistic mode once the player is in no area. This goes through the PhysicalMode
        /// setter, so the switch delay and OnPhysicalModeChange follow.
        /// </summary>
        private void OnPlayerEnterNewLocation()
        {
            if (PhysicalMode == Realistic && m_playerLocation == PlayerLocationArea.NoWhere)
            {
                PhysicalMode = PhysicalType.None;
            }
        }

        /// <summary>
        /// Duplicate registrations are ignored; each new holder triggers a snap-turn recomputation.
        /// RemoveHolder does not recompute, so that state updates on the next registration or
        /// navigation change.
        /// </summary>
        public void RegisterHolder(NavigationHolder holder)
        {
            if (m_holders.Contains(holder))
            {
                return;
            }
            m_holders.Add(holder); 
            SetSnapTurnStateIfNecessary();
        }

        public void RemoveHolder(NavigationHolder holder)
        {
            m_holders.Remove(holder);
        }

        /// <summary>
        /// Calculate the movements directions and speed for Desktop user (depends on the current mouse and keyboard settings)
        /// </summary>
        /// <param name="holder">The holder used for navigation</param>
        /// <param name="dir">Output the unit vector dir</param>
        /// <param name="speed">Ouput the speed</param>
        /// <returns>The associated vrHand, null otherwise</returns>
        private VSHand CalculateDirAndSpeedForDesktop(DesktopNavigationHolder holder, out Vector3 dir, out float speed)
        {
            // Desktop path: merges keyboard movement with middle-button pan or scroll movement,
            // then turns the third-person avatar toward the movement when in the cam-frame mode.
            // When movement input is off, everything is zeroed, including the animator input.
            var selectedNavMode = holder.SelectedNavMode;
            var vrHand = holder.Hand;
            if (!InputManager.MoveInputActivated)
            {
                m_animationInput = Vector2.zero;
                dir = zero;
                speed = 0;
                return vrHand;
            }

            // Mouse Panorex scanning 
            Vector3 movementMouse = zero; 
            float speedMouse = 0;
            // Mouse movement is ignored in the panoramic view application state.
            if (InputManager.MouseMoveInputActivated && GetApplicationMode() != PossibleStates.PANORAMIC_VIEW_MODE)
            {
                ProcessMouseInput(selectedNavMode, out movementMouse, out speedMouse);
            }

            // Desktop position/velocity/animation processing
            ProcessingKeyboardInput(holder, out dir, out speed, selectedNavMode);

            // Combination of movements (MUST ALWAYS COMES AFTER PROCESSING KEYBOARD INPUT)
            dir = ( dir * speed + movementMouse * speedMouse ).normalized;
            speed = Mathf.Max(speed, speedMouse);

            // Rotate FP controller to direction if third person mode
            if (VSPlayer.Instance.DesktopFallbackController.PlayerMode ==
                VSFallBackCameraController.DesktopPlayerMode.ThirdPersonCamFrame)
            {
                if ((dir * speed).magnitude > 0)
                {
                    VSPlayer.Instance.DesktopFallbackController.RotateAvatarMappedOnThirdViewCam();
                }
            }
            
            return vrHand;
        }

        /// <summary>
        /// Builds the keyboard direction, then ramps a target speed from the planar and vertical
        /// keys together, so up/down alone still produces speed. It also fills the animator input:
        /// forward key × speed for x and side key × speed for y.
        /// </summary>
        private void ProcessingKeyboardInput(DesktopNavigationHolder holder, out Vector3 dir, out float speed,
            MovementMode selectedNavMode)
        {
            var controllerInput = m_inputManager.DesktopPlanarInput;
            dir = ComputeDesktopDirection(selectedNavMode, controllerInput);

            var controllerInputDV = 
                new Vector3(controllerInput.x , 
                    m_inputManager.DesktopVerticalInput,
                    controllerInput.y);
            var vel = ComputeDesktopSpeed(selectedNavMode == VerticalNavigation
                ? GlobalManager.Instance.ConfigManager.ExportedSpeedVertical
                : GlobalManager.Instance.ConfigManager.ExportedSpeed, controllerInputDV);
            SetHoldersCurrentSpeed(holder, out speed, vel);

            // Animation || = Linear velocity for avatar animation, or FP rotation for avatar/FP rotation
            var linearVel = speed * m_inputManager.DesktopPlanarInput.y;
            var rotationVel = speed * m_inputManager.DesktopPlanarInput.x;
            m_animationInput.x = linearVel;

           
            // In the avatar-frame third-person mode, the side keys turn the avatar rather than
            // strafing. The × 60 turns the per-second rate into a per-frame amount at 60 fps, and
            // the animator's turn value is cleared.
            if (m_player.DesktopFallbackController.PlayerMode ==
                VSFallBackCameraController.DesktopPlayerMode.ThirdPersonAvatarFrame)
            {
                m_player.DesktopFallbackController.RotateAvatar3rdPersonAvatarFrame(
                    rotationVel * Time.deltaTime * 60);
                m_animationInput.y = 0;
            }
            else
            {
                m_animationInput.y = rotationVel;
            }
        }

        /// <summary>
        /// Mouse movement: middle-button pan, locked to its larger axis, plus scroll, which moves
        /// along the view. In third person with sprint held, scroll zooms the camera instead.
        /// Player modes other than FirstPerson and ThirdPersonAvatarFrame throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void ProcessMouseInput(MovementMode selectedNavMode, out Vector3 dirMouse, out float speedMouse)
        {
            var panMouse = m_inputManager.MiddleButtonHold;
            var yMouse = panMouse ? m_inputManager.PanMovement.y : 0;
            var xMouse = panMouse ? m_inputManager.PanMovement.x : 0;
            // Only the larger pan axis is kept: pan (0.3, -0.5) keeps y = -0.5 and clears x. Ties,
            // including no pan at all, keep y.
            var bMouse = Mathf.Abs(xMouse) > Mathf.Abs(yMouse);
            if (bMouse)
            {
                yMouse = 0;
            }
            else xMouse = 0;

            var zoomCam = m_player.DesktopFallbackController.ThirdPersonEnabled && m_inputManager.IsSprinting;
            var zMouse = zoomCam ? 0 : m_inputManager.ScrollMovement.y * Time.deltaTime * 60;
            if (zoomCam)
            {
                m_player.DesktopFallbackController.ThirdPersonCamMove(m_inputManager.ScrollMovement.y * Time.deltaTime);
            }

            dirMouse = zero;

            Transform cam;
            Vector3 movementMouse;
            switch (m_player.DesktopFallbackController.PlayerMode)
            {
                case VSFallBackCameraController.DesktopPlayerMode.FirstPerson:
                    cam = m_player.GetCurrentCameraTransform();
                    movementMouse = xMouse * cam.right + zMouse * cam.forward;
                    break;
                case VSFallBackCameraController.DesktopPlayerMode.ThirdPersonAvatarFrame:
                    cam = m_player.hmdTransform;
                    movementMouse = xMouse * cam.right + zMouse * cam.forward;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (selectedNavMode == HorizontalNavigation)
            {
                movementMouse.y = 0;
            }

            // In Realistic mode the direction is the raw pan-x and scroll axes, in the same (x, y,
            // 0) form the physics path expects; otherwise it is the camera-relative move plus
            // vertical pan.
            dirMouse = m_physicalMode == Realistic
                ? new Vector3(xMouse, zMouse, 0).normalized
                : (movementMouse + yMouse * up).normalized;

            // Computation of the walking speed
            var cVelMouse = panMouse
                ? m_panFactor * (bMouse ? GlobalManager.Instance.ConfigManager.ExportedSpeed : GlobalManager.Instance.ConfigManager.ExportedSpeedVertical)
                : (m_physicalMode == Realistic
                    ? m_scrollFactor * m_boostScrollPhysicOn
                    : m_scrollFactor) * GlobalManager.Instance.ConfigManager.ExportedSpeed;
            // Horizontal pan uses ExportedSpeed and vertical pan ExportedSpeedVertical, both ×
            // m_panFactor. Scroll uses m_scrollFactor × ExportedSpeed, boosted in Realistic mode.
            // A zero direction gives zero speed.
            speedMouse = dirMouse.magnitude * cVelMouse;
        }

        /// <summary>
        /// Keyboard counterpart of ComputeDirection, picking the reference transform from the
        /// desktop player mode. In the avatar-frame mode only the forward key moves, since the side
        /// key turns the avatar. Realistic mode returns the raw input unnormalized.
        /// </summary>
        private Vector3 ComputeDesktopDirection(MovementMode selectedNavMode, Vector2 controllerInput)
        {
            var moveDirection = default(Vector3);

            Transform usedTransform;
            Vector3 movement;
            switch (m_player.DesktopFallbackController.PlayerMode)
            {
                case VSFallBackCameraController.DesktopPlayerMode.FirstPerson:
                default:
                    usedTransform = m_player.GetCurrentCameraTransform();
                    movement = controllerInput.x * usedTransform.right + controllerInput.y * usedTransform.forward;
                    break;
                case VSFallBackCameraController.DesktopPlayerMode.ThirdPersonAvatarFrame:
                    usedTransform = m_player.hmdTransform;
                    movement = controllerInput.y * usedTransform.forward;
                    break;
                case VSFallBackCameraController.DesktopPlayerMode.ThirdPersonCamFrame:
                    usedTransform = m_player.hmdTransform;
                    movement = controllerInput.x * usedTransform.right + controllerInput.y * usedTransform.forward;
                    break;
            }

            var dir = movement.normalized;
            if (m_physicalMode == Realistic)
            {
                moveDirection = controllerInput;
                return moveDirection;
            }

            switch (selectedNavMode)
            {
                case Free:
                    moveDirection = dir;
                    break;
                case HorizontalNavigation:
                    dir.y = 0;
                    moveDirection = dir;
                    break;
                // Same dominance rule as the VR vertical mode: the forward/back key must be at
                // least as strong as the side key.
                case VerticalNavigation:
                    if (!(Mathf.Abs(controllerInput.x) > Mathf.Abs(controllerInput.y)))
                    {
                        moveDirection = new Vector3(0, controllerInput.y, 0);
                    }

                    break;
            }

            // Let the scrolling manage the speed
            return moveDirection.normalized;
        }

        public void LockMovement(bool state)
        {
            IsFixedInSpace = state;
        }

        /// <summary>
        /// Speed is the magnitude of the combined planar and vertical keys, so pressing forward and
        /// up together gives √2 ≈ 1.41 × baseSpeed, times SprintMultiplier when sprinting.
        /// </summary>
        private float ComputeDesktopSpeed(float baseSpeed, Vector3 vector3)
        {
            var sprint = m_inputManager.IsSprinting;
            if (!sprint)
            {
                return baseSpeed * vector3.magnitude;
            }
            
            return baseSpeed * vector3.magnitude * GlobalManager.Instance.ConfigManager.SprintMultiplier;
        }

        public void RegisterAreaLocation(LocationArea area)
        {
            m_locationAreas.Add(area);
            // Runs the subscription pass again over all areas, including those already registered.
            InitAreaLocations();
        }

        /// <summary>An area of the Shareable namespace: followed like the others, its Id has the same values.</summary>
        public void RegisterAreaLocation(Script.Shareable.LocationArea area)
        {
            m_shareableLocationAreas.Add(area);
            area.OnLocationAreaChange += OnLocationAreaChange;
        }

        /// <summary>
        /// Subscribes an area only while its change delegate is null or has a null Target. Once
        /// this manager has subscribed, the Target is this manager, so running the pass again does
        /// not add a second subscription.
        /// </summary>
        private void InitAreaLocations()
        {
            foreach (var locationArea in m_locationAreas)
            {
                if (locationArea.OnLocationAreaChange == null || 
                    locationArea.OnLocationAreaChange.Target == null)
                    locationArea.OnLocationAreaChange += OnLocationAreaChange;
            }
        }

        private System.Collections.IEnumerator m_locationAreaChangeCoroutine;

        /// <summary>
        /// Each change restarts the evaluation coroutine, so a burst of enter and exit events is
        /// resolved once with the final state.
        /// </summary>
        private void OnLocationAreaChange()
        {
            if(m_locationAreaChangeCoroutine != null)
            {
                GlobalManager.Instance.StopCoroutine(m_locationAreaChangeCoroutine);
            }
            m_locationAreaChangeCoroutine = OnLocationAreaChangeCoroutine();
            if(m_locationAreaChangeCoroutine != null)
                GlobalManager.Instance.StartCoroutine(m_locationAreaChangeCoroutine);
        }

        /// <summary>
        /// Waits out any physics-switch window, then takes the last occupied area in list order,
        /// Shareable areas last, or NoWhere if none is occupied. OnPlayerLocationChange fires only
        /// when the result differs from the stored location.
        /// </summary>
        private System.Collections.IEnumerator OnLocationAreaChangeCoroutine()
        {
            while (m_isSwitchingPhysics)
            {
                yield return null;
            }
            var currentLocation = PlayerLocationArea.NoWhere;
            foreach (var locationArea in m_locationAreas)
            {
                if (locationArea.IsInside)
                    currentLocation = locationArea.Id;
            }
            // The Shareable areas are read after the others, in their own registration order.
            foreach (var locationArea in m_shareableLocationAreas)
            {
                if (locationArea.IsInside)
                    currentLocation = (PlayerLocationArea)locationArea.Id;
            }
            
            if (currentLocation != m_playerLocation)
            {
                m_playerLocation = currentLocation;
                OnPlayerLocationChange?.Invoke();
            }

            m_locationAreaChangeCoroutine = null;
        }

        #region Gestion destruction

        /// <summary>
        /// Undoes every subscription made in Initialize and in area registration.
        /// </summary>
        public override void Destroy()
        {
            foreach (var locationArea in m_locationAreas)
            {
                locationArea.OnLocationAreaChange -= OnLocationAreaChange;
            }
            foreach (var locationArea in m_shareableLocationAreas)
                locationArea.OnLocationAreaChange -= OnLocationAreaChange;
            OnPlayerLocationChange -= OnPlayerEnterNewLocation;
            var configManager = GlobalManager.Instance.ConfigManager;
            configManager.OnNavigationChange -= OnNavigationChange;
        }

        #endregion
    }
}
