/*
 * Toggles the whole desktop UI on and off and puts the project name in the native window title.
 * The constructor registers with GlobalManager. Initialize becomes the single Instance, or tears
 * itself down if one already exists, then Start caches the toolbar parts and subscribes to the
 * camera-mode toggle input and the project-root event. Hiding disables the overlay camera and
 * scales both the desktop item holder and the camera transform to zero, saving the old scales so
 * showing can restore them. m_isUIHidden makes repeated hide or show calls do nothing.
 */
using System;
using System.Runtime.InteropServices;
using Script.IHM.Desktop.Toolbar;
using Script.Pov.IO;
using Script.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using VS.Util;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;

namespace Script.General.Managers
{
    public class IHMManager : VSGenericManager
    {
        /// <summary>
        /// Win32 imports from user32 and kernel32, used to find and retitle this process's window,
        /// so the title feature depends on Windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetWindowText(IntPtr hwnd, String lpString);
        
        [DllImport("user32.dll")]
        static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        [DllImport("Kernel32.dll")]
        static extern int GetCurrentThreadId();
        
        public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);
        
        public static IHMManager Instance;

        /// <summary>
        /// Scales saved on hide and put back on show; they start at one so a show before any hide
        /// keeps normal size.
        /// </summary>
        Vector3 m_oldDesktopHolderScale = Vector3.one;
        Vector3 m_oldCameraScale = Vector3.one; 

        DesktopToolBar      m_desktopToolBar;
        CursorDesktopBehavior      m_cursorDesktopBehavior;
        bool                m_isUIHidden;
        GlobalManager       m_globalManager;
        GameObject          m_desktopItemHolder;
        GameObject          m_worldMainParameterUiWithTabs;  

        public IHMManager(GlobalManager manager)
        {
            m_globalManager = manager;
            m_globalManager.Register(this);
        }

        public override void Initialize()
        {
            if (Instance)
            {
                // A second instance only clears its flag and unhooks events, none of which it has
                // subscribed yet.
                this.Destroy();
                return;
            }

            Instance = this;
            Start();
        }

        public void HideOrShowAllDesktopUI()
        {
            if (m_isUIHidden)
            {
                ShowAllDesktopUI();
            }
            else
            {
                HideAllDesktopUI();
            }
        }

        public void HideAllDesktopUI(bool hideCursor = true)
        {
            if (m_isUIHidden) return;

            Camera c = VSPlayer.Instance.GetOverlayCamera();
            c.enabled = false;

            m_oldDesktopHolderScale = m_desktopItemHolder.transform.localScale;
            // Zero scale makes the holder's children vanish while their active state stays
            // untouched.
            m_desktopItemHolder.transform.localScale = new Vector3(0.0f,0.0f,0.0f);

            Transform camTransform = c.transform;
            m_oldCameraScale = camTransform.localScale;
            camTransform.localScale = new Vector3(0.0f, 0.0f, 0.0f);

            // Hiding may leave the cursor visible, but showing always calls ShowCursor.
            if (hideCursor) m_cursorDesktopBehavior.HideCursor();

            m_globalManager.GetIHMButtonMenu().SetActive(false);

            m_isUIHidden = true;
        }

        public void ShowAllDesktopUI()
        {
            if (!m_isUIHidden) return;

            Camera c = VSPlayer.Instance.GetOverlayCamera();
            c.enabled = true;

            m_desktopItemHolder.transform.localScale = m_oldDesktopHolderScale;
            c.transform.localScale = m_oldCameraScale;
            m_cursorDesktopBehavior.ShowCursor();
            
            m_globalManager.GetIHMButtonMenu().SetActive(true);

            m_isUIHidden = false;
        }
        
        public void Handle(InputAction.CallbackContext cb)
        {
        }

        /// <summary>
        /// Needs VSPlayer.Instance, its desktop toolbar and InputManager.Instance to exist when
        /// Initialize runs.
        /// </summary>
        private void Start()
        {
            m_desktopToolBar = VSPlayer.Instance.GetDesktopToolbar().GetComponent<DesktopToolBar>();
            m_cursorDesktopBehavior = m_desktopToolBar.GetComponent<CursorDesktopBehavior>();
            m_desktopItemHolder         = m_desktopToolBar.GetDesktopItemHolder();
            
            var inp = InputManager.Instance;
            inp.CameraModeToggleAction += CameraManModeToggle;
            ProjectRoot.OnProjectRootCreated += AddProjectNameToWindowsTitle;
            // Set once now as well, in case the project root was created before the event was
            // subscribed.
            AddProjectNameToWindowsTitle();
        }
        
        private void AddProjectNameToWindowsTitle()
        {
            var hwnd = GetWindowHandle();
            var title = "No Project Detected";
            // If ProjectReader or its Vyp is null, the title becomes "No Vyp file in project". For
            // a product named App and a Vyp named Tower, the title is "App - Tower".
            if (GlobalManager.Instance.ProjectReader?.Vyp != null)
            {
                title = GlobalManager.Instance.ProjectReader?.Vyp.Name;
            }
            else
            {
                title = "No Vyp file in project";
            }
            SetWindowText(hwnd, Application.productName + " - " + title);
        }

        private static IntPtr GetWindowHandle()
        {
            var currentWindowThreadId = GetCurrentThreadId();
            var returnHwnd = IntPtr.Zero;

            // The callback runs for each top-level window of the current thread. It keeps only the
            // first one and returns true so enumeration continues. IntPtr.Zero comes back if the
            // thread owns none.
            EnumThreadWindows(currentWindowThreadId, (hWnd, lParam) =>
            {
                if (returnHwnd == IntPtr.Zero)
                {
                    returnHwnd = hWnd;
                }
                return true;
            }, IntPtr.Zero);

            return returnHwnd;
        }

        public override void Destroy()
        {
            Initialized = false;
            // The input manager may already be gone at teardown, so unsubscribing is skipped then.
            if (InputManager.Instance)
            {
                var inp = InputManager.Instance;
                inp.CameraModeToggleAction -= CameraManModeToggle;
            }
            ProjectRoot.OnProjectRootCreated -= AddProjectNameToWindowsTitle;
        }

        public GameObject GetWorldMainParameterUi()
        {
            return m_worldMainParameterUiWithTabs;
        }

        public void SetWorldMainParameterUi(GameObject newIhm)
        {
            // Passing the same object keeps it. A different object or null destroys the old panel
            // first.
            if (m_worldMainParameterUiWithTabs != null && newIhm != m_worldMainParameterUiWithTabs)
            {
                GameObjectUtil.Destroy(m_worldMainParameterUiWithTabs);
            }

            m_worldMainParameterUiWithTabs = newIhm;
        }

        public void CameraManModeToggle(InputAction.CallbackContext context)
        {
            // Acting only on release makes one press toggle once. The call goes through
            // GlobalManager's IHMManager rather than this instance.
            if (context.action.WasReleasedThisFrame())
            {
                GlobalManager.Instance.IHMManager.HideOrShowAllDesktopUI();
            }
        }
    }
}
