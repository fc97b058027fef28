using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Script;
using UnityEngine;

/// <summary>
/// Manages the visual representation and behavior of the mouse cursor on the desktop,
/// adapting its appearance based on interaction context and including special handling for multi-monitor setups like a PowerWall.
/// </summary>
public class CursorDesktopBehavior : MonoBehaviour
{
    #region Attributes

    /// <summary>
    /// Textures are swapped through SetCursor; the hotspot x is width divided by the offset passed
    /// there (4 for normal, 2 for highlight and delete, 0 for grabbing).
    /// </summary>
    [SerializeField] public Texture2D m_mouseCursor;
    [SerializeField] public Texture2D m_mouseLoadingCursor;
    [SerializeField] public Texture2D m_mouseHighlightCursor;
    [SerializeField] public List<Texture2D> m_mouseLoadingAnimation;
    [SerializeField] public Texture2D m_mouseGrabbingCursor;
    [SerializeField] public Texture2D m_mouseDeleteCursor;

    private bool m_isMouseDown;
    private bool m_isGrabbable;
    private Animator m_loadingCursorAnimation;
    private Texture2D m_usedTexture;
    /// <summary>
    /// While true, Update returns at once, so the hover and grab logic cannot overwrite a cursor
    /// set by the lock or delete calls.
    /// </summary>
    private bool m_isLocked;

    private static CursorDesktopBehavior s_instance;

    /// <summary>
    /// Layout must match the native monitor info struct, since GetMonitorInfo writes into it by
    /// reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct MONITORINFO
    {
        /// <summary>
        /// Must hold the struct size before GetMonitorInfo is called.
        /// </summary>
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
    }

    /// <summary>
    /// Four ints in the native order left, top, right, bottom; ClipCursor reads it by reference.
    /// </summary>
    struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    private delegate bool MonitorEnumDelegate(nint hMonitor, nint hdcMonitor, nint lprcMonitor, nint dwData);

