using Script.General;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Defines components of the KeyPlan orthogonal camera
/// </summary>
public class KeyPlanCameraBehaviour : MonoBehaviour 
{
    /// <summary> Raised when the user zooms the key plan in or out. </summary>
    public static event System.Action OnZoomChangedByUser;

    public Camera m_playerCamera;
    private GameObject m_virtualCamera;

    //Orthogonal camera component
    [FormerlySerializedAs("m_orthoCamera")] public Camera m_keyPlanCamera;
    
    //The ortho cam will follow the player's column
    public OrthoCameraMode CameraMode;
    /// <summary>
    /// Only LockedOnPLayer changes behaviour in this class; every other mode leaves the camera
    /// where it is.
    /// </summary>
    public enum OrthoCameraMode
    {
        LockedOnPLayer,
        Free,
        FocusedOnObject, //Mode will be set on "Free" at initialization, but will be ignored by the KeyPlanCameraBehaviour, since it is managed by the OrthoPlanBehaviour
        BestFit //Mode is ignored in the code, but conceptually how the camera should be moved
    }
    private OrthoCameraMode m_savedCameraMode;
    
    //Increment for zoom in/out
    public readonly float m_zoomIncrement = 10f;
    /// <summary>
    /// Orthographic half-height in world units; a smaller value shows less of the plan, which is a
    /// closer zoom.
    /// </summary>
    public readonly float m_defaultZoom = 30f;
    public readonly float m_minZoom = 10f;
    public readonly float m_maxZoom = 50f;


    //Adding height to camera position allow bigger distance from the camera to the plan and decrease the focal point "zoom"
    public const float AddedHeightToPlayerPositionForCameraPosition = 50f;
    /// <summary>
    /// Associates the corresponding components
    /// </summary>
    private void Awake()
    {
        m_virtualCamera = GlobalManager.Instance.UserManager.VirtualCameraInstance; 
    }
    
    //With an event system between IHMs, the built-in OnEnable does not work properly, the KeyPlanBehaviour handles the initialization
    private void OnEnable()
    {
        // The camera resets to the default zoom every time the object is re-enabled.
        m_keyPlanCamera.orthographicSize = m_defaultZoom;
    }

    /// <summary>
    /// Updates the camera position each frame
    /// </summary>
    private void Update()
    {
        // Runs every frame, so any manual move is overwritten while the camera is locked on the
        // player.
        if (CameraMode == OrthoCameraMode.LockedOnPLayer)
        {
            //We use this VS global because the player in POV mode moves the virtual camera
            if (AppState.GetApplicationMode() == AppState.PossibleStates.POINT_CLOUD_MODE || AppState.GetApplicationMode() == AppState.PossibleStates.PANORAMIC_VIEW_MODE) {
                //if we display the point cloud, we want to look special places that are pointed by the player, so we center the camera on it.
                transform.position = new Vector3(m_playerCamera.transform.position.x, m_playerCamera.transform.position.y + AddedHeightToPlayerPositionForCameraPosition, m_playerCamera.transform.position.z);
            } else {
                transform.position = new Vector3(m_virtualCamera.transform.position.x, m_virtualCamera.transform.position.y + AddedHeightToPlayerPositionForCameraPosition, m_virtualCamera.transform.position.z);
            }
        }
    }

    /// <summary>
    /// Zooms in the camera plan
    /// </summary>
    public void ZoomIn()
    {
        float zoom = m_keyPlanCamera.orthographicSize;
        zoom -= m_zoomIncrement;
        // ZoomIn shrinks the size and stops at m_minZoom; ZoomOut grows it and stops at m_maxZoom.
        if (zoom < m_minZoom)
            zoom = m_minZoom;
        m_keyPlanCamera.orthographicSize = zoom;
        OnZoomChangedByUser?.Invoke();
    }

    /// <summary>
    /// Zooms out the camera plan
    /// </summary>
    public void ZoomOut()
    {
        float zoom = m_keyPlanCamera.orthographicSize;
        zoom += m_zoomIncrement;
        if (zoom > m_maxZoom)
            zoom = m_maxZoom;
        m_keyPlanCamera.orthographicSize = zoom;
        OnZoomChangedByUser?.Invoke();
    }

    public void Zoom(float ratio)
    {
        // The ratio is inverted: 0 gives the widest view (50) and 1 the closest (10). Lerp clamps
        // the ratio to 0..1.
        m_keyPlanCamera.orthographicSize = Mathf.Lerp(m_maxZoom, m_minZoom, ratio);
        OnZoomChangedByUser?.Invoke();
    }

    /// <summary>
    /// Updates the position of the camera, locking the y-axis
    /// </summary>
    /// <param name="dir">Movement vector to transform with ProcessInput on the scene</param>
    public void MoveCamera(Vector2 dir)
    {
        //Moves the camera on the ortho plan
        transform.position += new Vector3(dir.x, 0, dir.y);
    }
}
