using System;
using Script.General.Managers;
using Script.IHM.Plan;
using Script.Pov.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;


/// <summary>
/// Shows the displayed floor's name with its neighbours, steps through floors with wraparound, and
/// drives the key plan camera's mode, zoom and pan.
/// </summary>
public class KeyPlanBehaviour : MonoBehaviour, IVSPlanEvent
{
    [SerializeField] private TextMeshPro m_planName;
    [SerializeField] private TextMeshPro m_nextPlanName;
    [SerializeField] private TextMeshPro m_previousPlanName;

    [SerializeField] private LinearMapping m_linearMapping;
    [SerializeField] private Slider m_slider;

    private PlanMetadata m_planMetadata;
    public KeyPlanCameraBehaviour m_keyPlanCamera;

    public AnchorPlan AnchorPlan { get; private set; }
    public Action<GameObject> OnPlanChanged;

    private void Awake()
    {
        // Resolved in Awake so OnEnable, which can run before Start, already sees the anchor plan.
        AnchorPlan = GlobalManager.Instance.RoomManager.m_anchorPlan;
    }

    private void Start()
    {
        // On the first enable Awake has run, so OnEnable already subscribed; calling OnEnable
        // again here replaces that subscription rather than adding a second one.
        if (AnchorPlan)
        {
            AnchorPlan.AddPlanListener(this);
            PlanChanged(AnchorPlan.DisplayedPlan);
            OnEnable();
        }

        m_keyPlanCamera = GlobalManager.Instance.UserManager.KeyPlanCameraBehaviour;
        m_slider.onValueChanged.AddListener(UpdateZoomBySlider);
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        if (!AnchorPlan) return;
        // Paired with the unsubscribe in OnDisable so a disabled key plan stops reacting to floor
        // changes.
        AnchorPlan.EventChangePlan -= PlanChanged;
        AnchorPlan.EventChangePlan += PlanChanged;
        PlanChanged(AnchorPlan.DisplayedPlan);
    }

    private void OnDisable()
    {
        if (AnchorPlan)
        {
            AnchorPlan.EventChangePlan -= PlanChanged;
        }
    }

    private void OnDestroy()
    {
        if (AnchorPlan)
        {
            AnchorPlan.RemovePlanListener(this);
        }
    }

    public PlanMetadata GetPlanMetaData()
    {
        return m_planMetadata;
    }

    /// <summary>
    /// Called when the plan changes
    /// </summary>
    /// <param name="plan"></param>
    public void PlanChanged(GameObject plan)
    {
        // Unity's overloaded bool test treats destroyed objects as null, so a plan torn down
        // mid-switch is ignored.
        if (!m_planName || !plan) return; //if any is null or destroyed

        var pm = plan.GetComponent<PlanMetadata>();
        if (!pm) return;

        // Metadata is stored before the floor check, so GetPlanMetaData returns it even when the
        // floor is null and the labels stay stale.
        m_planMetadata = pm;
        ProjectNode floor = pm.Floor;
        if (floor == null) return;
        m_planName.text = floor.Name;
        var adjacenFloorNames = AnchorPlan.GetAdjacentFloorNames();
        // Index 0 is read as the previous floor and index 1 as the next floor.
        m_previousPlanName.text = adjacenFloorNames[0];
        m_nextPlanName.text = adjacenFloorNames[1];
        OnPlanChanged?.Invoke(plan);
    }

    /// <summary>
    /// Changes to the next existing plan
    /// </summary>
    public void NextPlan()
    {
        int index = AnchorPlan.FloorIndex + 1;
        //We see if the index is self-contained
        if (!CheckOutOfBounds(index)) index = 0;
        ChangePlan(index);
    }

    /// <summary>
    /// Changes to the previous existing plan
    /// </summary>
    public void PreviousPlan()
    {
        int index = AnchorPlan.FloorIndex - 1;
        //We see if the index is self-contained
        if (!CheckOutOfBounds(index))
            index = AnchorPlan.NumberOfPlans - 1;

        ChangePlan(index);
    }

    //Returns true if the index is within the list bounds
    private bool CheckOutOfBounds(int index)
    {
        return index >= 0 && index < AnchorPlan.NumberOfPlans;
    }

    //Changes the plan shown by the anchor plan
    private void ChangePlan(int newIndex)
    {
        AnchorPlan.ChangePlanFully(newIndex, false);
    }

    /// <summary>
    /// Changes the camera mode to free camera and back to LockedOnPlayer
    /// </summary>
    public void SwitchBetweenCameraMode()
    {
        if (!m_keyPlanCamera) return;
        // Acts as a toggle: Free goes back to following the player, and any other mode becomes
        // Free.
        if (m_keyPlanCamera.CameraMode == KeyPlanCameraBehaviour.OrthoCameraMode.Free)
            RecenterCamera();
        else ChangeCameraMode(KeyPlanCameraBehaviour.OrthoCameraMode.Free);
    }

    /// <summary>
    /// Displays the floor based on the room manager floor 
    /// </summary>
    public void DisplayCurrentRealFloor()
    {
        RoomManager roomManager = GlobalManager.Instance.RoomManager;
        if (roomManager)
        {
            AnchorPlan.ChangePlanFully(roomManager.m_currentFloor, false);
        }
    }

