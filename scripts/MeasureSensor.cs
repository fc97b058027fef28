/*
 * Handheld measuring tool that finds a target point each frame and publishes it through
 * m_onMeasureCaptured as a tuple of position, direction and collider. Awake registers the sensor
 * with the UserManager and builds a child pointer with a hidden LineRenderer. It also stores the
 * end sphere's position in local space as the ray origin. In Update, Telemeter mode casts an async
 * pick along the projection axis, TapeMeasure places the point at a fixed distance and takes its
 * collider from PickingSphereBehaviour, and AngleMeasure does nothing. Colliders under the point
 * receive hover begin and end messages, and the laser is shown while the sensor is held.
 */
using System;
using System.Threading.Tasks;
using Script.Detection;
using Script.Interaction.Tools;
using Script.Tools.Measures;
using Script.Util;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;

public class MeasureSensor : DetectionMeshLineRenderer
{
    [SerializeField] private GameObject     m_pointer;
    [SerializeField] private LineRenderer   m_lineRenderer;
    [SerializeField] private Material       m_laserMaterial;
    [SerializeField] private GameObject     m_endPickSphere;
    [SerializeField] private PickingSphereBehaviour m_tapePickSphereBehaviour;

    /// <summary>
    /// Ray direction in this object's local space; Update converts it to world space every frame.
    /// </summary>
    [SerializeField] private Vector3        forceProjectionAxis = Vector3.forward;
    [Header("Picking Settings")]
    [SerializeField] private double         pointCloudPickingPlanarDistanceThresholdAtOneMeter = 0.01;
    [SerializeField] private double         pickRayNodeTinySizeLimit             = 0.2;
    [SerializeField] private int            pointCloudPickingGranularityFastSearch = 5;
    [SerializeField] private float          maxDistance = 100.0f;
    
    private PickingMask                     m_pickM;
    private Player                          m_player;
    private UserManager                     m_userManager;
    private Collider                        m_lastHoveredCollider;
    private Vector3                         m_forceProjectionAxisInWorldCoord = Vector3.forward;
    /// <summary>
    /// Captured once in Awake, so the origin follows the sensor as it moves.
    /// </summary>
    private Vector3                         m_localOrigin;
    
    [SerializeField] private MeasureCreationBehaviour m_measureCreationBehaviour;
    
    [Serializable]
    private class OnMeasureCaptured : UnityEvent<(Vector3? position, Vector3? direction, Collider lastCollider)> {}

    [InspectorName("OnMeasureCaptured")] 
    [SerializeField]
    private OnMeasureCaptured m_onMeasureCaptured = new OnMeasureCaptured();

    public Vector3 LocalOrigin
    {
        get => m_localOrigin;
    }

