/*
 * Collects desktop, gamepad, SteamVR and powerwall flystick input in one scene-wide component and
 * exposes it as static key events, per-frame movement values and mouse-style button queries.
 * Update polls legacy keyboard shortcuts and movement, advances action-driven camera rotation and
 * keeps the virtual cursor on screen. While powerwall mode is on, it also turns the simulated
 * glasses and flystick increments into transforms and SteamVR action states. Input System
 * callbacks (the On* and Set* methods taking a CallbackContext) write the fields that Update and
 * the getters read, so they must be bound to this instance's actions. Static flags gate each
 * desktop input family, and a private nested class holds powerwall state shared through one static
 * instance.
 */
using System;
using System.Collections.Generic;
using Script.General;
using Script.General.Managers;
using Script.UserMovement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.UI;
using UnityEngine.Events;
using Valve.VR;
using VS.Interaction;
using Valve.VR.InteractionSystem;


namespace Script
{
    /// <summary>
    /// Meant to exist once per scene: Awake destroys the GameObject of any later copy. Static
    /// methods reach the live component through _instance, which the Instance getter fills and
    /// Awake reads first thing.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        ///     Bool which define if we want to use the old input manager system, defined by keys binding on keyboard
        ///     or the new system use the Input Action from unity
        /// </summary>
        [SerializeField] private bool m_useOldSystem;

        /// <summary>Mouse button indices as GetMouseButton* takes them.</summary>
        public enum VsMouseButton { Left, Right, Middle }

        /// <summary>
        /// Parameterless signature shared by the static key events; handlers get no key data, which
        /// is why each key has its own event.
        /// </summary>
        public delegate void InputEvent();

        public delegate void Test(KeyCode key);

        /// <summary>
        /// The serialized m_controllerType uses the first member unless changed in the inspector.
        /// </summary>
        public enum ControllerTypes
        {
            ControllerWithPressureSensor = 0,
            ControllerWithoutPressureSensor = 1,
        }

        /// <summary>
        /// Explicit numbers keep each member's integer value fixed even if members are reordered;
        /// SetVrControllerType picks the member from a name string.
        /// </summary>
        public enum VrControllerType
        {
            ValveIndex = 0,
            VivePro = 1,
            Quest = 2,
            PowerWall = 3,
        }

        /// <summary>
        /// Raised from Update on the frame the matching key goes down, and only while shortcuts are
        /// activated. Being static, subscriptions outlive this component, and ClearKeyBoardInput
        /// drops them all at once.
        /// </summary>
        public static event InputEvent OnKeyPIsDown;
        public static event InputEvent OnKeyHIsDown;
        public static event InputEvent OnKeyXIsDown;
        public static event InputEvent OnKeyYIsDown;
        public static event InputEvent OnKeyZIsDown;
        public static event InputEvent OnKeyTIsDown;
        public static event InputEvent OnKeyEscapeIsDown;
        public static event InputEvent OnKeyF6IsDown;
        public static event InputEvent OnKeyIIsDown;

        /// <summary>
        /// Filled once in Awake by AddAllActionToList with only the assigned boolean actions, in a
        /// fixed order; nothing here removes entries.
        /// </summary>
        public List<ISteamVR_Action_In_Source> AllActions { get; private set; } = new List<ISteamVR_Action_In_Source>();

        /// <summary>
        /// Invoked at the end of every SetVrControllerType call, even when the resulting type is
        /// the same as before.
        /// </summary>
        public UnityEvent OnControllerChanged;

        /// <summary>
        /// Awake overwrites Movements and ObjectsInteractions with the sets of Teleport and Cancel,
        /// so inspector values for those two are replaced; WhiteRoomInteractions keeps its assigned
        /// value.
        /// </summary>
        public SteamVR_ActionSet Movements;
        public SteamVR_ActionSet ObjectsInteractions; //actions set For the cancel/validate/... inputs
        public SteamVR_ActionSet WhiteRoomInteractions; //actions set For the white room (and later the PointCloud Room) inputs

        /// <summary>
        /// Assigned in the inspector. GrabGrip, Grab and Action1 are null-checked before every
        /// powerwall use, and only non-null actions go into AllActions.
        /// </summary>
        [Header("VS_Movements actions set")] public SteamVR_Action_Boolean ChooseTeleport;
        public SteamVR_Action_Boolean Teleport;
        public SteamVR_Action_Boolean GoToNORRINOHome;
        public SteamVR_Action_Boolean RevertTeleport;
        public SteamVR_Action_Boolean MoveNow;
        public SteamVR_Action_Boolean TeleportInWhiteRoom;
        public SteamVR_Action_Boolean ChangeNavigationMode;
        public SteamVR_Action_Vector2 ChooseMoveDirection;
        public SteamVR_Action_Boolean Menu;
        public SteamVR_Action_Boolean Grab;
        public SteamVR_Action_Boolean GrabGrip;
        public SteamVR_Action_Single Squeeze;
        public SteamVR_Action_Vibration HapticLeft;
        public SteamVR_Action_Vibration HapticRight;
        public SteamVR_Action_Boolean HumanHeightAction;
        /// <summary>
        /// Starts as a fresh instance rather than null; OnFlystickJoystick and FlystickRotation
        /// write powerwall rotation into it through SetAxisByPowerWall.
        /// </summary>
        public SteamVR_Action_Vector2 ChooseRotateDirection = new SteamVR_Action_Vector2();
        /// <summary>
        /// Receives OnActivate from HumanHeightInput each time HumanHeightAction is released.
        /// </summary>
        [SerializeField] private VSHumainHeightBehaviour m_humainHeightBehaviour;

        [Header("VS_ObjectInteraction actions set")]
        public SteamVR_Action_Boolean Cancel;
        public SteamVR_Action_Boolean Action1;
        public SteamVR_Action_Boolean Action2;
        public SteamVR_Action_Boolean Action3;
        public SteamVR_Action_Vector2 NavigateRadialMenu;
        public SteamVR_Action_Boolean DisplayMenu;
        public SteamVR_Action_Boolean SelectMenu;

        [Header("VS_WhiteRoomInteractions actions set")]
        public SteamVR_Action_Boolean GrabAction_WhiteRoom;

        public ControllerTypes m_controllerType = ControllerTypes.ControllerWithPressureSensor;
        /// <summary>
        /// Key lists read by ComputeKeyBoardMovements under the old input system. Any one held key
        /// in a list counts once, and an empty list contributes nothing.
        /// </summary>
        public KeyCode[] ForwardKeys;
        public KeyCode[] BackwardKeys;
        public KeyCode[] RightKeys;
        public KeyCode[] LeftKeys;
        public KeyCode[] UpKeys;
        public KeyCode[] DownKeys;
        public KeyCode[] SprintKeys;

        /// <summary>
        /// valeurs for ActionMovements in VsPlayer
        /// By default false
        /// </summary>
        [field: NonSerialized] public Vector2 DesktopPlanarInput { get; private set; } = Vector2.zero;
        /// <summary>
        /// Holds -1, 0 or +1 when set by SetVerticalMovement, ComputeKeyBoardMovements or
        /// OnUpOrDownButtonClick, but SetDesktopVerticalInput stores any int unchanged.
        /// </summary>
        [field: NonSerialized]public int DesktopVerticalInput { get; private set; }
        [field: NonSerialized]public bool IsSprinting { get; private set; }
        /// <summary>
        /// Set by SetClickMiddle from the middle-button action, where any value above zero counts
        /// as held; SetPanMovement only writes PanMovement while it is true.
        /// </summary>
        [field: NonSerialized]public bool MiddleButtonHold { get; private set; }
        [field: NonSerialized]public Vector2 ScrollMovement { get; private set; } = Vector2.zero;
        [field: NonSerialized]public Vector2 PanMovement { get; private set; } = Vector2.zero;
        [field: NonSerialized]public Vector2 ZoomUhd { get; private set; } = Vector2.zero;

        /// <summary>
        /// Bool which determine if KeyInput based on keys are activated or not.
        /// </summary>
        private static bool s_keyShortcutsInputActivated = true;

        /// <summary>
        ///     Bool which determine if keyInput for movements are activated or not.
        /// </summary>
        private static bool s_keyMoveInputActivated = true;

        private static bool s_mediaPlayerInputActivated = true;

        private static bool s_mouseMoveInputActivated = true;

        /// <summary>
        /// Second gate for mouse movement: MouseMoveInputActivated is true only when both this flag
        /// and s_mouseMoveInputActivated are true.
        /// </summary>
        private static bool s_processMoveInputChange = true;

        /// <summary>
        /// Starts false; ActivateZoomMoveInput sets it and sets mouse-move activation to the
        /// opposite value.
        /// </summary>
        private static bool s_uhdInputActivated = false;

        /// <summary>
        /// Read-only views of the static flags; ShortcutsActivated is the same flag that also gates
        /// KeyLIsDown and the key events.
        /// </summary>
        public static bool MoveInputActivated => s_keyMoveInputActivated;
        public static bool MediaPlayerInputActivated => s_mediaPlayerInputActivated;
        public static bool ShortcutsActivated => s_keyShortcutsInputActivated;
        public static bool MouseMoveInputActivated => s_mouseMoveInputActivated && s_processMoveInputChange;
        public static bool UHDInputActivated => s_uhdInputActivated;

        /// <summary>
        ///     Bool which determine if the input is coming from gamepad.
        ///     This is use to convert some axis value coming from the inputaction which are normaly not switch to int or float
        ///     but to vector2 because gamepad used two axis.
        /// </summary>
        private bool m_isGamepadConnected;

        /// <summary>
        /// Set true in Awake and on an Added change for any device whose layout contains
        /// "Controller". Set false when such a device is removed.
        /// </summary>
        public bool IsGamepadConnected => m_isGamepadConnected;