    /// <summary>
    /// Centers on current displayed plan
    /// </summary>
    public void CenterOnProjectPlan()
    {
        // Centering is a manual move, so the camera is forced out of player-following first, or
        // Update would snap it back to the player.
        if (m_keyPlanCamera.CameraMode == KeyPlanCameraBehaviour.OrthoCameraMode.LockedOnPLayer)
            m_keyPlanCamera.CameraMode = KeyPlanCameraBehaviour.OrthoCameraMode.Free;

        var displayedPlan = AnchorPlan.DisplayedPlan;
        if (!displayedPlan) return;
        Vector3 centerOfPlan = displayedPlan.GetComponent<SpriteRenderer>().bounds.center;
        // Only X and Z are taken from the plan; the camera keeps its current height above the
        // floor.
        m_keyPlanCamera.transform.position = new Vector3(centerOfPlan.x, m_keyPlanCamera.transform.position.y,
            centerOfPlan.z);
    }

    /// <summary>
    /// Sets back the camera on the player position in moving mode
    /// </summary>
    public void RecenterCamera()
    {
        if (!m_keyPlanCamera) return;
        m_keyPlanCamera.CameraMode = KeyPlanCameraBehaviour.OrthoCameraMode.LockedOnPLayer;
    }

    /// <summary>
    /// Changes the mode of the key plan camera
    /// </summary>
    public void ChangeCameraMode(KeyPlanCameraBehaviour.OrthoCameraMode mode)
    {
        if (!m_keyPlanCamera) return;
        m_keyPlanCamera.CameraMode = mode;
    }

    /// <summary>
    /// Zoom in the camera (default does not work in vr)
    /// </summary>
    public void ZoomIn()
    {
        // Converts one camera zoom step into slider units; with a 0..1 slider and zoom 10..50, a
        // step of 10 adds 0.25.
        m_slider.value += (m_slider.maxValue - m_slider.minValue) *
                          m_keyPlanCamera.m_zoomIncrement / (m_keyPlanCamera.m_maxZoom - m_keyPlanCamera.m_minZoom);
    }

    /// <summary>
    /// Zoom out the camera (default does not work in vr)
    /// </summary>
    public void ZoomOut()
    {
        m_slider.value -= (m_slider.maxValue - m_slider.minValue) *
                          m_keyPlanCamera.m_zoomIncrement / (m_keyPlanCamera.m_maxZoom - m_keyPlanCamera.m_minZoom);
    }

    /// <summary>
    /// Updates the camera zoom based on a "continuous" slider
    /// </summary>
    /// <param name="newValue"></param>
    private void UpdateZoomBySlider(float newValue)
    {
        if (!m_linearMapping || !m_keyPlanCamera) return;
        // The slider value is divided by its range but minValue is not subtracted first, so this
        // is a 0..1 ratio only when minValue is 0.
        m_linearMapping.value = m_slider.value / (m_slider.maxValue - m_slider.minValue);
        m_keyPlanCamera.Zoom(m_linearMapping.value);
    }

    /// <summary>
    /// Moves the camera based on a X,Y vector, range is [-0.5:0.5]
    /// </summary>
    /// <param name="move"></param>
    public void MoveCameraFromProportionalCoordinates(Vector2 move)
    {
        if (m_keyPlanCamera && m_keyPlanCamera.CameraMode == KeyPlanCameraBehaviour.OrthoCameraMode.Free)
        {
            // Maps the proportional range [-0.5, 0.5] onto the visible width, which is 2 ×
            // orthographicSize; at size 30, a move of 0.5 gives 30 world units.
            Vector2 resizedMove = move * 2 * m_keyPlanCamera.m_keyPlanCamera.orthographicSize;
            MoveCameraFromWorldCoordinates(resizedMove);
        }
    }

    /// <summary>
    /// Moves the camera based on a X,Y vector in world units
    /// </summary>
    /// <param name="move"></param>
    public void MoveCameraFromWorldCoordinates(Vector2 move)
    {
        if (m_keyPlanCamera && m_keyPlanCamera.CameraMode == KeyPlanCameraBehaviour.OrthoCameraMode.Free)
        {
            m_keyPlanCamera.MoveCamera(move);
        }
    }
    
    /// <summary>
    /// Converts a color to an hex code representation
    /// </summary>
    /// <param name="color">color to convert</param>
    /// <returns>hex color represented as a string</returns>
    public static string ColorToHtml(Color color)
    {
        // Each channel is scaled from 0..1 to 0..255 and padded to two hex digits, so (1, 0, 0.5)
        // gives <color=#FF0080>.
        int rgb = Mathf.RoundToInt(color.r * 255.0f);
        int gb = Mathf.RoundToInt(color.g * 255.0f);
        int bb = Mathf.RoundToInt(color.b * 255.0f);
        string r = rgb.ToString("X");
        string g = gb.ToString("X");
        string bv = bb.ToString("X");
        
        if (r.Length < 2) r = "0" + r;
        if (g.Length < 2) g = "0" + g;
        if (bv.Length < 2) bv = "0" + bv;
        
        return "<color=#" + r + g + bv + ">";
    }
}
