/*
 * Keeps one camera's culling in step with the application mode and the display manager's
 * visibility settings. Awake registers the camera with the display manager and hooks two refresh
 * paths to the player's VR, desktop and first/third-person switch events. Start and OnEnable
 * register the camera with the point-of-view render loop, and OnDisable unregisters it. Update
 * polls the application mode and, only when it changes, shows or hides named layers through
 * PointCloudManager. The second path edits cullingMask directly with the display manager's layer
 * masks and acts only under CameraLayerControl.
 */
using BridgeScriptsAndStereo3D;
using Nova;
using Script;
using Script.General.Managers;
using UnityEngine;
using static Script.General.AppState;
using static Script.General.Managers.PointCloudManager;
using static DisplayManager;

public class CameraViewLayerBehaviour : MonoBehaviour, IDontDestroyFromStereo3DCameraClones
{
    /// <summary>
    /// The last mode that was applied. Both refresh paths read it, so event-driven refreshes use
    /// the mode Update last saw. It starts at the enum's default value, so if the first mode read
    /// equals that value, no mode refresh runs until the mode changes.
    /// </summary>
    private PossibleStates m_oldState;
    private Camera m_cam;
    private RoomManager m_roomManager;
    private DisplayManager m_displayManager;

    void Awake()
    {
        GlobalManager gManager = GlobalManager.Instance;
        m_roomManager = gManager.RoomManager;
        m_cam = GetComponent<Camera>();
        m_displayManager = gManager.DisplayManager;

        // Paired with RemoveFromCameraList in OnDestroy.
        m_displayManager.AddToCameraList(this);

        // Subscribe to view change.
        VSPlayer.OnAfterSwitchingToVr += SpecificUpdateCameraLayer;
        VSPlayer.OnAfterSwitchingToDesktop += SpecificUpdateCameraLayer;
        VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += SpecificUpdateCameraLayer;
        
        VSPlayer.OnAfterSwitchingToVr += StandardVisibilityUpdate;
        VSPlayer.OnAfterSwitchingToDesktop += StandardVisibilityUpdate;
        VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += StandardVisibilityUpdate;
    }

    public void Start()
    {
        // On first activation Unity calls OnEnable before Start, so Register is reached from both
        // methods. Later re-enables go only through OnEnable.
        GlobalManager.Instance.PovRenderLoop.Register(m_cam);
    }

    public void OnEnable()
    {
        GlobalManager.Instance.PovRenderLoop.Register(m_cam);
    }

    public void OnDisable()
    {
        GlobalManager.Instance.PovRenderLoop.UnRegister(m_cam);
    }

    void Update()
    {
        PossibleStates newState = GetApplicationMode();
        
        // Layers are reapplied only when the mode changes, not every frame.
        if (m_oldState != newState)
        {
            // Polymorphism would have been great.... But we cannot attach a component to a prefab instanciated by a stereo3D camera (since they are not in the hierarchy of GameObject).
            StandardVisibilityUpdateDependingOnState(newState);

            // Saved after the refresh so the SpecificUpdate guards that read m_oldState see the
            // new mode.
            m_oldState = newState;
        }
    }

    public void StandardVisibilityUpdate()
    {
        // Handler for view-switch events. It reapplies the stored mode instead of querying the
        // application mode again.
        StandardVisibilityUpdateDependingOnState(m_oldState);
    }

    private void StandardVisibilityUpdateDependingOnState(PossibleStates state)
    {
        switch (state)
        {
            case PossibleStates.POINT_CLOUD_MODE:
                UpdatePointCloudModeVisibilityWhenChangingState();
                break;
            case PossibleStates.WHITE_ROOM:
                UpdateWhiteRoomModeVisibilityWhenChangingState();
                break;
            case PossibleStates.PANORAMIC_VIEW_MODE:
                UpdatePanoModeWhenChangingState();
                break;
            // Other modes leave the camera's layers untouched.
            default: return;
        }
    }

    /// <summary>
    /// Hides all six named layers and shows none. Panorama visibility itself is handled only by the
    /// mask path.
    /// </summary>
    private void UpdatePanoModeWhenChangingState()
    {
        // Hide point cloud geometry.
        PointCloudManager.Hide(m_cam, "Octree Displayed");
        PointCloudManager.Hide(m_cam, "3D_Models_World");
        PointCloudManager.Hide(m_cam, "3D_Models_Keyplan");
        PointCloudManager.Hide(m_cam, "Annotations");
        PointCloudManager.Hide(m_cam, "Behavior_hovered");
        PointCloudManager.Hide(m_cam, "Measures");
    }

    private void UpdateWhiteRoomModeVisibilityWhenChangingState()
    {
        PointCloudManager.Show(m_cam, "Octree Displayed");
        // Model layers are shown only when models are visible. Otherwise they are left as they
        // are, not hidden.
        if (m_displayManager.ModelsVisibility)
        {
            PointCloudManager.Show(m_cam, "3D_Models_World");
            PointCloudManager.Show(m_cam, "3D_Models_Keyplan");
        }
        PointCloudManager.Show(m_cam, "Behavior_hovered");
        PointCloudManager.Show(m_cam, "Annotations");
        PointCloudManager.Show(m_cam, "Measures");
    }