    [DllImport("user32.dll")]
    private static extern bool EnumDisplayMonitors(nint hdc, nint lprcClip, MonitorEnumDelegate lpfnEnum,
        nint dwData);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFO lpmi);

    [DllImport("user32.dll")]
    static extern bool ClipCursor(ref RECT rect);

    /// <summary>
    /// Overload that takes a pointer, so a zero pointer can be passed to release the clip.
    /// </summary>
    [DllImport("user32.dll")]
    static extern bool ClipCursor(nint rect);

    #endregion

    #region Properties

    /// <summary>
    /// Provides access to the singleton instance of CursorDesktopBehavior.
    /// </summary>
    public static CursorDesktopBehavior DesktopCursor => s_instance;

    #endregion

    #region Mono

    /// <summary>
    /// Initializes the singleton instance of CursorDesktopBehavior
    /// and sets the initial cursor based on settings.
    /// </summary>
    private void Start()
    {
        // Returns outside play mode so no singleton is registered from the editor.
        if (!Application.isPlaying) return;

        // Manage the singleton.
        if (s_instance)
        {
            Debug.LogError("[CursorDesktopBehavior] There is already an instance of CursorDesktopBehavior");
            // Only the duplicate component is destroyed, not its GameObject.
            Destroy(this);
            return;
        }

        s_instance = this;

        // With no base cursor set, the animator lookup and the first SetCursor are skipped.
        if (m_mouseCursor == null) return;

        if (!m_loadingCursorAnimation) m_loadingCursorAnimation = GetComponent<Animator>();

        // Set the used cursor
        SetCursor(m_mouseCursor, 4);
    }

    /// <summary>
    /// Updates the mouse cursor's position and appearance.
    /// </summary>
    private void Update()
    {
        if (!Application.isPlaying) return;
        if (m_isLocked) return; // If cursor is locked means that a specific behavior is asked. All behavior represented in this class is disable.

        // On mouse down change cursor to a grabbing cursor.
        if (InputManager.Instance.GetMouseButtonDown(0) && m_isGrabbable)
        {
            // Set only when the press starts over an object marked grabbable by an earlier frame's
            // raycast.
            SetCursor(m_mouseGrabbingCursor, -1);
            m_isMouseDown = true;
        }

        // When mouse up is fire then backs to a normal cursor.
        if (InputManager.Instance.GetMouseButtonUp(0))
        {
            SetCursor(m_mouseCursor, 4);
            m_isMouseDown = false;
        }

        // While the button is held, the raycast is skipped so the grabbing cursor stays until
        // release.
        if (m_isMouseDown) return;

        Camera cam = VSPlayer.Instance.GetCurrentDesktopCamera();
        if (!cam) return;

        // Rays reach only 25 units; anything farther gets the normal cursor.
        if (Physics.Raycast(cam.ScreenPointToRay(InputManager.Instance.MousePosition), out var hit, 25))
        {
            // Either a SteamVR Interactable or a Unity UI Selectable on the hit collider counts as
            // interactive.
            var hasInteractiveComponent =
                hit.collider.gameObject.GetComponent<Valve.VR.InteractionSystem.Interactable>() ||
                hit.collider.gameObject.GetComponent<UnityEngine.UI.Selectable>();

            if (hasInteractiveComponent)
            {
                SetCursor(m_mouseHighlightCursor, 2);
                m_isGrabbable = true;
            }
            else
            {
                SetCursor(m_mouseCursor, 4);
                m_isGrabbable = false;
            }
        }
        else
        {
            SetCursor(m_mouseCursor, 4);
            m_isGrabbable = false;
        }
    }

    private void SetCursor(Texture2D newTexture, int offset)
    {
        // Skipping the same texture avoids calling Cursor.SetCursor every frame.
        if (newTexture == m_usedTexture) return;

        // Offset is set to -1 for grabbing cursor.
        if (offset == -1)
            Cursor.SetCursor(newTexture, new Vector2(0, 0), CursorMode.Auto);
        else
            Cursor.SetCursor(newTexture, new Vector2(newTexture.width / offset, 0), CursorMode.Auto);

        m_usedTexture = newTexture;
    }

    public void SetInteractableCursorAndLock()
    {
        // Locking twice is a no-op, so the PowerWall clip is not applied again.
        if (m_isLocked) return;
        m_isLocked = true;
        SetCursor(m_mouseHighlightCursor, 2);

        // On a PowerWall the cursor is clipped to one monitor instead of using Unity's cursor
        // lock.
        if (InputManager.IsPowerWallModeStartedOnce()) //PowerWall Mode
        {
            PowerWallLockCursorToScreen();
        }
        else Cursor.lockState = CursorLockMode.Locked;
    }

    public void ResetCursorToNormalAndUnlock()
    {
        if (InputManager.IsPowerWallModeStartedOnce()) //PowerWall Mode
        {
            PowerWallUnlockCursor();
            SetCursor(m_mouseCursor, 4);
            m_isLocked = false;
        }
        else
        {
            // Outside PowerWall mode the reset runs only if Unity's cursor lock is on, so a
            // delete-mode lock is not cleared here.
            if (Cursor.lockState != CursorLockMode.Locked) return;
            SetCursor(m_mouseCursor, 4);
            m_isLocked = false;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    public void ActivateDelete()
    {
        SetCursor(m_mouseDeleteCursor, 2);
        // Locking keeps the delete cursor until DeactivateDelete is called.
        m_isLocked = true;
    }

    public void DeactivateDelete()
    {
        SetCursor(m_mouseCursor, 4);
        m_isLocked = false;
    }

    public void HideCursor()
    {
        Cursor.visible = false;
    }

    public void ShowCursor()
    {
        Cursor.visible = true;
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Retrieves the monitor rectangles of the attached monitors.
    /// </summary>
    /// <returns>An array of RECT structures representing the monitor rectangles.</returns>
    RECT[] PowerWallGetAllMonitors()
    {
        List<RECT> monitorRects = new List<RECT>();

        // The callback returns true for each monitor so enumeration goes on over all of them;
        // monitors whose info fails are left out.
        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, delegate(IntPtr hMonitor, IntPtr hdcMonitor, IntPtr lprcMonitor,
            IntPtr dwData)
        {
            MONITORINFO mi = new MONITORINFO();
            mi.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            if (GetMonitorInfo(hMonitor, ref mi))
            {
                monitorRects.Add(mi.rcMonitor);
            }

            return true;
        }, IntPtr.Zero);

        // Monitors are returned in enumeration order, which the lock method relies on.
        return monitorRects.ToArray();
    }

    /// <summary>
    /// Prints the positions and sizes of all monitors.
    /// </summary>
    public void PrintMonitorPositions()
    {
        RECT[] monitorRects = PowerWallGetAllMonitors();
        for (int i = 0; i < monitorRects.Length; i++)
        {
            RECT rect = monitorRects[i];
            Debug.LogError(
                $"Monitor {i}: Position ({rect.left}, {rect.top}), Size ({rect.right - rect.left} x {rect.bottom - rect.top})");
        }
    }

    /// <summary>
    /// Locks the cursor to one of the screens returned by the PowerWallGetAllMonitors function.
    /// </summary>
    void PowerWallLockCursorToScreen()
    {
        RECT[] monitorRects = PowerWallGetAllMonitors();
        // With fewer than two monitors, nothing is clipped and the cursor stays free.
        if (monitorRects.Length < 2)
        {
            Debug.LogError("The method PowerWallLockCursorToScreen, should not be used if we dont have multiple monitors");
            return;
        }
        
        // A monitor that starts at a negative coordinate lies left of or above the primary
        // display; it is picked first, otherwise index 1 is used.
        if (monitorRects[0].left < 0 || monitorRects[0].top < 0) // Check if the first monitor is on the negative side
        {
            ClipCursor(ref monitorRects[0]); // Lock cursor to the first monitor
        }
        else
        {
            ClipCursor(ref monitorRects[1]); // Lock cursor to the second monitor
        }
    }

    /// <summary>
    /// Unlocks the cursor from any monitors.
    /// </summary>
    void PowerWallUnlockCursor()
    {
        // A null rectangle frees the cursor from any clipping.
        ClipCursor(IntPtr.Zero);
    }

    #endregion
}
