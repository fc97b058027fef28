/*
 * Moves UI elements between the main window and extra physical displays in a Unity app on Windows,
 * and watches how many monitors are connected. The constructor registers with GlobalManager, and
 * Initialize then resets to windowed mode, starts a coroutine that counts monitors through user32
 * every three seconds, and creates the root object that holds per-display containers.
 * SendUiToDisplay remembers each element's first parent and reparents it into a container for the
 * target display, creating that container on first use, and the first creation switches the app to
 * exclusive fullscreen. Events signal monitors being unplugged or plugged while multi-screen mode
 * is on, and separate helpers clip or release the cursor to one monitor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cryptlex;
using Script.IHM.Desktop;
using Script.MultiScreen;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Script.General.Managers
{
    [Serializable]
    public class MultiScreenManager : VSGenericManager
    {
        private GlobalManager m_globalManager; // Bridge to reach to GlobalManager    
        /// <summary>
        /// Instantiated once per extra display under the multi-screen root, and it must carry an
        /// ExtraDisplayCanvasContainer component, which is read right after instantiation.
        /// </summary>
        [SerializeField] private GameObject m_extraDisplayCanvasContainerPrefab;

        /// <summary>
        /// True until the first extra display is activated; it gates the one-time fullscreen switch
        /// and start-up notifications, and nothing shown sets it back to true.
        /// </summary>
        private bool m_doItOnce = true;
        /// <summary>
        /// Created in Initialize, so Initialize must run before any extra display is activated,
        /// since containers are parented here.
        /// </summary>
        private GameObject m_multiScreenGORoot;

        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once FieldCanBeMadeReadOnly.Local
        private Dictionary<int, ExtraDisplayCanvasContainer> m_dictExtraDisplayCanvasContainer = new Dictionary<int, ExtraDisplayCanvasContainer>();
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once FieldCanBeMadeReadOnly.Local
        private Dictionary<Transform, Transform> m_dictOriginalParents = new Dictionary<Transform, Transform>();

        // IS TRUE FULLSCREEN MULTI SCREEN MODE ACTIVATED
        private bool m_multiScreenModeIsOn;
        // NUMBER OF DISPLAY (HDMI for instance)
        private int m_numberActivatedDisplays = 1;

        // Keep track on which display the mouse is currently ON
        private int m_mouseCurrentDisplayId = 0;

        /// <summary>
        /// Cached so the polling loop does not allocate a new wait object on every cycle.
        /// </summary>
        private readonly WaitForSeconds waitFor3Seconds = new WaitForSeconds(3f);

        /// <summary>
        /// Registration happens at construction, so the passed GlobalManager must already exist;
        /// Initialize is called later, separately.
        /// </summary>
        public MultiScreenManager(GlobalManager instance)
        {
            m_globalManager = instance;
            m_globalManager.Register(this);
        }

        // =========== Getter // Setter ===========
        public bool MultiScreenModeIsOn => m_multiScreenModeIsOn;

        /// <summary>
        /// Raised by the polling coroutine when the monitor count drops while multi-screen mode is
        /// on, and on demand by ForceSendDesktopTabletsToMainDispay.
        /// </summary>
        public event Action ActionUnpluggedAtLeastOneConnectedMonitor;
        /// <summary>
        /// Raised by the polling coroutine when the monitor count rises while multi-screen mode is
        /// on.
        /// </summary>
        public event Action ActionPluggedDisplay;
        // =========== Getter // Setter ===========

        //MULTI MONITOR MANAGER
        [DllImport("user32.dll")]
        static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumDelegate lpfnEnum, IntPtr dwData);

        /// <summary>
        /// Callback called once per monitor by EnumDisplayMonitors; returning false would stop the
        /// enumeration early.
        /// </summary>
        delegate bool MonitorEnumDelegate(IntPtr hMonitor, IntPtr hdcMonitor, IntPtr lprcMonitor, IntPtr dwData);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        /// <summary>
        /// Matches the Win32 MONITORINFO layout; cbSize must hold the struct size before
        /// GetMonitorInfo is called, as done at each use below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        /// <summary>
        /// Win32 rectangle in virtual-screen pixels; width is right minus left and height is bottom
        /// minus top.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        // MULTI SCREEN LOCK CURSOR IN MANAGER              
        [DllImport("user32.dll")]
        static extern bool ClipCursor(ref RECT rect);

        /// <summary>
        /// Overload used to pass a null pointer, which releases any cursor clip.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ClipCursor(IntPtr rect);

        // UPDATE THE MOUSE HOVERED CANVAS MULTISCREEN
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// Returns the handle of the monitor for a screen point; the flag chooses the fallback when
        /// the point lies on no monitor.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        // ENUM TO DEFINE TYPE OF UI TO SEND TO ANOTHER DISPLAY
        public enum MultiScreenUiTypes
        {
            OutilsTablets = 0, ConfigurationIHM = 1, DesktopUIOverlay = 2,
        }

        // STRUCT FOR DLL CALL
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Win32 flag telling MonitorFromPoint to return the nearest monitor instead of none.
        /// </summary>
        const uint MONITOR_DEFAULTTONEAREST = 2;

        // =================================================

        public override void Initialize()
        {
            // Order matters: windowed mode is forced first, then polling starts, then the root
            // object is created before Initialized is set.
            Debug.Log("[MultiScreenManager] Initializing MultiScreenManager");

            // Reset to Windowed by Default
            ResetToWindowedMode();

            // Start check monitors
            m_globalManager.StartCoroutine(CoroutineCheckConnectedDisplays());

            // Create Root GO to handle multi screen
            m_multiScreenGORoot = new GameObject("BRAVOVAN_MultiScreen_Root");

            // Set Initialized to True
            Initialized = true;
        }

        public override void Destroy()
        {
            Debug.Log("[MultiScreenManager] Destroying MultiScreenManager ... Not a good idea unless you are closing ViSu too");
            // Windowed mode is restored so the app does not remain in exclusive fullscreen across
            // displays.
            ResetToWindowedMode();

            // Set Initialized to False
            Initialized = false;
        }

        public override void Quit()
        {
            base.Quit();
            ResetToWindowedMode();
        }

        /// <summary>
        /// Both the mode and the fullscreen flag are set, so Unity leaves fullscreen whatever mode
        /// was active.
        /// </summary>
        private void ResetToWindowedMode()
        {
            Screen.fullScreenMode = FullScreenMode.Windowed;
            Screen.fullScreen = false;
        }

        /// <summary>
        /// Endless loop driven by GlobalManager. Example: m_numberActivatedDisplays starts at 1;
        /// with mode off, a first poll of 3 monitors just stores 3; later, with mode on, a poll of
        /// 2 raises the unplug event and a notification, and a poll back to 3 raises the plug
        /// event.
        /// </summary>
        private System.Collections.IEnumerator CoroutineCheckConnectedDisplays()
        {
            while (true)
            {
                // CHECK NUMBER OF MONITORS IE 3 SECONDS
                yield return waitFor3Seconds;

                // Counts monitors through Win32 enumeration, not Unity's Display list.
                int finalNumberOfMonitors = GetMonitorsCount();
                if (m_multiScreenModeIsOn && finalNumberOfMonitors < m_numberActivatedDisplays)
                {
                    // SOME MONITORS HAVE BEEN REMOVED
                    ActionUnpluggedAtLeastOneConnectedMonitor?.Invoke();
                    NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("MultiScreen", "UnpluggedMonitor"), 20);
                }

                if (m_multiScreenModeIsOn && finalNumberOfMonitors > m_numberActivatedDisplays)
                {
                    ActionPluggedDisplay?.Invoke();
                }

                // Stored every cycle so each change fires its event only once, on the poll that
                // sees it.
                m_numberActivatedDisplays = finalNumberOfMonitors;
            }
        }

        /// <summary>
        /// Raises the unplug event with no monitor change, so listeners react as if a monitor had
        /// been removed.
        /// </summary>
        public void ForceSendDesktopTabletsToMainDispay()
        {
            ActionUnpluggedAtLeastOneConnectedMonitor?.Invoke();
        }

        public void SendUiToDisplay(int displayId, Transform uiElementTr, MultiScreenUiTypes typeOfTheUi)
        {
            // Unity's Display list holds at most 8 entries, so ids 0 to 7 are accepted.
            if (displayId > 7)
            {
                // Documentation of Display Class says that the Maximum is 8
                Debug.LogError("[SendUiToDisplay] Unity's Documentation says that the Max is 8 Displays");
                return;
            }

            // Only the first parent is stored, so an element moved between several extra displays
            // still returns to where it started.
            if (!m_dictOriginalParents.ContainsKey(uiElementTr))
            {
                m_dictOriginalParents[uiElementTr] = uiElementTr.parent;
            }

            bool isPowerwall = InputManager.IsPowerWallModeStartedOnce();
            // In power-wall mode the ids are shifted by one, so displayId 1 maps to the main
            // display; the container lookup below still uses the unshifted displayId.
            int adjustedDisplayId = isPowerwall ? displayId - 1 : displayId;

            // default display its the main display, no need to activate it or anything
            if (adjustedDisplayId == 0)
            {
                // Sending to the main display just restores the remembered parent; no container or
                // display activation is needed.
                uiElementTr.SetParent(m_dictOriginalParents[uiElementTr], false);
                return;
            }

            if (!m_dictExtraDisplayCanvasContainer.ContainsKey(displayId))
            {
                // Unity runs a coroutine's body up to its first yield inside StartCoroutine, so
                // the container is already stored in the dictionary when the switch below reads
                // it; only the fullscreen switch waits.
                m_globalManager.StartCoroutine(CoroutineActivateExtraDisplay(displayId));
            }

            GameObject containerGO = null;

            // Each UI type has its own slot in the display's container; an undefined enum value
            // throws.
            switch (typeOfTheUi)
            {
                case MultiScreenUiTypes.OutilsTablets:
                    containerGO = m_dictExtraDisplayCanvasContainer[displayId].GetContainerOutilsPanelHolder();
                    break;
                case MultiScreenUiTypes.ConfigurationIHM:
                    containerGO = m_dictExtraDisplayCanvasContainer[displayId].GetContainerRedesignedConfigurationIHMWithTabsVariant();
                    break;
                case MultiScreenUiTypes.DesktopUIOverlay:
                    containerGO = m_dictExtraDisplayCanvasContainer[displayId].GetContainerDefaultCanvas();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(typeOfTheUi), typeOfTheUi, null);
            }

            if (containerGO == null)
            {
                Debug.LogError("[SendUiToDisplay] containerGO cant be null !!!");
                return;
            }

            // Passing false keeps the element's local position, rotation and scale, so it is laid
            // out relative to its new container.
            uiElementTr.SetParent(containerGO.transform, false);
        }

        /// <summary>
        /// Activates the Unity display, builds its container, offsets it on the camera grid so
        /// extra displays do not overlap in world space, wires camera, canvas and hover detector to
        /// the display id, and stores it by that id.
        /// </summary>
        System.Collections.IEnumerator CoroutineActivateExtraDisplay(int displayIdToActivate)
        {
            // ACTIVATE TARGET DISPLAY
            if (IsUnityBuildExe())
            {
                Display.displays[displayIdToActivate].Activate();
            }

            // INSTANTIATE EXTRA_DISPLAY_CANVAS_CONTAINER & Position to show
            GameObject extraDisplayGO = GameObject.Instantiate(m_extraDisplayCanvasContainerPrefab, m_multiScreenGORoot.transform);
            extraDisplayGO.name = "ExtraDisplayCanvasContainer_" + displayIdToActivate;
            // Added to the prefab's local position rather than replacing it.
            extraDisplayGO.transform.localPosition += GetLocalPositionOnCamerasGrid(displayIdToActivate);

            ExtraDisplayCanvasContainer extraDisplayScript = extraDisplayGO.GetComponent<ExtraDisplayCanvasContainer>();
            extraDisplayScript.InitializeBackgroundCamera(displayIdToActivate);
            extraDisplayScript.InitializeDefaultCanvas(displayIdToActivate);
            extraDisplayScript.SetDetectorMouseHoverCanvasDisplayId(displayIdToActivate);

            m_dictExtraDisplayCanvasContainer[displayIdToActivate] = extraDisplayScript;

            // IF ITS START FIRST TIME INITIALIZE THE FULLSCREEN
            if (m_doItOnce == true)
            {
                // WAIT 2 frames for executuion
                yield return null;
                // The fullscreen switch runs two frames after the display is activated and the
                // container registered.
                yield return null;

                // Fullscreen uses the main display's native resolution.
                Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, true);
                Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
                Screen.fullScreen = true;
                m_multiScreenModeIsOn = true;
                m_doItOnce = false;

                // IF WE ARE IN WINDOWS 10 WE NEED TO WARN THE USER ABOUT HIS TASKBAR SETTINGS
                if (DetectWindowsVersionByEnvironment() == 10)
                {
                    // Extra warning shown only when DetectWindowsVersionByEnvironment reports 10.
                    NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("MultiScreen", "WarningWindows10"), 15);
                }

                NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("MultiScreen", "OnFirstStartTipKeyWindows"), 6);
            }
        }

        public bool IsUnityBuildExe()
        {
            return true;
        }

        /// <summary>
        /// Lays containers out along x, one step per display after the first. Example: displays
        /// 1920 and 2560 wide give step 2560, so display 2 sits at x 2560 and display 3 at 5120;
        /// the other branch uses steps of 1000.
        /// </summary>
        private Vector3 GetLocalPositionOnCamerasGrid(int displayIdToActivate)
        {
            if (IsUnityBuildExe())
            {
                int maximumWidthDisplay = 0;
                for (int i = 0; i < Display.displays.Length; i++)
                {
                    if (Display.displays[i].systemWidth > maximumWidthDisplay)
                    {
                        maximumWidthDisplay = Display.displays[i].systemWidth;
                    }
                }

                return new Vector3((displayIdToActivate - 1) * maximumWidthDisplay, 0, 0);
            }

            return new Vector3((displayIdToActivate - 1) * 1000, 0, 0);
        }

        /// <summary>
        /// Stores the display id set by callers; GetDesktopMouseCurrentDisplayId returns it
        /// unchanged.
        /// </summary>
        public void SetDesktopMouseCurrentDisplayId(int mouseCurrentDisplayId)
        {
            m_mouseCurrentDisplayId = mouseCurrentDisplayId;
        }

        public int GetDesktopMouseCurrentDisplayId()
        {
            return m_mouseCurrentDisplayId;
        }

        #region Getter / Utils

        /// <summary>
        /// Names are 1-based and the first is always the main display. Example: 3 enumerated
        /// monitors give Display 1 to 3; in power-wall mode the last is dropped, leaving Display 1
        /// and 2.
        /// </summary>
        public List<string> GetListAvailableDisplays()
        {
            List<string> result = new List<string>();

            // ADD THE MAIN DISPLAY
            result.Add("Display 1");

            if (IsUnityBuildExe())
            {
                for (int i = 1; i < GetMonitorsCount(); i++)
                {
                    result.Add("Display " + (i + 1));
                }
            }
            else
            {
                result.Add("Display 2");
                result.Add("Display 3");
                result.Add("Display 4");
                result.Add("Display 5");
                result.Add("Display 6");
                result.Add("Display 7");

                result.Add("Display 8"); // Warning Only In Unity Editor
            }

            // The count guard keeps at least the main display in the list.
            if (InputManager.IsPowerWallModeStartedOnce() && result.Count > 1)
            {
                result.RemoveAt(result.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Returns the camera of the extra display hosting the panel; a null panel or an
        /// uncorrected display id of 0 means the main display and the given default camera.
        /// </summary>
        public static Camera GetCameraBasedOnCurrentDisplay(Camera defaultCamera, ResizablePanel resizablePanel)
        {
            if (resizablePanel == null)
            {
                return defaultCamera;
            }

            if (resizablePanel.GetUnCorrectedIdCurrentDisplay() == 0)
            {
                return defaultCamera;
            }

            // The corrected id is the dictionary key, so that display's container must already
            // have been created.
            var idCurrentDisplay = resizablePanel.GetIdCurrentDisplay();
            // ReSharper disable once Unity.NoNullPropagation
            return GlobalManager.Instance.MultiScreenManager.m_dictExtraDisplayCanvasContainer[idCurrentDisplay].GetCameraOfDisplay();
        }

        /// <summary>
        /// Returns the system resolution of the Unity display at that index, or the current window
        /// size in the other branch.
        /// </summary>
        public static (int width, int height) GetCurrentDisplayWidthHeight(int idCurrentDisplay)
        {
            if (!GlobalManager.Instance.MultiScreenManager.IsUnityBuildExe())
            {
                return (Screen.width, Screen.height);
            }

            int width = Display.displays[idCurrentDisplay].systemWidth;
            int height = Display.displays[idCurrentDisplay].systemHeight;

            return (width, height);
        }

        /// <summary>
        /// Windows 11 still reports major version 10, so the build number separates them. Example:
        /// build 19045 gives 10, build 22631 gives 11, any other major version gives 0.
        /// </summary>
        public static int DetectWindowsVersionByEnvironment()
        {
            Version osVersion = Environment.OSVersion.Version;

            if (osVersion.Major == 10)
            {
                if (osVersion.Build >= 22000)
                {
                    return 11; // Windows 11
                }

                return 10; // Windows 10
            }

            return 0;  // Other
        }
        #endregion Getter / Utils

        #region MultiScreen Cursor Control
        // log all monitors
        private RECT[] MultiScreenGetAllMonitors()
        {
            // The anonymous callback captures this list and is called for each monitor during
            // EnumDisplayMonitors, so the list is complete when the call returns.
            List<RECT> monitorRects = new List<RECT>();

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, delegate (IntPtr hMonitor, IntPtr hdcMonitor, IntPtr lprcMonitor, IntPtr dwData)
            {
                MONITORINFO mi = new MONITORINFO();
                mi.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
                // Monitors whose info cannot be read are left out, which lowers the count returned
                // by GetMonitorsCount.
                if (GetMonitorInfo(hMonitor, ref mi))
                {
                    monitorRects.Add(mi.rcMonitor);
                }
                return true; // Continue enumeration
            }, IntPtr.Zero);

            return monitorRects.ToArray();
        }

        /// <summary>
        /// Logs each monitor's origin and size, computed as right minus left and bottom minus top.
        /// </summary>
        public void PrintMonitorsData()
        {
            RECT[] rects = MultiScreenGetAllMonitors();
            for (int i = 0; i < rects.Length; i++)
            {
                Debug.LogError(string.Format("Monitor {0}: Position ({1}, {2}), Size ({3} x {4})", i, rects[i].left, rects[i].top, rects[i].right - rects[i].left, rects[i].bottom - rects[i].top));
            }
        }
        /// <summary>
        /// Re-enumerates on every call; the polling coroutine calls this every three seconds.
        /// </summary>
        public int GetMonitorsCount()
        {
            return MultiScreenGetAllMonitors().Length;
        }

        // lock cursor to monitor of current mouse position
        public void MultiScreenLockCursorToMonitor()
        {
            // Clipping is skipped with fewer than two monitors.
            if (MultiScreenGetAllMonitors().Length < 2)
            {
                Debug.LogError("The method PowerWallLockCursorToScreen, should not be used if we dont have multiple monitors");
                return;
            }

            POINT mousePos;
            GetCursorPos(out mousePos);

            // The nearest-monitor flag guarantees a handle even if the cursor sits outside every
            // monitor.
            IntPtr currentMonitor = MonitorFromPoint(mousePos, MONITOR_DEFAULTTONEAREST);
            MONITORINFO monitorInfo = new MONITORINFO();
            monitorInfo.cbSize = Marshal.SizeOf(typeof(MONITORINFO));

            if (GetMonitorInfo(currentMonitor, ref monitorInfo))
            {
                RECT clipRect = monitorInfo.rcMonitor;
                // duct tape to clip the cursor on the projector^^
                int padding = 1;
                // Shrinks the clip area by one pixel on each side. Example: a monitor at 0, 0,
                // 1920, 1080 clips to 1, 1, 1919, 1079.
                clipRect.left += padding;
                clipRect.top += padding;
                clipRect.right -= padding;
                clipRect.bottom -= padding;

                // The clip stays in force until MultiScreenUnlockCursor releases it.
                ClipCursor(ref clipRect);
            }
        }

        #endregion MultiScreen Cursor Control

        #region MultiScreen ReUnlock Cursor
        // UNLOCK CURSOR
        public void MultiScreenUnlockCursor()
        {
            // A null rectangle removes the clip, letting the cursor move across all monitors
            // again.
            ClipCursor(IntPtr.Zero);
        }
        #endregion MultiScreen ReUnlock Cursor
    }
}