        /// <summary>
        /// Per mouse button, the pressed flag and the frame it last changed, with -1 before any
        /// change. OnPinch writes slot 0 and OnGrab slot 1. GetMouseButtonDown and GetMouseButtonUp
        /// compare the stored frame with Time.frameCount, so they report a virtual change for one
        /// frame only.
        /// </summary>
        private (bool, int)[] m_buttonStates = new (bool, int)[3]; // Left, Right, Middle mouse buttons
        /// <summary>
        /// The last non-virtual mouse found in Awake. Update warps it through a null-conditional
        /// call, while OnMoveCursor and UpdateHardwareMouseState read it directly.
        /// </summary>
        private Mouse m_hardwareMouse;
        /// <summary>
        /// Fetched from the same GameObject in Awake; MousePosition, Update and the cursor
        /// callbacks read its enabled state to decide whether virtual input applies.
        /// </summary>
        private VirtualMouseInput m_virtualMouseInput;
        /// <summary>
        /// True between the Started and Canceled phases seen by OnCameraRotation.
        /// </summary>
        private bool m_isActionRotating;
        /// <summary>
        /// Last Vector2 read by OnCameraRotation, with z set to 0.
        /// </summary>
        private Vector3 m_rotationIncrement;
        /// <summary>
        /// Accumulated by Update from m_rotationIncrement while an action rotation is active;
        /// nothing here resets it, so it keeps growing across rotations.
        /// </summary>
        private Vector3 m_actionRotation;
        /// <summary>
        /// Number of virtual-mouse actions currently held (cursor move, pinch, grab). Above zero,
        /// the hardware mouse is disabled and MousePosition follows the virtual mouse.
        /// </summary>
        private int m_virtualActionCount;

        public Vector3 RotationIncrement => m_rotationIncrement;
        /// <summary>
        /// True while the right mouse button is held (legacy Input) or while an action rotation is
        /// in progress.
        /// </summary>
        public bool IsRotating => Input.GetMouseButton(1) || m_isActionRotating;

        /// <summary>
        /// The two branches return different kinds of value: the screen cursor position while the
        /// right button is held, otherwise the accumulated action rotation.
        /// </summary>
        public Vector3 CameraRotation => Input.GetMouseButton(1) ? Input.mousePosition : m_actionRotation;

        /// <summary>
        /// Returns the virtual mouse position while any virtual action is held. Otherwise it
        /// returns the legacy mouse position, converted by Display.RelativeMouseAt when more than
        /// one display is listed.
        /// </summary>
        public Vector3 MousePosition
        {
            get
            {
                if (m_virtualMouseInput.enabled && m_virtualActionCount > 0)
                {
                    return m_virtualMouseInput.virtualMouse.position.value;
                }
                
                Vector3 actionMousePosition = Input.mousePosition;
                if (Display.displays.Length > 1)
                {
                    actionMousePosition = Display.RelativeMouseAt(Input.mousePosition);
                }
                
                return actionMousePosition;
            }
        }

        // Renvoi true si la touche L est enfoncée et qu'on est pas en train d'écrire
        private static bool _keyLIsDown;

        /// <summary>
        /// The backing field is overwritten by Update every frame, so it is true only on the frame
        /// L went down, and the getter also requires shortcuts to be activated. A value written
        /// through the setter lasts only until the next Update.
        /// </summary>
        public static bool KeyLIsDown
        {
            get => _keyLIsDown && s_keyShortcutsInputActivated;
            set => _keyLIsDown = value;
        }

        #region Singleton

        /// <summary>
        /// Set by the Instance getter. SetPowerWallMode reads it directly, which relies on Instance
        /// having been read before, as Awake does.
        /// </summary>
        protected static InputManager _instance;
        private static readonly object padlock = new object();