    private void Awake()
    {
        m_userManager = Script.General.Managers.GlobalManager.Instance.UserManager;
        if (m_userManager)   m_userManager.AddMeasureSensorToList(this);
        if (!m_laserMaterial) m_laserMaterial = new Material(Shader.Find("Standard")) { color = Color.grey };

        m_pickM = new PickingMask(new PickingMask.PickingMode[] { PickingMask.PickingMode.All });
        m_player = Player.instance;

        // m_pointer is always replaced by a new child here, whatever was assigned in the
        // inspector. The end sphere is moved under it and scaled to 0.1.
        m_pointer = new GameObject("Pointer");
        m_pointer.transform.SetParent(transform);
        if (m_endPickSphere)
        {
            m_endPickSphere.transform.SetParent(m_pointer.transform);
            m_endPickSphere.transform.localScale = Vector3.one / 10f;
        }

        m_lineRenderer = m_pointer.AddComponent<LineRenderer>();
        m_lineRenderer.material = m_laserMaterial;
        m_lineRenderer.startWidth = 0.01f;
        m_lineRenderer.endWidth = 0.01f;
        m_lineRenderer.enabled = false;
        
        // m_endPickSphere is read unconditionally here, so it must be assigned before Awake.
        m_localOrigin = transform.InverseTransformPoint(m_endPickSphere.transform.position);

        // Hands the same LineRenderer to the base class's detection field.
        m_lineRendererUsedForDetection = m_lineRenderer;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    public void OnAttachedToHand(Hand hand)
    {
        SwitchLaser(true);
    }
    public void OnDetachedFromHand(Hand hand)
    {
        SwitchLaser(false);
    }

    private void SwitchLaser(bool state)
    {
        m_lineRenderer.enabled = state;
        m_endPickSphere.SetActive(state);
    }

    protected override void OnDestroy()
    {
        if (m_userManager)   m_userManager.RemoveMeasureSensorToList(this);
        base.OnDestroy();
    }

    protected override void OnDisable()
    {
        SwitchLaser(false);
        base.OnDisable();
    }

    /// <summary>
    /// Unity does not await an async Update, so in Telemeter mode a new pick can start before the
    /// previous one has finished.
    /// </summary>
    private async void Update()
    {
        m_forceProjectionAxisInWorldCoord = transform.TransformDirection(forceProjectionAxis);
        var origin = transform.TransformPoint(m_localOrigin);
        switch (m_measureCreationBehaviour.m_measureMode)
        {
            case MeasureCreationBehaviour.MeasureMode.Telemeter:
                await GetFarAwayPickedPoint(origin);
                break;
            case MeasureCreationBehaviour.MeasureMode.TapeMeasure:
                GetLocalPoint(origin);
                break;
            case MeasureCreationBehaviour.MeasureMode.AngleMeasure:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void GetLocalPoint(Vector3 origin)
    {
        // The end point lies a fixed distance along the axis; for example, m_distanceFromHead 0.5
        // with the axis pointing forward gives a point half a unit in front of the origin.
        var endPosition = origin + m_forceProjectionAxisInWorldCoord * m_measureCreationBehaviour.m_distanceFromHead;
        var tapeSphereCollider = m_tapePickSphereBehaviour.TargetCollider;
        HoveringCollider(tapeSphereCollider);
        m_onMeasureCaptured.Invoke((endPosition, null, tapeSphereCollider));
        
        if (m_pointer && m_lineRenderer)
        {
            m_endPickSphere.SetActive( false );
            m_lineRenderer.SetPositions(new[] { origin, endPosition});
        }
    }

    /// <summary>
    /// Messages are sent only when the collider changes: the previous collider gets an end message
    /// and the new one a begin message. A null collider ends the current hover.
    /// </summary>
    private void HoveringCollider(Collider col)
    {
        if (col)
        {
            if (m_lastHoveredCollider != col)
            {
                if(m_lastHoveredCollider)
                    m_lastHoveredCollider.gameObject
                        .SendMessage("HoveredEndByPickingSensor", SendMessageOptions.DontRequireReceiver);
                col.gameObject
                    .SendMessage("HoveredBeginByPickingSensor", SendMessageOptions.DontRequireReceiver);
                m_lastHoveredCollider = col;
            }
        }
        else if (m_lastHoveredCollider)
        {
            m_lastHoveredCollider.gameObject
                .SendMessage("HoveredEndByPickingSensor", SendMessageOptions.DontRequireReceiver);
            m_lastHoveredCollider = null;
        }
    }

    private async Task GetFarAwayPickedPoint(Vector3 origin)
    {
        var (pickedPoint3DDumInWorldCoord, normalAtPickedPoint3DDumInWorldCoord, pickedCollider) = await Picking.GetPickedPoint(
            origin,
            m_forceProjectionAxisInWorldCoord,
            m_pickM,
            maxDistance, 
            pointCloudPickingPlanarDistanceThresholdAtOneMeter, 
            pickRayNodeTinySizeLimit, 
            pointCloudPickingGranularityFastSearch
            );
        
        HoveringCollider(pickedCollider);

        // The event is still raised for an invalid point, with the laser hidden, so listeners can
        // show that nothing was found.
        if (!ExtendingVector3.IsValid(pickedPoint3DDumInWorldCoord))
        {
            SwitchLaser(false);
            m_onMeasureCaptured.Invoke((pickedPoint3DDumInWorldCoord, normalAtPickedPoint3DDumInWorldCoord, pickedCollider));
            return;
        }
        SwitchLaser(true);
        
        // Listeners receive the raw picked point, before the snapping below moves the drawn end.
        m_onMeasureCaptured.Invoke((pickedPoint3DDumInWorldCoord, normalAtPickedPoint3DDumInWorldCoord, pickedCollider));

        if (m_pointer && m_lineRenderer)
        {
            m_endPickSphere.transform.position = pickedPoint3DDumInWorldCoord;

            LineCollider lc = null;
            // A hit on a point object snaps to that object's transform position; a hit on a line
            // collider snaps onto the line.
            if (pickedCollider.GetComponent<VSPointBehaviour>())
            {
                var       point = pickedCollider.transform.position;
                m_lineRenderer.SetPositions(new[] { origin, point });
                m_endPickSphere.transform.position = point;
            }
            else if ((lc = pickedCollider.GetComponent<LineCollider>()))
            {
                var       point = ProjectPointOnLine(lc, pickedPoint3DDumInWorldCoord);
                m_lineRenderer.SetPositions(new[] { origin, point });
                m_endPickSphere.transform.position = point;
            }
            else
            {
                m_lineRenderer.SetPositions(new[] { origin, pickedPoint3DDumInWorldCoord });
            }
        }
    }

    /// <summary>
    /// Projects onto the infinite line through both endpoints, without clamping to the segment. For
    /// a line from (0,0,0) to (2,0,0), a pick at (1,1,0) gives (1,0,0), and a pick at (3,1,0) gives
    /// (3,0,0).
    /// </summary>
    private static Vector3 ProjectPointOnLine(LineCollider lc, Vector3 pickedPoint3DDumInWorldCoord)
    {
        Vector3 lineStart = lc.FirstPointPosition;
        Vector3 pointToProject = pickedPoint3DDumInWorldCoord - lineStart;
        Vector3 lineDirection = lc.SecondPointPosition - lineStart;
        return Vector3.Project(pointToProject, lineDirection) + lineStart;
    }
}
