/*
 * Lets a held object be turned about a fixed pivot, the centre of its collider bounds kept in
 * local space, instead of following the hand. It can also be resized with a second hand. While
 * attached and not resizing, Update flattens the hand-to-pivot vector onto the plane of each
 * allowed parent axis and rotates by the signed angle since the previous projection.
 * OnAttachedToHand seeds that projection. Hover updates attach on the configured grab type. A grip
 * while the other hand already holds the object records a midpoint and starting distance and
 * drives Rescalable. Update then shifts the object horizontally so that midpoint stays in place.
 * Detaching clears all resize state.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Interactable))]
public class RotableWithFixPlaceInSpaceBehaviour : Throwable
{
    [SerializeField]
    GrabTypes m_grabbingType = GrabTypes.Grip;

    [SerializeField]
    private bool m_allowXRotation = true;
    [SerializeField]
    private bool m_allowYRotation = true;
    [SerializeField]
    private bool m_allowZRotation = true;

    enum rotationAxis { X, Y, Z };

    private Vector3 m_lastGrabPositionForRotX;
    private Vector3 m_lastGrabPositionForRotY;
    private Vector3 m_lastGrabPositionForRotZ;

    /// <summary>
    /// Pivot in local space, so it follows the object as it moves and turns; Start overwrites any
    /// inspector value.
    /// </summary>
    [SerializeField] private Vector3 m_localFixedPosition;
    private Collider m_collider;
    [SerializeField] [UnityEngine.Serialization.FormerlySerializedAs("m_resizable")] private Rescalable m_rescalable;
    [SerializeField] private bool m_isResizable = false;
    private Vector3 m_firstGrabPositionForScale;
    /// <summary>
    /// A zero localPointOfInterestForResizing below means no two-hand baseline has been captured
    /// yet.
    /// </summary>
    private float initialDistanceForResizing;
    private Vector3 localPointOfInterestForResizing;
    private Vector3 globalPointOfInterestForResizing;
    private bool isResizing;

    private void Start()
    {
        m_collider = GetComponent<Collider>();

        m_localFixedPosition = transform.InverseTransformPoint(m_collider.bounds.center);

        // Only looked up when resizing is enabled; HandHoverUpdate returns before using it
        // otherwise.
        if (m_isResizable)
            m_rescalable = GetComponent<Rescalable>();
    }

    private void RotateAllowedAxis()
    {
        // Axes come from the parent, so they do not turn with the object; without a parent nothing
        // rotates.
        Transform parent = this.transform.parent;
        if (parent)
        {
            Vector3 right = parent.right;
            Vector3 up = parent.up;
            Vector3 forward = parent.forward;

            // Each axis gets the same hand-to-pivot vector, flattened onto the plane perpendicular
            // to that axis.
            if (m_allowXRotation)
                RotateX(Vector3.ProjectOnPlane(interactable.attachedToHand.transform.position - transform.TransformPoint(m_localFixedPosition), right));
            if (m_allowYRotation)
                RotateY(Vector3.ProjectOnPlane(interactable.attachedToHand.transform.position - transform.TransformPoint(m_localFixedPosition), up));
            if (m_allowZRotation)
                RotateZ(Vector3.ProjectOnPlane(interactable.attachedToHand.transform.position - transform.TransformPoint(m_localFixedPosition), forward));
        }
    }

    private void Update()
    {
        // Rotation pauses during a resize so that moving the hands apart does not also turn the
        // object.
        if (attached && !isResizing)
        {
            RotateAllowedAxis();
        }

        // This is needed because of the rescaling of the item
        // It keeps a fixed position in space
        if (isResizing && localPointOfInterestForResizing != Vector3.zero)
        {
            // If scaling moved the midpoint 0.05 sideways and 0.1 up, y is zeroed and only the
            // 0.05 sideways drift is undone. The reference point and pivot are then re-read,
            // because scaling moves both.
            Vector3 offset = transform.TransformPoint(localPointOfInterestForResizing) - globalPointOfInterestForResizing;
            offset.y = 0;
            transform.position -= offset;
            globalPointOfInterestForResizing = transform.TransformPoint(localPointOfInterestForResizing);
            m_localFixedPosition = transform.InverseTransformPoint(m_collider.bounds.center);
        }
    }

    protected override void HandHoverUpdate(Hand hand)
    {
        if (!enabled)
            return;

        // GetGrabStarting reports a grab that begins this frame; only the configured type
        // attaches.
        GrabTypes startingGrabbingType = hand.GetGrabStarting(m_grabbingType);
        if (startingGrabbingType == m_grabbingType)
        {
            hand.AttachObject(gameObject, startingGrabbingType, attachmentFlags, attachmentOffset);
            hand.HideGrabHint();
        }

        if (!m_isResizable)
            return;

        GrabTypes grabbingType = hand.GetBestGrabbingType();

        if (grabbingType == GrabTypes.Grip)
        {
            // Captures the baseline only on the first grip frame after the other hand holds the
            // object, with distance between hands and their midpoint in local space.
            if (hand.otherHand.ObjectIsAttached(gameObject) && localPointOfInterestForResizing == Vector3.zero)
            {
                m_firstGrabPositionForScale = hand.otherHand.transform.position;
                Vector3 secondGrabPosition = hand.transform.position;
                initialDistanceForResizing = Vector3.Distance(m_firstGrabPositionForScale, secondGrabPosition);

                localPointOfInterestForResizing = transform.InverseTransformPoint((m_firstGrabPositionForScale + secondGrabPosition)*0.5f);
            }

            if (localPointOfInterestForResizing != Vector3.zero)
            {
                // Hands closer than 0.005 units apart do not start or continue a resize.
                if (Vector3.Distance(hand.transform.position, hand.otherHand.transform.position) >= 0.005f)
                {
                    if (m_rescalable)
                    {
                        isResizing = true;
                        // Called on every hover update while the grip lasts, restarting the
                        // coroutine each time. Its factor comes from the fixed initial distance
                        // and the attach-time scale, so restarts give the same result.
                        m_rescalable.ResizeV2(hand, initialDistanceForResizing);

                        // World position of the midpoint after this call, the baseline Update
                        // corrects against.
                        globalPointOfInterestForResizing = transform.TransformPoint(localPointOfInterestForResizing);
                    }
                }
            }
        }
        else
        {
            // A pinch from a hand that holds the object releases it.
            if (grabbingType == GrabTypes.Pinch && hand.ObjectIsAttached(this.gameObject))
            {
                hand.DetachObject(this.gameObject, true);
            }

            // Once all grabs end, the baseline is cleared so the next two-hand grip captures a
            // fresh one.
            if (Mathf.Abs(initialDistanceForResizing) > 0.005f && grabbingType == GrabTypes.None)
            {
                initialDistanceForResizing = 0;
                m_firstGrabPositionForScale = Vector3.zero;
                localPointOfInterestForResizing = Vector3.zero;
            }
        }
    }

    protected override void OnAttachedToHand(Hand hand)
    {
        if (!enabled)
            return;

        base.OnAttachedToHand(hand);

        Transform parent = this.transform.parent;
        // Without a parent no seed is taken, matching RotateAllowedAxis, which also skips rotation
        // then.
        if (parent == null)
            return;

        Vector3 right = parent.right;
        Vector3 up = parent.up;
        Vector3 forward = parent.forward;

        if (m_allowXRotation)
            m_lastGrabPositionForRotX = Vector3.ProjectOnPlane(hand.transform.position - transform.TransformPoint(m_localFixedPosition), right);
        if (m_allowYRotation)
            m_lastGrabPositionForRotY = Vector3.ProjectOnPlane(hand.transform.position - transform.TransformPoint(m_localFixedPosition), up);
        if (m_allowZRotation)
            m_lastGrabPositionForRotZ = Vector3.ProjectOnPlane(hand.transform.position - transform.TransformPoint(m_localFixedPosition), forward);
    }

    protected override void HandAttachedUpdate(Hand hand)
    {
        if (!enabled)
            return;

        base.HandAttachedUpdate(hand);
    }

    protected override void OnDetachedFromHand(Hand hand)
    {
        if (!enabled)
            return;

        base.OnDetachedFromHand(hand);
        m_firstGrabPositionForScale = Vector3.zero;
        localPointOfInterestForResizing = Vector3.zero;
        globalPointOfInterestForResizing = Vector3.zero;
        // Uses isResizing to stop the coroutine only if this object started one.
        if (isResizing)
            m_rescalable.StopResizing();
        isResizing = false;
    }

    private void RotateX(Vector3 newPosition)
    {
        Vector3 right = transform.parent.right;

        // SignedAngle gives -180 to 180 degrees about the axis, for example 10 when the projection
        // swings from 90 to 100. Storing the new projection makes each frame add only its own
        // step.
        var angle = Vector3.SignedAngle(m_lastGrabPositionForRotX, newPosition, right);
        transform.RotateAround(transform.TransformPoint(m_localFixedPosition), right, angle);

        m_lastGrabPositionForRotX = newPosition;
    }

    private void RotateY(Vector3 newPosition)
    {
        Vector3 up = transform.parent.up;

        var angle = Vector3.SignedAngle(m_lastGrabPositionForRotY, newPosition, up);
        transform.RotateAround(transform.TransformPoint(m_localFixedPosition), up, angle);

        m_lastGrabPositionForRotY = newPosition;
    }

    private void RotateZ(Vector3 newPosition)
    {
        Vector3 forward = transform.parent.forward;

        var angle = Vector3.SignedAngle(m_lastGrabPositionForRotZ, newPosition, forward);
        transform.RotateAround(transform.TransformPoint(m_localFixedPosition), forward, angle);

        m_lastGrabPositionForRotZ = newPosition;
    }
}