        /// <summary>
        /// Lazy lookup: returns the cached instance or, under the lock, the first InputManager
        /// found in the scene; the result is null if there is none. Unity's overloaded null check
        /// treats a destroyed component as null, so the lookup runs again after destruction.
        /// </summary>
        public static InputManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = FindObjectOfType<InputManager>();
                    }
                }

                return _instance;
            }
        }

        #endregion Singleton

        /// <summary>
        /// Keeps the first member until SetVrControllerType runs.
        /// </summary>
        public VrControllerType ControllerType { get; private set; } = VrControllerType.ValveIndex;

        /// <summary>
        /// Flipped by SetTootips; true means the hints were last shown.
        /// </summary>
        private bool m_tooltipsDisplayed;

        /// <summary>
        /// The duplicate check runs before any subscription, so a discarded copy leaves no handlers
        /// on InputSystem or on the static powerwall actions.
        /// </summary>
        private void Awake()
        {
            
            // Instance returns the first InputManager found in the scene, which may be this one;
            // any other result means this copy is discarded.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            
            // Teleport and Cancel are dereferenced here, so both must be assigned before Awake
            // runs.
            Movements = Teleport.actionSet;
            ObjectsInteractions = Cancel.actionSet;

            AddAllActionToList();

            // Turns off navigation events for the whole UI EventSystem; EventSystem.current has to
            // exist when this runs.
            EventSystem.current.sendNavigationEvents = false;
            m_virtualMouseInput = GetComponent<VirtualMouseInput>();
            // Removed again in OnDestroy; tracks gamepads that arrive or leave after startup.
            InputSystem.onDeviceChange += DeviceChangeHandler;

            // Startup scan. A layout containing "Mouse" but not "Virtual" becomes the hardware
            // mouse, with the last match winning. Any layout containing "Controller" marks a
            // gamepad as connected.
            foreach (var device in InputSystem.devices)
            {
                if (device.layout.Contains("Mouse") && !device.layout.Contains("Virtual"))
                {
                    m_hardwareMouse = (Mouse)device;
                }

                if (device.layout.Contains("Controller"))
                {
                    m_isGamepadConnected = true;
                    ToggleVirtualMouse(true);
                }
            }

            // Frame -1 never equals Time.frameCount, so no virtual Down or Up is reported before
            // the first pinch or grab.
            for (int i = 0; i < 3; i++) m_buttonStates[i] = (false, -1);

            // Both listeners go into the static PowerWallData and are removed in OnDestroy.
            // Otherwise the shared state would keep calling a destroyed component.
            AddListenerOnPowerWallOnOff(OnPowerWallOnOff);

            AddListenerOnFlystickResetVerticalOrientation(OnFlystickResetVerticalOrientation);

        }

        /// <summary>
        /// Adds only the assigned actions, in this order, and hooks the release of
        /// HumanHeightAction to HumanHeightInput. It runs once from Awake; a second call would add
        /// the actions and the handler again.
        /// </summary>
        private void AddAllActionToList()
        {
            if (GrabGrip != null) AllActions.Add(GrabGrip);
            if (Grab != null) AllActions.Add(Grab);
            if (MoveNow != null) AllActions.Add(MoveNow);
            if (TeleportInWhiteRoom != null) AllActions.Add(TeleportInWhiteRoom);
            if (Menu != null) AllActions.Add(Menu);
            if (ChooseTeleport != null) AllActions.Add(ChooseTeleport);
            if (Teleport != null) AllActions.Add(Teleport);

            if (HumanHeightAction != null) HumanHeightAction.onStateUp += HumanHeightInput;
        }


        /// <summary>
        /// Callback when a device is added or removed
        /// </summary>
        /// <param name="device">The device that has been added or removed</param>
        /// <param name="deviceChange">The type of event that occurred on the device</param>
        private void DeviceChangeHandler(InputDevice device, InputDeviceChange deviceChange)
        {
            // Only layouts containing "Controller" matter, and device changes other than Added and
            // Removed are ignored.
            if (!device.layout.Contains("Controller")) return;

            if (deviceChange == InputDeviceChange.Added)
            {
                ToggleVirtualMouse(true);
                m_isGamepadConnected = true;
            }

            if (deviceChange == InputDeviceChange.Removed)
            {
                ToggleVirtualMouse(false);
                m_isGamepadConnected = false;
            }
        }

        private void ToggleVirtualMouse(bool b)
        {
        }

        /// <summary>
        /// Method to set tootips for each hand
        /// </summary>
        public bool SetTootips()
        {
            // Works as a toggle. Outside VR it returns false without changing state. Otherwise it
            // hides or shows the hints on every hand and returns the new state, where true means
            // the hints are now shown.
            if (!IsVRMode()) return false;

            foreach (var hand in Player.instance.hands)
            {
                // The flag is flipped only after the loop, so every hand in one call takes the
                // same branch.
                if (m_tooltipsDisplayed)
                {
                    ControllerButtonHints.HideAllTextHints(hand);
                    continue;
                }

                // Five hints per hand, one for each of these actions, with the given label text.
                ControllerButtonHints.ShowTextHint(hand, TeleportInWhiteRoom, "Salle d'accueil/Projet", true);
                ControllerButtonHints.ShowTextHint(hand, Menu, "Palette Outils", true);
                ControllerButtonHints.ShowTextHint(hand, Grab, "Activer", true);
                ControllerButtonHints.ShowTextHint(hand, GrabGrip, "Attraper", true);
                ControllerButtonHints.ShowTextHint(hand, MoveNow, "Se déplacer", true);
            }

            m_tooltipsDisplayed = !m_tooltipsDisplayed;
            return m_tooltipsDisplayed;
        }

        #region Awake/Functions

        /// <summary>
        /// Order within a frame: shortcut events, legacy movement, the L key, rotation
        /// accumulation, virtual cursor clamp and warp, then powerwall simulation and action
        /// states. Key event handlers therefore run before this frame's movement values are
        /// recomputed.
        /// </summary>
        public void Update()
        {
            if (s_keyShortcutsInputActivated)
            {
                if (Input.GetKeyDown(KeyCode.P)) OnKeyPIsDown?.Invoke();
                if (Input.GetKeyDown(KeyCode.H)) OnKeyHIsDown?.Invoke();
                if (Input.GetKeyDown(KeyCode.X)) OnKeyXIsDown?.Invoke();
                if (Input.GetKeyDown(KeyCode.Y)) OnKeyYIsDown?.Invoke();
                if (Input.GetKeyDown(KeyCode.Z)) OnKeyZIsDown?.Invoke();
                if (Input.GetKeyDown(KeyCode.T)) OnKeyTIsDown?.Invoke();
                if (Input.GetKeyDown(KeyCode.Escape)) OnKeyEscapeIsDown?.Invoke();
                if (Input.GetKeyDown(KeyCode.F6)) OnKeyF6IsDown?.Invoke();
                if (Input.GetKeyDown(KeyCode.I)) OnKeyIIsDown?.Invoke();
            }

            // With m_useOldSystem on, the key arrays drive movement and every Input System
            // callback that checks the flag returns early. With it off, this branch is skipped and
            // the Set* callbacks fill the same properties.
            if(s_keyMoveInputActivated && m_useOldSystem) ComputeKeyBoardMovements();
            
            // Written every frame regardless of the shortcut flag; the flag is applied in the
            // KeyLIsDown getter instead.
            _keyLIsDown = Input.GetKeyDown(KeyCode.L);
            
            // The scale is per second: the increment is multiplied by 1000 × deltaTime with a
            // gamepad and by 100 × deltaTime otherwise. Example: an increment of (0.5, 0) at 60
            // fps adds about 8.3 per frame with a gamepad and about 0.83 without.
            if (m_isActionRotating)
            {
                if (m_isGamepadConnected)
                {
                    m_actionRotation += m_rotationIncrement * (Time.deltaTime * 1000f);
                }
                else
                {
                    m_actionRotation += m_rotationIncrement * (Time.deltaTime * 100f);
                }
                
            }

            // Keeps the virtual cursor on screen and moves the OS cursor to match. Example: on a
            // 1920-pixel-wide screen, x = -12 becomes 0 and x = 2000 becomes 1920.
            if (m_virtualMouseInput.enabled && m_virtualActionCount > 0)
            {
                var position = m_virtualMouseInput.virtualMouse.position.value;
                position.x = Mathf.Clamp(position.x, 0, Screen.width);
                position.y = Mathf.Clamp(position.y, 0, Screen.height);
                InputState.Change(m_virtualMouseInput.virtualMouse.position, position);
                m_hardwareMouse?.WarpCursorPosition(position);
                
            }
            
            // Simulated powerwall movement runs only while a gamepad is flagged.
            // UpdateSetPowerWallMode runs every frame and returns at once outside VR powerwall
            // mode.
            if (m_isGamepadConnected)
            {
                UpdatePowerWallInputs();
            }
            
            UpdateSetPowerWallMode();
        }

        /// <summary>
        /// Per-frame powerwall simulation from the stored increments. The joystick value goes to
        /// OnFlystickJoystick, the glasses position is integrated from the real-movement increment
        /// and the flystick position from its own increment, and each new position is pushed
        /// through its transform update. The positions are not clamped and no deltaTime is applied,
        /// so the speed follows the frame rate.
        /// </summary>
        private void UpdatePowerWallInputs()
        {
            if (s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                OnFlystickJoystick(s_PowerWallDataInstance.m_flystickJoystickValue.x, s_PowerWallDataInstance.m_flystickJoystickValue.y, (int)EPowerWallFlysticks.FlystickOne);
                
                var playerCamTransform = VSPlayer.Instance.GetCurrentCamera().transform;
                // Horizontal plan moves the glasses in x and z, scaled by how far the camera's
                // forward and right point along each axis, then by 0.1. Example: a camera facing
                // +z (forward (0,0,1), right (1,0,0)) with increment (1,1) adds (0.1, 0, 0.1) per
                // frame.
                if (s_PowerWallDataInstance.m_isRealPlanHorizontal)
                {
                    s_PowerWallDataInstance.m_currentGlassesPosition += 
                        new Vector3(s_PowerWallDataInstance.m_playerRealMovementIncrement.x * (Mathf.Abs(playerCamTransform.forward.x) + Mathf.Abs(playerCamTransform.right.x)) , 0
                            , s_PowerWallDataInstance.m_playerRealMovementIncrement.y * (Mathf.Abs(playerCamTransform.forward.z) + Mathf.Abs(playerCamTransform.right.z))) * 0.1f;
                }
                else
                {
                    // Vertical plan moves the glasses in x and y, where y uses forward.y plus
                    // up.y. With a level camera (up (0,1,0), forward.y 0), increment (0,1) adds
                    // 0.1 to y.
                    s_PowerWallDataInstance.m_currentGlassesPosition += 
                        new Vector3(s_PowerWallDataInstance.m_playerRealMovementIncrement.x * (Mathf.Abs(playerCamTransform.forward.x) + Mathf.Abs(playerCamTransform.right.x)) * 0.1f, s_PowerWallDataInstance.m_playerRealMovementIncrement.y * (Mathf.Abs(playerCamTransform.forward.y) + Mathf.Abs(playerCamTransform.up.y)) *0.1f, 0);
                }
                // Glasses rotation is always identity here; only the position is simulated.
                OnHeadGlassesTransformUpdate((int)EPowerwallBodyParts.Glasses, s_PowerWallDataInstance.m_currentGlassesPosition, Quaternion.identity);
                // Flystick movement ignores the camera: the increment is scaled by 0.05 and
                // applied in x/z or x/y depending on its own plan flag.
                if (s_PowerWallDataInstance.m_isFlysticklPlanHorizontal)
                {
                    s_PowerWallDataInstance.m_currentFlystickPosition +=
                    new Vector3(s_PowerWallDataInstance.m_flystickMovementIncrement.x, 0, s_PowerWallDataInstance.m_flystickMovementIncrement.y)* 0.05f;
                     
                }
                else
                {
                    s_PowerWallDataInstance.m_currentFlystickPosition +=
                        new Vector3(s_PowerWallDataInstance.m_flystickMovementIncrement.x, s_PowerWallDataInstance.m_flystickMovementIncrement.y, 0) * 0.05f;
                }
                OnFlystickTransformUpdate((int)EPowerWallFlysticks.FlystickOne, s_PowerWallDataInstance.m_currentFlystickPosition,
                    Quaternion.identity);
            }
        }
        
        /// <summary>
        ///     Actions called on input system when keyboard input are disabled (UI Input)
        /// </summary>
        public UnityAction<InputAction.CallbackContext> CameraModeToggleAction { get; set; }
        /// <summary>
        /// Handlers set from elsewhere. Each On* forwarder below invokes its handler only when the
        /// new input system is in use and the handler's gate allows it.
        /// </summary>
        public UnityAction<InputAction.CallbackContext> MediaPlayerPausePlay { get; set; }
        public UnityAction<InputAction.CallbackContext> MediaPlayerFastForward { get; set; }
        public UnityAction<InputAction.CallbackContext> MediaPlayerForward { get; set; }
        public UnityAction<InputAction.CallbackContext> MediaPlayerFastBackward { get; set; }
        public UnityAction<InputAction.CallbackContext> MediaPlayerBackward { get; set; }
        public UnityAction<InputAction.CallbackContext> MediaPlayerStop { get; set; }
        
        /// <summary>
        ///     Methods called by the input from unity to determine if the user press a key related to specified actions
        /// </summary>
        public void OnCameraModeToggled(InputAction.CallbackContext context)
        {
            // The && binds tighter than ||, so this returns only under the old system or when both
            // media-player and shortcut input are off; either flag alone lets the toggle through.
            if (m_useOldSystem || !s_mediaPlayerInputActivated && !s_keyShortcutsInputActivated) return;
            CameraModeToggleAction?.Invoke(context);
        }

        public void OnMediaPlayerPausePlay(InputAction.CallbackContext context)
        {
            // All media-player forwarders share this gate: new input system in use and
            // media-player input activated.
            if (m_useOldSystem || !s_mediaPlayerInputActivated) return;
            MediaPlayerPausePlay?.Invoke(context);
        }

        public void OnMediaPlayerFastForward(InputAction.CallbackContext context)
        {
            if (m_useOldSystem || !s_mediaPlayerInputActivated) return;
            MediaPlayerFastForward?.Invoke(context);
        }

        public void OnMediaPlayerForward(InputAction.CallbackContext context)
        {
            if (m_useOldSystem || !s_mediaPlayerInputActivated) return;
            MediaPlayerForward?.Invoke(context);
        }

        public void OnMediaPlayerFastBackward(InputAction.CallbackContext context)
        {
            if (m_useOldSystem || !s_mediaPlayerInputActivated) return;
            MediaPlayerFastBackward?.Invoke(context);
        }

        public void OnMediaPlayerBackward(InputAction.CallbackContext context)
        {
            if (m_useOldSystem || !s_mediaPlayerInputActivated) return;
            MediaPlayerBackward?.Invoke(context);
        }

        public void OnMediaPlayerStop(InputAction.CallbackContext context)
        {
            if (m_useOldSystem || !s_mediaPlayerInputActivated) return;
            MediaPlayerStop?.Invoke(context);
        }

        public void SetPlanarMovement(InputAction.CallbackContext context)
        {
            // Stores the action's Vector2 as read, without normalising.
            if (m_useOldSystem) return;
            DesktopPlanarInput = context.ReadValue<Vector2>();
        }

        public void SetVerticalMovement(InputAction.CallbackContext context)
        {
            if (m_useOldSystem) return;
            var value = context.ReadValue<float>();
            // A dead zone of 0.001 reduces the value to its sign: 0.4 gives +1, -0.0005 gives 0
            // and -0.7 gives -1.
            DesktopVerticalInput = value > 0.001f ? +1 : value < -0.001f ? -1 : 0;
        }

        public void SetSprint(InputAction.CallbackContext context)
        {
            if (m_useOldSystem) return;
            // Any value above 0.001 counts as sprinting, so a trigger half-pressed at 0.2 already
            // sprints.
            IsSprinting = context.ReadValue<float>() > 0.001f;
        }

        public void SetDesktopVerticalInput(int value)
        {
            // Stores the value unchanged, even outside -1..1, and works under either input system.
            DesktopVerticalInput = value;
        }
        
        public void SetScrollMovement(InputAction.CallbackContext context)
        {
            if (m_useOldSystem) return;
            ScrollMovement = context.ReadValue<Vector2>();
        }
        
        public void SetZoomUhd(InputAction.CallbackContext context)
        {
            if (m_useOldSystem) return;
            ZoomUhd = context.ReadValue<Vector2>();
        }
        
        public void SetClickMiddle(InputAction.CallbackContext context)
        {
            // Not gated by m_useOldSystem.
            MiddleButtonHold = context.ReadValue<float>() > 0.0f;
        }
        
        public void SetPanMovement(InputAction.CallbackContext context)
        {
            // A call made while the middle button is not held is dropped, so PanMovement keeps its
            // last value after release.
            if (!MiddleButtonHold) return;
            PanMovement = context.ReadValue<Vector2>();
        }
        
        /// <summary>
        ///     Special method for UI button in the desktopVRUI Mode.
        ///     It will update the varialble DesktopVerticalInput
        /// </summary>
        /// <param name="upButton"></param>
        public void OnUpOrDownButtonClick(bool upButton)
        {
            // Only ±1 is stored. The value stays until another setter changes it; under the old
            // system, for example, ComputeKeyBoardMovements resets it to 0 on the next frame.
            DesktopVerticalInput = upButton ? 1 : -1;
        }

        public void SetVrControllerType(string controllerName)
        {
            // Lower-cases the name first so matching ignores case. The checks run in order, so a
            // name containing both "valve" and "powerwall" takes the first branch, and an
            // unmatched name, empty ones included, takes the final else.
            controllerName = controllerName.ToLower();
            if (controllerName.Contains("valve"))
            {
                ControllerType = VrControllerType.ValveIndex;
            }
            else if (controllerName.Contains("vive"))
            {
                ControllerType = VrControllerType.VivePro;
            }
            else if(controllerName.Contains("powerwall"))
            {
                ControllerType = VrControllerType.PowerWall;
            }
            else
            {
                ControllerType = VrControllerType.Quest;
            }

            OnControllerChanged.Invoke();
        }

        void OnDestroy()
        {
            // Undoes the three subscriptions made in Awake. A copy destroyed by the duplicate
            // check also runs this; removing a handler that was never added leaves a C# delegate
            // unchanged.
            InputSystem.onDeviceChange -= DeviceChangeHandler;
            RemoveListenerOnPowerWallOnOff(OnPowerWallOnOff);
            RemoveListenerOnFlystickResetVerticalOrientation(OnFlystickResetVerticalOrientation);
        }

        #endregion

        #region Methods

        /// <summary>
        ///     This method is used to remove all listener from all events of InputManager
        /// </summary>
        private void ClearKeyBoardInput()
        {
            // Because the events are static, this drops every subscriber, including those added by
            // other objects.
            OnKeyPIsDown = null;
            OnKeyHIsDown = null;
            OnKeyXIsDown = null;
            OnKeyYIsDown = null;
            OnKeyZIsDown = null;
            OnKeyTIsDown = null;
            OnKeyEscapeIsDown = null;
            OnKeyF6IsDown = null;
            OnKeyIIsDown = null;
        }

        #endregion


        #region Static Methods

        /// <summary>
        ///     This method is used to activate or not all the input for moving and key shortcuts on desktop/editor
        /// </summary>
        /// <param name="state"></param>
        public static void ActivateAllDesktopInput(bool state)
        {
            // Does nothing in VR mode. It sets four flags but not s_processMoveInputChange or
            // s_uhdInputActivated, so a mouse-move gate closed through ProcessMouseMoveInput stays
            // closed.
            if (IsVRMode()) return;
            s_keyShortcutsInputActivated = state;
            s_keyMoveInputActivated = state;
            s_mediaPlayerInputActivated = state;
            s_mouseMoveInputActivated = state;
        }

        /// <summary>
        ///     Method used to activate or not the keyboard shortcuts for InputManager
        /// </summary>
        /// <param name="state"></param>
        public static void ActivateShortcutsKeyInput(bool state)
        {
            // Each single-flag setter below is likewise ignored in VR mode.
            if (!IsVRMode()) s_keyShortcutsInputActivated = state;
        }

        /// <summary>
        ///     Method used to activate or not the keyboard movements for InputManager
        /// </summary>
        /// <param name="state"></param>
        public static void ActivateMoveKeyInput(bool state)
        {
            if (!IsVRMode()) s_keyMoveInputActivated = state;
        }

        public static void ActivateMediaPlayerKeyInput(bool state)
        {
            if (!IsVRMode()) s_mediaPlayerInputActivated = state;
        }

        public static void ActivateMouseMoveInput(bool state)
        {
            if (!IsVRMode()) s_mouseMoveInputActivated = state;
        }

        public static void ProcessMouseMoveInput(bool state)
        {
            if (!IsVRMode()) s_processMoveInputChange = state;
        }

        public static void ActivateZoomMoveInput(bool state)
        {
            if (!IsVRMode())
            {
                // Zoom and mouse movement are set as opposites here, but ActivateMouseMoveInput
                // can re-enable mouse movement afterwards without clearing zoom.
                s_uhdInputActivated = state;
                s_mouseMoveInputActivated = !state;
            }
        }
        /// <summary>
        ///     Method to determine if the game is in VR mode or not.
        /// </summary>
        /// <returns></returns>
        public static bool IsVRMode()
        {
            // Returns false when no VSPlayer instance exists, so the desktop gates can still be
            // changed before the player appears.
            var vsPlayer = VSPlayer.Instance;
            return vsPlayer && vsPlayer.IsVRMode();
        }

        /// <summary>
        ///     Method to Activate the pressure sensor on every valid hand on the screen
        /// </summary>
        public void UpdatePressureSensorUse(bool value, float tolerance = 0.6f)
        {
            // Hands that are not VSHand are skipped. Detection is on only when the Squeeze action
            // is active and value is true, and the tolerance is written to every VSHand even when
            // detection turns off.
            foreach (var hand in Player.instance.hands)
            {
                if (!(hand is VSHand fandManip)) continue;
                fandManip.m_isUsingPressureDetection = Squeeze.active & value;
                fandManip.PressureTolerance = tolerance;
            }
        }

        #endregion


        public bool GetMouseButtonDown(int i)
        {
            // An index outside 0..2 returns false. Down is reported on the legacy down frame, or
            // when the virtual state became pressed during this frame. Example: OnPinch Started on
            // frame 120 makes GetMouseButtonDown(0) true only while Time.frameCount is 120.
            if (i is < 0 or > 2) return false;
            return Input.GetMouseButtonDown(i) || (m_buttonStates[i].Item1 && m_buttonStates[i].Item2 == Time.frameCount);
        }

        public bool GetMouseButton(int i)
        {
            if (i is < 0 or > 2) return false;
            // Held while the legacy button is held or the virtual state is pressed. No method here
            // writes slot 2, so for the middle button only the legacy state counts.
            return Input.GetMouseButton(i) || m_buttonStates[i].Item1;
        }

        public bool GetMouseButtonUp(int i)
        {
            if (i is < 0 or > 2) return false;
            // Mirrors GetMouseButtonDown: true on the legacy up frame, or when the virtual state
            // was released during this frame.
            return Input.GetMouseButtonUp(i) || (!m_buttonStates[i].Item1 && m_buttonStates[i].Item2 == Time.frameCount);
        }

        
        #region Clavier

        #region Clavier_ShortcutsInput

        private void ComputeKeyBoardMovements()
        {
            // old system inputs, old vertical movement

            // get planar input
            var forwardAmount = 0f;
            // Each direction counts at most once, because the loop breaks on the first held key,
            // and opposite directions cancel. Example: forward and right held gives (1, 1), not
            // normalised; forward and backward together give 0.
            foreach (var key in ForwardKeys)
                if (Input.GetKey(key))
                {
                    forwardAmount++;
                    break;
                }

            foreach (var key in BackwardKeys)
                if (Input.GetKey(key))
                {
                    forwardAmount--;
                    break;
                }

            var strafeAmount = 0f;
            foreach (var key in RightKeys)
                if (Input.GetKey(key))
                {
                    strafeAmount++;
                    break;
                }

            foreach (var key in LeftKeys)
                if (Input.GetKey(key))
                {
                    strafeAmount--;
                    break;
                }

            DesktopPlanarInput = new Vector2(strafeAmount, forwardAmount);

            // get vertical input
            DesktopVerticalInput = 0;
            foreach (var key in UpKeys)
                if (Input.GetKey(key))
                {
                    DesktopVerticalInput += 1;
                    break;
                }

            foreach (var key in DownKeys)
                if (Input.GetKey(key))
                {
                    DesktopVerticalInput -= 1;
                    break;
                }

            // get sprint
            IsSprinting = false;
            // Sprint is cleared each frame just above, so it stays true only while some sprint key
            // is held.
            foreach (var key in SprintKeys)
            {
                if (Input.GetKey(key)) IsSprinting = true;
            }
        }

        public void OnCameraRotation(InputAction.CallbackContext context)
        {
            switch (context.phase)
            {
                case InputActionPhase.Started:
                    m_isActionRotating = true;
                    break;
                case InputActionPhase.Canceled:
                    m_isActionRotating = false;
                    break;
            }

            // The value is read on every phase, so Performed and Canceled calls also replace the
            // increment.
            var readValue = context.ReadValue<Vector2>();
            m_rotationIncrement = new Vector3(readValue.x, readValue.y, 0);
        }

        /// <summary>
        /// Started counts a virtual action and moves the virtual mouse to the hardware cursor.
        /// Canceled copies the virtual position back to the hardware mouse before uncounting, so
        /// the cursor stays where it was left. Started and Canceled must pair up, otherwise the
        /// count stays above zero and the hardware mouse remains disabled.
        /// </summary>
        public void OnMoveCursor(InputAction.CallbackContext context)
        {
            if (!m_virtualMouseInput.enabled) return;
            switch (context.phase)
            {
                case InputActionPhase.Started:
                    m_virtualActionCount++;
                    InputState.Change(m_virtualMouseInput.virtualMouse.position, m_hardwareMouse.position.value);
                    break;
                case InputActionPhase.Canceled:
                    InputState.Change(m_hardwareMouse.position, m_virtualMouseInput.virtualMouse.position.value);
                    m_virtualActionCount--;
                    break;
            }

            UpdateHardwareMouseState();
        }

        /// <summary>
        /// A count of exactly 0 enables the hardware mouse; any other value, negative ones
        /// included, disables it.
        /// </summary>
        private void UpdateHardwareMouseState()
        {
            if (m_virtualActionCount == 0)
            {
                InputSystem.EnableDevice(m_hardwareMouse);
            }
            else
            {
                InputSystem.DisableDevice(m_hardwareMouse);
            }
        }

        /// <summary>
        /// Acts on release only. In powerwall mode it hands over to ActionChangeModeNavigation,
        /// which also sets the right-hand mode and both hands. Otherwise only the global mode
        /// flips, and any mode other than horizontal becomes horizontal.
        /// </summary>
        public void OnSwitchMovementMode(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;

            if (s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                ActionChangeModeNavigation();
                return;
            }

            switch (GlobalManager.Instance.ConfigManager.NavigationMode)
            {
                case MoveManager.MovementMode.HorizontalNavigation:
                    GlobalManager.Instance.ConfigManager.NavigationMode = MoveManager.MovementMode.VerticalNavigation;
                    break;
                case MoveManager.MovementMode.VerticalNavigation:
                default:
                    GlobalManager.Instance.ConfigManager.NavigationMode = MoveManager.MovementMode.HorizontalNavigation;
                    break;
            }
        }
        
        /// <summary>
        /// Release only, so one press switches rooms once.
        /// </summary>
        public void OnSwitchRoom(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            GlobalManager.Instance.UserManager.SwitchBetweenWhiteRoomAndPointCloud();
        }

        public void OnRemiseHauteur(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            // Unlike ActionRemiseHauteurHomme, this runs in any application mode and starts from
            // the headset position.
            VSHumainHeightBehaviour.SetUserHeadToHumanHeightViaAutomaticPicking(10f, true, VSPlayer.Instance.hmdTransform.position);
        }

        /// <summary>
        /// Drives the virtual left button (slot 0) and the virtual action count, then updates the
        /// hardware mouse; it is ignored while the virtual mouse component is disabled.
        /// </summary>
        public void OnPinch(InputAction.CallbackContext context)
        {
            if (!m_virtualMouseInput.enabled) return;
            switch (context.phase)
            {
                case InputActionPhase.Started:
                    m_buttonStates[0] = (true, Time.frameCount);
                    m_virtualActionCount++;
                    break;
                case InputActionPhase.Canceled:
                    m_buttonStates[0] = (false, Time.frameCount);
                    m_virtualActionCount--;
                    break;
            }

            UpdateHardwareMouseState();
        }


        /// <summary>
        /// Same as OnPinch but for the right button, slot 1.
        /// </summary>
        public void OnGrab(InputAction.CallbackContext context)
        {
            if (!m_virtualMouseInput.enabled) return;
            switch (context.phase)
            {
                case InputActionPhase.Started:
                    m_buttonStates[1] = (true, Time.frameCount);
                    m_virtualActionCount++;
                    break;
                case InputActionPhase.Canceled:
                    m_buttonStates[1] = (false, Time.frameCount);
                    m_virtualActionCount--;
                    break;
            }

            UpdateHardwareMouseState();
        }

        #endregion Clavier_ShortcutsInput


        #region Powerwall

        /// <summary>
        /// Static and created with the class, so powerwall state is shared by every InputManager
        /// and outlives any one component.
        /// </summary>
        private static PowerWallData s_PowerWallDataInstance = new PowerWallData();

        /// <summary>
        /// Built on first request by GetPowerWallInputs through ??=, once per component.
        /// </summary>
        private Script.PowerWall.NonMonoClasses.PowerWallInputs m_powerWallInputs;

        /// <summary> The flystick controllers and their mappings, built when first asked for. </summary>
        public Script.PowerWall.NonMonoClasses.PowerWallInputs GetPowerWallInputs() => m_powerWallInputs ??= new Script.PowerWall.NonMonoClasses.PowerWallInputs();

        /// <summary>
        /// Holds powerwall state: the mode flag with its change listeners, the active-hand choice,
        /// held-button flags, simulated glasses and flystick positions with their increments, and
        /// the vertical-orientation reset timer. Several values live in static fields behind
        /// instance members, so they would be shared even by a second PowerWallData.
        /// </summary>
        private class PowerWallData
        {
            private static bool s_isPowerWallModeActive = false;

            /// <summary>
            /// Every assignment invokes the listeners, even one that does not change the value;
            /// OnPowerWallOnOff is one of the listeners.
            /// </summary>
            public bool IsPowerWallModeActive
            {
                get => s_isPowerWallModeActive;
                set
                {
                    s_isPowerWallModeActive = value;
                    ActionOnPowerWallOnOff?.Invoke();
                }
            }

            private static bool s_rotatePlayerWithJoystickOne = false;

            /// <summary>
            /// The active hand starts as the left one; GetFlystickCurrentActiveHand and
            /// ReposeUnactiveHand both read this flag.
            /// </summary>
            private static bool s_currentActiveHandIsLeft = true;

            public bool IsRotatePlayerWithJoystickOne => s_rotatePlayerWithJoystickOne;

            /// <summary>
            /// Written by ActionGrabObject and read each frame by UpdateSetPowerWallMode.
            /// </summary>
            public bool IsPressedButtonGrabObjects { get; set; }

            /// <summary>
            /// Written by ActionSelectObject and read each frame by UpdateSetPowerWallMode.
            /// </summary>
            public bool IsPressedButtonSelectObject { get; set; }

            // Test bouton flysticks
            public bool FlystickRedButton2IsHeldDown = false;
            /// <summary>
            /// Passed by ref to ExecutePowerWallButtonLogic, so a release only acts after a
            /// matching press.
            /// </summary>
            public bool FlystickBlackButton3IsHeldDown = false;
            public bool FlystickGrayButton5IsHeldDown = false;
            public bool FlystickJoystickButton6IsHeldDown = false;
            public bool FlystickWhiteLeftButton7IsHeldDown = false;
            public bool FlystickWhiteRightButton8IsHeldDown = false;

            // Real user plan horizontal or not
            public bool m_isRealPlanHorizontal = true;

            // flystick plan horizontal or not
            public bool m_isFlysticklPlanHorizontal = true;


            /// <summary>
            /// Raw flystick joystick value written by OnMoveVirtual and passed to
            /// OnFlystickJoystick on each gamepad frame.
            /// </summary>
            public Vector2 m_flystickJoystickValue = new Vector2();

            /// <summary>
            /// Written by OnMoveFlystick and added into m_currentFlystickPosition at 0.05 per unit
            /// per frame.
            /// </summary>
            public Vector2 m_flystickMovementIncrement = new Vector2();

            /// <summary>
            /// Written by OnRealMoveUser and added into the glasses position at 0.1 per unit per
            /// frame, after the camera-axis weighting.
            /// </summary>
            public Vector2 m_playerRealMovementIncrement = new Vector2();


            /// <summary>
            /// The simulated glasses start 1.8 up and 2 back, and the flystick starts at the
            /// origin.
            /// </summary>
            public Vector3 m_currentGlassesPosition = new Vector3(0, 1.8f, -2);
            public Vector3 m_currentFlystickPosition = new Vector3();


            /// <summary>
            /// True while the hand menu sits in front of the user. Switching hands or leaving
            /// powerwall mode returns it to the hand first.
            /// </summary>
            public bool NovaWatchIsInFrontOfUser { get; set; }

            /// <summary>
            /// Set by SetPowerWallMode(true); nothing here clears it.
            /// </summary>
            public bool IsPowerWallModeStartedOnce { get; set; }

            private Action ActionOnPowerWallOnOff;
            
            private Action ActionResetVerticalOrientation;

            #region Delegates/Suscribe/UnSuscribe

            public void AddListenerActionOnPowerWallOnOff(Action actionToSubscribe)
            {
                ActionOnPowerWallOnOff += actionToSubscribe;
            }

            public void RemoveListenerActionOnPowerWallOnOff(Action actionToSubscribe)
            {
                ActionOnPowerWallOnOff -= actionToSubscribe;
            }

            #endregion
            
            #region Object Action Powerwall
            
            /// <summary>
            /// Toggles whether joystick one rotates or translates the player; OnFlystickJoystick
            /// reads the flag.
            /// </summary>
            public void SwitchTranslateRotatePlayerWithJoystickOne()
            {
                s_rotatePlayerWithJoystickOne = !s_rotatePlayerWithJoystickOne;
            }

            #endregion


            #region Personal method for powerwall

            /// <summary>
            /// The menu is returned before the flag flips, while GetFlystickCurrentActiveHand still
            /// yields the old hand. Afterwards the newly inactive hand is parked with no head
            /// offset.
            /// </summary>
            public void SwitchHandsWithJoystickOne()
            {
                if (NovaWatchIsInFrontOfUser)
                {
                    s_PowerWallDataInstance.GetFlystickCurrentActiveHand().ReturnNovaHandMenuToHand();
                    NovaWatchIsInFrontOfUser = false;
                }
                s_currentActiveHandIsLeft = !s_currentActiveHandIsLeft;
                ReposeUnactiveHand(Vector3.zero);
            }

            /// <summary>
            /// Seconds of real time a hold must last before a reset fires.
            /// </summary>
            private float m_neccesaryTimeForVerticalOrientationReset = 2f;
            
            private float m_startTimeForVerticalOrientaiotnReset = 0f;
            
            /// <summary>
            /// Rest offsets in the hand's local space: x +0.25 for the right hand and -0.25 for the
            /// left, both with y -0.45 and z 0.25. The head offset is added on top.
            /// </summary>
            private Vector3 m_handReposePositionRight = new Vector3(0.25f, -0.45f, 0.25f);

            /// <summary>
            /// Rotation is reset to identity along with the position.
            /// </summary>
            private void SetLeftHandOnReposePosition(Vector3 headLocalOffset)
            {
                ((VSPlayer.Instance.leftHand as VSHand).transform).SetLocalPositionAndRotation(m_handReposePositionLeft + headLocalOffset, Quaternion.identity);
            }
            

            private Vector3 m_handReposePositionLeft = new Vector3(-0.25f, -0.45f, 0.25f);
            
            
            private void SetRightHandOnReposePosition(Vector3 headLocalOffset)
            {
                ((VSPlayer.Instance.rightHand as VSHand).transform).SetLocalPositionAndRotation(m_handReposePositionRight + headLocalOffset, Quaternion.identity);
            }

            /// <summary>
            /// Chooses by the static flag; the result is null when the player's hand is not a
            /// VSHand.
            /// </summary>
            public VSHand GetFlystickCurrentActiveHand()
            {
                if (s_currentActiveHandIsLeft)
                {
                    return VSPlayer.Instance.leftHand as VSHand;
                }
                else
                {
                    return VSPlayer.Instance.rightHand as VSHand;
                }
            }
            

            /// <summary>
            /// Parks the hand not in use, offset by the glasses' local position so that it follows
            /// the simulated head.
            /// </summary>
            public void ReposeUnactiveHand(Vector3 headLocalOffset)
            {
                if (s_currentActiveHandIsLeft)
                {
                    SetRightHandOnReposePosition(headLocalOffset);
                }
                else
                {
                    SetLeftHandOnReposePosition(headLocalOffset);
                }
            }

            /// <summary>
            /// Marks the start of a hold; VerticalOrientationResetHoldCheck measures from here.
            /// </summary>
            public void VerticalOrientationResetStart()
            {
                m_startTimeForVerticalOrientaiotnReset = Time.realtimeSinceStartup;
            }

            /// <summary>
            /// Fires once per full period and restarts the timer. Holding for 5 s with the 2 s
            /// period fires at about 2 s and 4 s. Without a prior Start call the timer counts from
            /// 0, the start of the app.
            /// </summary>
            public void VerticalOrientationResetHoldCheck()
            {
                if (Time.realtimeSinceStartup - m_startTimeForVerticalOrientaiotnReset > m_neccesaryTimeForVerticalOrientationReset)
                {
                    ActionResetVerticalOrientation?.Invoke();
                    m_startTimeForVerticalOrientaiotnReset = Time.realtimeSinceStartup;
                }
            }

            public void AddListenerActionResetVerticalOrientation(Action actionToSubscribe)
            {
                ActionResetVerticalOrientation += actionToSubscribe;
            }

            public void RemoveListenerActionResetVerticalOrientation(Action actionToSubscribe)
            {
                ActionResetVerticalOrientation -= actionToSubscribe;
            }
            
            #endregion
        }

        /// <summary>
        /// Listener for the mode flag. It puts GrabGrip, Grab and Action1 into or out of powerwall
        /// mode for the left hand, right hand and Any sources. On exit it returns the hand menu if
        /// it is out; on entry it parks the inactive hand.
        /// </summary>
        private void OnPowerWallOnOff()
        {
            var isPowerWallModeActive = s_PowerWallDataInstance.IsPowerWallModeActive;
            if (GrabGrip != null)
            {
                GrabGrip.SetPowerWallMode(VSPlayer.Instance.leftHand.handType, isPowerWallModeActive);
                GrabGrip.SetPowerWallMode(VSPlayer.Instance.rightHand.handType, isPowerWallModeActive);
                GrabGrip.SetPowerWallMode(SteamVR_Input_Sources.Any, isPowerWallModeActive);
            }
            if (Grab != null)
            {
                Grab.SetPowerWallMode(VSPlayer.Instance.leftHand.handType, isPowerWallModeActive);
                Grab.SetPowerWallMode(VSPlayer.Instance.rightHand.handType, isPowerWallModeActive);
                Grab.SetPowerWallMode(SteamVR_Input_Sources.Any, isPowerWallModeActive);
            }
            if (Action1 != null)
            {
                Action1.SetPowerWallMode(VSPlayer.Instance.leftHand.handType, isPowerWallModeActive);
                Action1.SetPowerWallMode(VSPlayer.Instance.rightHand.handType, isPowerWallModeActive);
                Action1.SetPowerWallMode(SteamVR_Input_Sources.Any, isPowerWallModeActive);
            }
            
            if (!isPowerWallModeActive && s_PowerWallDataInstance.NovaWatchIsInFrontOfUser)
            {
                s_PowerWallDataInstance.GetFlystickCurrentActiveHand().ReturnNovaHandMenuToHand();
                s_PowerWallDataInstance.NovaWatchIsInFrontOfUser = false;
            }
            
            if (isPowerWallModeActive)
            {
                s_PowerWallDataInstance.ReposeUnactiveHand(Vector3.zero);
            }
        }
        
        
        /// <summary>
        /// The flag setter fires the listeners first, then SteamVR pose behaviours are turned off
        /// for powerwall (on otherwise), then the PlayerInput action map switches. It needs
        /// _instance set and a PlayerInput on the same GameObject whose actions contain both map
        /// names.
        /// </summary>
        public static void SetPowerWallMode(bool isOn)
        {
            s_PowerWallDataInstance.IsPowerWallModeActive = isOn;
            SetHandsBehaviourPose(!isOn);
            if (isOn)
            {
                s_PowerWallDataInstance.IsPowerWallModeStartedOnce = true;
                // Pushes the stored glasses position at once, so the camera holder starts there
                // instead of waiting for the next gamepad frame.
                if (_instance.m_isGamepadConnected)
                {
                    _instance.OnHeadGlassesTransformUpdate((int)EPowerwallBodyParts.Glasses, s_PowerWallDataInstance.m_currentGlassesPosition, Quaternion.identity);
                }

                _instance.GetComponent<PlayerInput>().SwitchCurrentActionMap("Powerwall");
            }
            else
            {
                _instance.GetComponent<PlayerInput>().SwitchCurrentActionMap("DesktopInput");
            }
        }
        
        /// <summary>
        /// Applies the same flag to both hands' SteamVR pose behaviours.
        /// </summary>
        private static void SetHandsBehaviourPose(bool setActive)
        {
            var player = VSPlayer.Instance;
            (player.leftHand as VSHand).SteamVRBehaviourPoseSetActive(setActive);
            (player.rightHand as VSHand).SteamVRBehaviourPoseSetActive(setActive);
        }
        
        /// <summary>
        /// Also copies the flag into SteamVR.IsPowerWallModeActive on every call, so that field is
        /// updated only when this getter is read.
        /// </summary>
        public static bool IsPowerWallMode()
        {
            SteamVR.IsPowerWallModeActive = s_PowerWallDataInstance.IsPowerWallModeActive;
            return s_PowerWallDataInstance.IsPowerWallModeActive;
        }
        
        public static bool IsPowerWallModeStartedOnce()
        {
            return s_PowerWallDataInstance.IsPowerWallModeStartedOnce;
        }

        public static bool IsFlystickMapsToRotationPowerWall()
        {
            return s_PowerWallDataInstance.IsRotatePlayerWithJoystickOne;
        }
        
        public static bool IsNovaWatchIsInFrontOfUserPowerWall()
        {
            return s_PowerWallDataInstance.NovaWatchIsInFrontOfUser;
        }
        
        
        /// <summary>
        /// Thin static wrappers over the listeners held by the shared PowerWallData.
        /// </summary>
        public static void AddListenerOnPowerWallOnOff(Action actionToSuscribe)
        {
            s_PowerWallDataInstance.AddListenerActionOnPowerWallOnOff(actionToSuscribe);
        }

        public static void RemoveListenerOnPowerWallOnOff(Action actionToUnsuscribe)
        {
            s_PowerWallDataInstance.RemoveListenerActionOnPowerWallOnOff(actionToUnsuscribe);
        }

        public static void AddListenerOnFlystickResetVerticalOrientation(Action actionToSuscribe)
        {
            s_PowerWallDataInstance.AddListenerActionResetVerticalOrientation(actionToSuscribe);
        }

        public static void RemoveListenerOnFlystickResetVerticalOrientation(Action actionToUnsuscribe)
        {
            s_PowerWallDataInstance.RemoveListenerActionResetVerticalOrientation(actionToUnsuscribe);
        }
        
        
        
        /// <summary>
        /// Trigger and blue button pass their press state straight through; the other flystick
        /// buttons act once on release through ExecutePowerWallButtonLogic.
        /// </summary>
        public void OnFlystickButton1_Trigger(int buttonId, bool isPressed, int flystickId)
        {
            ActionGrabObject(isPressed);
        }

        public void OnFlystickButton2_RedButton(int buttonId, bool isPressed, int flystickId)
        {
            Action onReleaseFunc = () => 
            {
                ActionChangeModeNavigation();
            };
            // onPress is null for every button routed through ExecutePowerWallButtonLogic, so only
            // the release does anything.
            ExecutePowerWallButtonLogic(isPressed, ref s_PowerWallDataInstance.FlystickRedButton2IsHeldDown, null, onReleaseFunc);
        }

        public void OnFlystickButton3_BlackButton(int buttonId, bool isPressed, int flystickId)
        {
            Action onReleaseFunc = () => 
            {
                ActionSwitchTranslateRotatePlayer();
            };
            ExecutePowerWallButtonLogic(isPressed,ref s_PowerWallDataInstance.FlystickBlackButton3IsHeldDown, null, onReleaseFunc);
        }
        
        public void OnFlystickButton4_BlueButton(int buttonId, bool isPressed, int flystickId)
        {
            ActionSelectObject(isPressed);
        }

        public void OnFlystickButton5_GrayButton(int buttonId, bool isPressed, int flystickId)
        {
            Action onReleaseFunc = () => 
            {
                ActionSpawnHidePalette(0.15f, GlobalManager.Instance.PowerWallManager.PaletteSpawnDistance);
            };
            ExecutePowerWallButtonLogic(isPressed,ref s_PowerWallDataInstance.FlystickGrayButton5IsHeldDown, null, onReleaseFunc);
        }

        public void OnFlystickButton6_JoystickButton(int buttonId, bool isPressed, int flystickId)
        {
            Action onReleaseFunc = () => 
            {
                ActionRemiseHauteurHomme();
            };
            ExecutePowerWallButtonLogic(isPressed,ref s_PowerWallDataInstance.FlystickJoystickButton6IsHeldDown, null, onReleaseFunc);
        }

        public void OnFlystickButton7_WhiteLeft(int buttonId, bool isPressed, int flystickId)
        {
            Action onReleaseFunc = () => 
            {
                ActionSpawnMontreInFrontUser(0.05f, GlobalManager.Instance.PowerWallManager.MontreSpawnDistance);
            };
            ExecutePowerWallButtonLogic(isPressed,ref s_PowerWallDataInstance.FlystickWhiteLeftButton7IsHeldDown, null, onReleaseFunc);
        }

        public void OnFlystickButton8_WhiteRight(int buttonId, bool isPressed, int flystickId)
        {
            Action onReleaseFunc = () => 
            {
                ActionSwitchHands();
            };
            ExecutePowerWallButtonLogic(isPressed,ref s_PowerWallDataInstance.FlystickWhiteRightButton8IsHeldDown, null, onReleaseFunc);
        }

        /// <summary>
        /// Registered in Awake; acts only in VR powerwall mode.
        /// </summary>
        private void OnFlystickResetVerticalOrientation()
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                VSPlayer.Instance.ResetVerticalOrientationPowerWall();
            }
        }

        /// <summary>
        /// Edge detector over the held flag. onPress fires on the first pressed report, repeated
        /// pressed reports are ignored, and onRelease fires once when a release follows a press.
        /// Example: pressed, pressed, released gives one onPress and one onRelease, while a lone
        /// release gives nothing. Outside VR powerwall mode the flag is not touched.
        /// </summary>
        private void ExecutePowerWallButtonLogic(bool isPressed, ref bool colorButtonHeldVariable, Action onPress, Action onRelease)
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                if (isPressed)
                {
                    if (!colorButtonHeldVariable)
                    {
                        onPress?.Invoke();
                    }

                    colorButtonHeldVariable = true;
                }
                else
                {
                    if (colorButtonHeldVariable)
                    {
                        colorButtonHeldVariable = false;
                        onRelease?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Forwards one boolean state for one input source to the action.
        /// </summary>
        private void ExecuteLogicPowerWallActionBoolean(bool flystickButtonVariable, SteamVR_Input_Sources handUsedSource, ref SteamVR_Action_Boolean booleanAction)
        {
            booleanAction.SetStatePowerwall(handUsedSource, flystickButtonVariable);
        }

        /// <summary>
        /// Each frame in VR powerwall mode, this routes the two flystick buttons to SteamVR
        /// sources. The grab button drives GrabGrip, and the select button drives Grab and Action1.
        /// The active hand gets the button state, the other hand false, and Any the raw state.
        /// Example: right hand active with grab held gives GrabGrip left false, right true, Any
        /// true.
        /// </summary>
        private void UpdateSetPowerWallMode()
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                if (VSPlayer.Instance == null || VSPlayer.Instance.leftHand == null || VSPlayer.Instance.rightHand == null)
                {
                    return;
                }
                
                bool grabObjectRbool = s_PowerWallDataInstance.IsPressedButtonGrabObjects;
                bool GripL = false;
                bool GrabGripR = false;
                bool selectObjectRbool = s_PowerWallDataInstance.IsPressedButtonSelectObject;
                bool GrabL = false;
                bool GrabR = false;
                
                // Compares the active VSHand with the player's left hand by reference.
                if (s_PowerWallDataInstance.GetFlystickCurrentActiveHand() == VSPlayer.Instance.leftHand)
                {
                    GripL = grabObjectRbool;
                    GrabL = selectObjectRbool;
                }
                else
                {
                    GrabGripR = grabObjectRbool;
                    GrabR = selectObjectRbool;
                }

                SteamVR_Input_Sources handUsedSource = SteamVR_Input_Sources.Any; 
                if (GrabGrip != null)
                {
                    ExecuteLogicPowerWallActionBoolean(GripL, VSPlayer.Instance.leftHand.handType, ref GrabGrip);
                    ExecuteLogicPowerWallActionBoolean(GrabGripR, VSPlayer.Instance.rightHand.handType, ref GrabGrip);
                    ExecuteLogicPowerWallActionBoolean(grabObjectRbool, handUsedSource, ref GrabGrip);
                }

                if (Grab != null)
                {
                    ExecuteLogicPowerWallActionBoolean(GrabL, VSPlayer.Instance.leftHand.handType, ref Grab);
                    ExecuteLogicPowerWallActionBoolean(GrabR, VSPlayer.Instance.rightHand.handType, ref Grab);
                    ExecuteLogicPowerWallActionBoolean(selectObjectRbool, handUsedSource, ref Grab);
                }

                if (Action1 != null)
                {
                    ExecuteLogicPowerWallActionBoolean(GrabL, VSPlayer.Instance.leftHand.handType, ref Action1);
                    ExecuteLogicPowerWallActionBoolean(GrabR, VSPlayer.Instance.rightHand.handType, ref Action1);
                    ExecuteLogicPowerWallActionBoolean(selectObjectRbool, handUsedSource, ref Action1);
                }
            }
        }

        /// <summary>
        /// Outside VR powerwall mode the stored press state is left as it was.
        /// </summary>
        private void ActionGrabObject(bool isPressed)
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                s_PowerWallDataInstance.IsPressedButtonGrabObjects = isPressed;
            }
        }

        private void ActionSelectObject(bool isPressed)
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                s_PowerWallDataInstance.IsPressedButtonSelectObject = isPressed;
            }
        }
        
        /// <summary>
        /// Started maps to pressed and Canceled to released; Performed is ignored.
        /// </summary>
        public void OnFlystickGrab(InputAction.CallbackContext context)
        {
            switch (context.phase)
            {
                case InputActionPhase.Started:
                    ActionGrabObject(true);
                    break;
                case InputActionPhase.Canceled:
                    ActionGrabObject(false);
                    break;
            }
        }
        
        public void OnFlystickValidate(InputAction.CallbackContext context)
        {
            switch (context.phase)
            {
                case InputActionPhase.Started:
                    ActionSelectObject(true);
                    break;
                case InputActionPhase.Canceled:
                    ActionSelectObject(false);
                    break;
            }
        }

        /// <summary>
        /// Does nothing when no configuration menu is returned, thanks to the null-conditional
        /// call.
        /// </summary>
        private void ActionTeleportSiteHome()
        {
            GlobalManager.Instance.ConfigManager.VSConfigurationIhmManager.GetConfigurationMenu()?.TeleportToProjectOrToHomeViSu();
        }
        
        /// <summary>
        /// After switching, asks the powerwall manager to refresh its info.
        /// </summary>
        private void ActionSwitchHands()
        {
            s_PowerWallDataInstance.SwitchHandsWithJoystickOne();
            GlobalManager.Instance.PowerWallManager.InvokeActionPowerWallRefreshInfos();
        }
        
        public void OnSwitchFlystickHand(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            ActionSwitchHands();
        }

        /// <summary>
        /// Runs only in the white room or point cloud application mode.
        /// </summary>
        private void ActionRemiseHauteurHomme()
        {
            if (AppState.GetApplicationMode() == AppState.PossibleStates.WHITE_ROOM || AppState.GetApplicationMode() == AppState.PossibleStates.POINT_CLOUD_MODE)
            {
                VSHumainHeightBehaviour.SetUserHeadToHumanHeightViaAutomaticPicking(10f, true, VSPlayer.Instance.hmdTransform.position);
            }
        }

        /// <summary>
        /// Works as a toggle: a menu that is out returns to the active hand; otherwise the menu is
        /// placed in front of the user with the given vertical offset and distance.
        /// </summary>
        private void ActionSpawnMontreInFrontUser(float offsetY, float distanceZfromPlayer)
        {
            VSHand currentActiveHand = s_PowerWallDataInstance.GetFlystickCurrentActiveHand();
            if(s_PowerWallDataInstance.NovaWatchIsInFrontOfUser)
            {
                currentActiveHand.ReturnNovaHandMenuToHand();
                s_PowerWallDataInstance.NovaWatchIsInFrontOfUser = false;
                return;
            }
            else
            {
                currentActiveHand.SetNovaHandMenuInFrontOfUser(offsetY, distanceZfromPlayer);
                s_PowerWallDataInstance.NovaWatchIsInFrontOfUser = true;
            }
        }

        /// <summary>
        /// Switches flystick movement in UpdatePowerWallInputs between the x/z and x/y planes.
        /// </summary>
        public void OnSwitchFlystickPlane(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            s_PowerWallDataInstance.m_isFlysticklPlanHorizontal = !s_PowerWallDataInstance.m_isFlysticklPlanHorizontal;
        }

        public void OnMoveFlystick(InputAction.CallbackContext context)
        {
            s_PowerWallDataInstance.m_flystickMovementIncrement = context.ReadValue<Vector2>();
        }

        /// <summary>
        /// Passes two callbacks to UserManager.SwitchPaletteStateWithoutInput, one moving the
        /// palette to the given offset and distance and one detaching it from the hand; that method
        /// decides which one runs.
        /// </summary>
        private void ActionSpawnHidePalette(float offsetY, float distanceZfromPlayer)
        {
            UserManager.SwitchPaletteStateWithoutInput(() =>
            {
                UserManager.MovePalette(offsetY, distanceZfromPlayer);
            }, () =>{UserManager.DetachPaletteFromHand();});
        }

        public void OnTogglePalette(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            ActionSpawnHidePalette(0.15f, GlobalManager.Instance.PowerWallManager.PaletteSpawnDistance);
        }

        public void OnToggleWatch(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            ActionSpawnMontreInFrontUser(0.05f, GlobalManager.Instance.PowerWallManager.MontreSpawnDistance);
        }

        private void ActionSwitchTranslateRotatePlayer()
        {
            s_PowerWallDataInstance.SwitchTranslateRotatePlayerWithJoystickOne();
            GlobalManager.Instance.PowerWallManager.InvokeActionPowerWallRefreshInfos();
        }

        /// <summary>
        /// Stores the value of every phase, so the joystick keeps driving movement on each gamepad
        /// frame until a new value arrives.
        /// </summary>
        public void OnMoveVirtual(InputAction.CallbackContext context)
        {
            s_PowerWallDataInstance.m_flystickJoystickValue = context.ReadValue<Vector2>();
        }

        /// <summary>
        /// Same toggle as the black button, but without asking the powerwall manager to refresh.
        /// </summary>
        public void OnSwitchVirtualAction(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            s_PowerWallDataInstance.SwitchTranslateRotatePlayerWithJoystickOne();
        }

        public void OnTeleportToProjectHome(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            ActionTeleportSiteHome();
        }
        
        /// <summary>
        /// Switches simulated glasses movement between the x/z and x/y planes.
        /// </summary>
        public void OnSwitchRealUserPlan(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled) return;
            s_PowerWallDataInstance.m_isRealPlanHorizontal = !s_PowerWallDataInstance.m_isRealPlanHorizontal;
        }

        public void OnRealMoveUser(InputAction.CallbackContext context)
        {
            s_PowerWallDataInstance.m_playerRealMovementIncrement = context.ReadValue<Vector2>();
        }
        
        #region NavigationMode
        
        /// <summary>
        /// Horizontal becomes vertical and any other mode becomes horizontal, set in both the
        /// global and right-hand modes. The right hand then takes the right-hand mode and the left
        /// hand the global one before the info refresh.
        /// </summary>
        private void ActionChangeModeNavigation()
        {
            if (GlobalManager.Instance.ConfigManager.NavigationMode == MoveManager.MovementMode.HorizontalNavigation)
            {
                GlobalManager.Instance.ConfigManager.NavigationMode = MoveManager.MovementMode.VerticalNavigation;
                GlobalManager.Instance.ConfigManager.NavigationModeRightHand = MoveManager.MovementMode.VerticalNavigation;
            }
            else
            {
                GlobalManager.Instance.ConfigManager.NavigationMode = MoveManager.MovementMode.HorizontalNavigation;
                GlobalManager.Instance.ConfigManager.NavigationModeRightHand = MoveManager.MovementMode.HorizontalNavigation;
            }

            VSPlayer vsPlayer = VSPlayer.Instance;
            var rightHand = vsPlayer.rightHand as VSHand;
            var leftHand = vsPlayer.leftHand as VSHand;
            rightHand.NavigationHolder.SelectedNavMode = GlobalManager.Instance.ConfigManager.NavigationModeRightHand;
            leftHand.NavigationHolder.SelectedNavMode = GlobalManager.Instance.ConfigManager.NavigationMode;
            GlobalManager.Instance.PowerWallManager.InvokeActionPowerWallRefreshInfos();
        }

        /// <summary>
        /// Sets only the global mode and the active hand's navigation mode; NavigationModeRightHand
        /// keeps its value.
        /// </summary>
        public void OnSetHorizontalMode(InputAction.CallbackContext context)
        {
            if(context.phase != InputActionPhase.Canceled) return;
            VSHand wishedHand = s_PowerWallDataInstance.GetFlystickCurrentActiveHand();
            GlobalManager.Instance.ConfigManager.NavigationMode = MoveManager.MovementMode.HorizontalNavigation;
            wishedHand.NavigationHolder.SelectedNavMode = MoveManager.MovementMode.HorizontalNavigation;
        }

        public void OnSetVerticalMode(InputAction.CallbackContext context)
        {
            if(context.phase != InputActionPhase.Canceled) return;
            VSHand wishedHand = s_PowerWallDataInstance.GetFlystickCurrentActiveHand();
            GlobalManager.Instance.ConfigManager.NavigationMode = MoveManager.MovementMode.VerticalNavigation;
            wishedHand.NavigationHolder.SelectedNavMode = MoveManager.MovementMode.VerticalNavigation;
        }
        #endregion
        #endregion Powerwall

        #endregion Clavier

        /// <summary>
        /// A LeftHand source picks the left hand, and any other source, Any included, picks the
        /// right. A null hand is logged and still passed to OnActivate.
        /// </summary>
        private void HumanHeightInput(SteamVR_Action_Boolean actionBoolean, SteamVR_Input_Sources source)
        {
            VSHand touchingHand = source == SteamVR_Input_Sources.LeftHand ? VSPlayer.Instance.leftHand as VSHand : VSPlayer.Instance.rightHand as VSHand;
            if (touchingHand == null) { Debug.LogError("[InputManager] Couldn't get VSHand from VSPlayer.hands"); }

            m_humainHeightBehaviour.OnActivate(touchingHand);
        }

        /// <summary>
        /// Handles only the glasses body part, and the rotation argument is not applied. It moves
        /// the powerwall camera holder when one exists, then re-parks the inactive hand relative to
        /// the new head position.
        /// </summary>
        public void OnHeadGlassesTransformUpdate(int bodyPartId, Vector3 bodyPartLocalPosition, Quaternion bodyPartLocalRotation)
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                if (bodyPartId == (int)EPowerwallBodyParts.Glasses)
                {
                    if (GlobalManager.Instance.PowerWallManager.PowerwallCamHolder)
                    {
                        GlobalManager.Instance.PowerWallManager.PowerwallCamHolder.localPosition = bodyPartLocalPosition;
                    }

                    s_PowerWallDataInstance.ReposeUnactiveHand(bodyPartLocalPosition);
                }
            }
        }

        /// <summary>
        /// Moves the active hand to the flystick pose, then calls UpdateValue on the pose action
        /// for that hand's type.
        /// </summary>
        public void OnFlystickTransformUpdate(int flystickId, Vector3 flystickLocalPosition, Quaternion flystickLocalRotation)
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                if (flystickId == (int)EPowerWallFlysticks.FlystickOne)
                {
                    s_PowerWallDataInstance.GetFlystickCurrentActiveHand().transform.SetLocalPositionAndRotation(flystickLocalPosition, flystickLocalRotation);
                    s_PowerWallDataInstance.GetFlystickCurrentActiveHand().trackedObject.poseAction[s_PowerWallDataInstance.GetFlystickCurrentActiveHand().handType].UpdateValue();
                }
            }
        }

        /// <summary>
        /// Joystick one either rotates the player, scaled per axis by FlystickRotationSpeed, or
        /// moves it unscaled, never both. Example: a speed of (2, 0.5) and input (0.4, 1) in rotate
        /// mode give (0.8, 0.5).
        /// </summary>
        public void OnFlystickJoystick(float joystickX, float joystickY, int flystickId)
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                if (GlobalManager.Instance.PowerWallManager != null)
                {
                    if (flystickId == (int)EPowerWallFlysticks.FlystickOne)
                    {
                        Vector2 joystickValue;
                        if(s_PowerWallDataInstance.IsRotatePlayerWithJoystickOne)
                        {
                            joystickValue = new Vector2(joystickX * GlobalManager.Instance.PowerWallManager.FlystickRotationSpeed.x, joystickY * GlobalManager.Instance.PowerWallManager.FlystickRotationSpeed.y);
                            ChooseRotateDirection.SetAxisByPowerWall(s_PowerWallDataInstance.GetFlystickCurrentActiveHand().handType, joystickValue);
                        }
                        else
                        {
                            joystickValue = new Vector2(joystickX,  joystickY);
                            ChooseMoveDirection.SetAxisByPowerWall(s_PowerWallDataInstance.GetFlystickCurrentActiveHand().handType, joystickValue);
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Direct movement entry, unaffected by the rotate/translate toggle.
        /// </summary>
        public void FlystickMovement(Vector2 movement, int flystickId)
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                if (GlobalManager.Instance.PowerWallManager != null)
                {
                    if (flystickId == (int)EPowerWallFlysticks.FlystickOne)
                    {
                        ChooseMoveDirection.SetAxisByPowerWall(s_PowerWallDataInstance.GetFlystickCurrentActiveHand().handType, movement);
                    }
                }
            }
        }

        /// <summary>
        /// Direct rotation entry; unlike the joystick path, no speed scaling is applied.
        /// </summary>
        public void FlystickRotation(Vector2 rotation, int flystickId)
        {
            if (IsVRMode() && s_PowerWallDataInstance.IsPowerWallModeActive)
            {
                if (GlobalManager.Instance.PowerWallManager != null)
                {
                    if (flystickId == (int)EPowerWallFlysticks.FlystickOne)
                    {
                        ChooseRotateDirection.SetAxisByPowerWall(s_PowerWallDataInstance.GetFlystickCurrentActiveHand().handType, rotation);
                    }
                }
            }
        }

        /// <summary>
        /// Static access to the active hand; it is null when the player's hand is not a VSHand.
        /// </summary>
        public static VSHand GetActiveHandPowerWall()
        {
            return s_PowerWallDataInstance.GetFlystickCurrentActiveHand();
        }
    }
}