    private void UpdatePointCloudModeVisibilityWhenChangingState()
    {
        // The point cloud is shown when visible. When not visible, it is hidden only under
        // CameraLayerControl; under any other method the layer is left untouched.
        if (m_displayManager.PointCloudVisibility)
        {
            // Show point cloud geometry
            PointCloudManager.Show(m_cam, "Octree Displayed");
        }
        else if (m_displayManager.VisibilityMethodUsed == VisibilityMethod.CameraLayerControl)
            PointCloudManager.Hide(m_cam, "Octree Displayed");
            
        if (m_displayManager.ModelsVisibility)
        {
            PointCloudManager.Show(m_cam, "3D_Models_World");
            PointCloudManager.Show(m_cam, "3D_Models_Keyplan");
        }
        PointCloudManager.Show(m_cam, "Behavior_hovered");
        PointCloudManager.Show(m_cam, "Annotations");
        PointCloudManager.Show(m_cam, "Measures");
    }

    public void SpecificUpdateCameraLayer(DisplayManager.VisibilityMethod visibilityMethod)
    {
        // Every mask update below needs CameraLayerControl, so any other method exits here.
        if (visibilityMethod != VisibilityMethod.CameraLayerControl)
            return;
        
        SpecificUpdatePointCloudCameraVisibility(visibilityMethod);
        SpecificUpdateModels3dCameraVisibility(visibilityMethod);
        SpecificUpdatePanoCameraVisibility(visibilityMethod);
    }

    public void SpecificUpdatePointCloudCameraVisibility(DisplayManager.VisibilityMethod visibilityMethod)
    {
        // The point-cloud mask is applied only in point cloud mode.
        if (m_oldState != PossibleStates.POINT_CLOUD_MODE)
            return;
        
        if (visibilityMethod != VisibilityMethod.CameraLayerControl)
            return;

        if (m_displayManager.PointCloudVisibility == true)
            ShowMask(m_displayManager.PointCloudVisibilityLayerMask);
        else
            HideMask(m_displayManager.PointCloudVisibilityLayerMask);
    }

    public void SpecificUpdateModels3dCameraVisibility(DisplayManager.VisibilityMethod visibilityMethod)
    {
        // The model mask is applied in every mode except panoramic.
        if (m_oldState == PossibleStates.PANORAMIC_VIEW_MODE)
            return;
        
        if (visibilityMethod != VisibilityMethod.CameraLayerControl)
            return;

        if (m_displayManager.ModelsVisibility == true)
            ShowMask(m_displayManager.ModelsVisibilityLayerMask);
        else
            HideMask(m_displayManager.ModelsVisibilityLayerMask);
    }

    public void SpecificUpdatePanoCameraVisibility(DisplayManager.VisibilityMethod visibilityMethod)
    {
        // The panorama mask is applied regardless of mode.
        if (visibilityMethod != VisibilityMethod.CameraLayerControl)
            return;

        if (m_displayManager.PanoramicVisibility == true)
            ShowMask(m_displayManager.PanoVisibilityLayerMask);
        else
            HideMask(m_displayManager.PanoVisibilityLayerMask);
    }

    private void ShowMask(int layerMask)
    {
        // Sets the mask's bits and leaves the others. For example, a cullingMask of 0b0101 with a
        // mask of 0b0010 becomes 0b0111.
        m_cam.cullingMask |= layerMask; // the | operator concatenates layer masks
    }

    private void HideMask(int layerMask)
    {
        // Clears only the mask's bits. For example, 0b0111 & ~0b0010 gives 0b0101.
        m_cam.cullingMask &= ~layerMask; // the ~ operator negates the layer objects
    }

    /// <summary>
    /// Parameterless overload used by the switch events. It reads the current method from the
    /// display manager.
    /// </summary>
    private void SpecificUpdateCameraLayer()
    {
        SpecificUpdateCameraLayer(m_displayManager.VisibilityMethodUsed);
    }

    /// <summary>
    /// Without this, the static events would keep calling handlers on a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        // Unsubscribe to static events before their destruction...
        VSPlayer.OnAfterSwitchingToVr -= SpecificUpdateCameraLayer;
        VSPlayer.OnAfterSwitchingToDesktop -= SpecificUpdateCameraLayer;
        VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= SpecificUpdateCameraLayer;
        
        VSPlayer.OnAfterSwitchingToVr -= StandardVisibilityUpdate;
        VSPlayer.OnAfterSwitchingToDesktop -= StandardVisibilityUpdate;
        VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= StandardVisibilityUpdate;

        m_displayManager.RemoveFromCameraList(this);
    }
}
