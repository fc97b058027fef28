/*
 * SteamVR throwable that adds force pulling and attach-on-click. When a force hover begins, the
 * start position and gravity setting are recorded. Each update then works as follows: grip
 * disables gravity; grip with trigger pulls the body along the hand's trajectory and signals the
 * physical state; grip alone holds the body still; and releasing restores gravity. While the
 * object is attached in attach-on-click mode, a new grip or a fast hand motion detaches it.
 */
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using VS.Interaction;

public class ThrowableWithForce : Valve.VR.InteractionSystem.Throwable, IJediable 
{
    [SerializeField]
    Valve.VR.InteractionSystem.GrabTypes m_overrideGripGrabType = GrabTypes.None;
    public DefaultSelectionnable m_defaultSelectionable;
    public bool m_isJedied = false;
    protected Vector3 m_firstGrabPosition;
    private bool isHovering;
    /// <summary>
    /// Null outside a force hover, so no trajectory movement happens then.
    /// </summary>
    private Vector3? m_startPositionWhenForceHover;
    private bool m_isDestroyed;
    /// <summary>
    /// The gravity setting saved when the force hover begins, restored on release and when the
    /// hover ends.
    /// </summary>
    private bool m_wasUsingGravity;
    GameObject IJediable.gameObject => gameObject;

    protected override void Awake()
    {
        base.Awake();
        m_defaultSelectionable = GetComponent<DefaultSelectionnable>();
        m_rigidbody = GetComponent<Rigidbody>();
    }

    public void OnForceHoverBegin(VSHand hand)
    {
        m_startPositionWhenForceHover = transform.position;
        m_wasUsingGravity = m_rigidbody.useGravity;
    }

    public void ForceHoverUpdate(VSHand hand)
    {
        InteractWithForce(hand);
    }

    public void OnForceHoverEnd(VSHand hand)
    {
        m_startPositionWhenForceHover = null;
        if (!m_rigidbody.isKinematic && !attached)
        {
            m_rigidbody.useGravity = m_wasUsingGravity;
            StartCoroutine(m_defaultSelectionable.SendPhysicalStateRPC(false));
        }
    }
    
    private void InteractWithForce(VSHand hand)
    {
        if (isHovering || attached || !IsJediable()) return;
        if (hand.IsGrabbingWithType(GrabTypes.Grip))
        {
            m_rigidbody.useGravity = false;
            if (hand.IsGrabbingWithType(GrabTypes.Trigger))
            {
                // Velocities are zeroed only on the first frame of the pull, so earlier motion
                // does not carry into MovePosition.
                if (!m_isJedied)
                {
                    m_rigidbody.velocity = Vector3.zero;
                    m_rigidbody.angularVelocity = Vector3.zero;
                }
                m_isJedied = true;
                
                if (m_startPositionWhenForceHover.HasValue)
                    m_rigidbody.MovePosition(hand.CalculateTrajectoryOfMovement(m_startPositionWhenForceHover.Value, m_rigidbody.position));
                // This RPC coroutine is started again on every frame that both buttons are held.
                StartCoroutine(m_defaultSelectionable.SendPhysicalStateRPC(true));
            }
            else
            {
                // Grip alone holds the object in place: gravity is off and the velocities are
                // cleared every frame.
                m_rigidbody.velocity = Vector3.zero;
                m_rigidbody.angularVelocity = Vector3.zero;
            }
        }
        else
        {
            // Gravity is restored only after a pull, and only while gravity is still off and the
            // body is neither kinematic nor attached.
            if (m_isJedied && !m_rigidbody.useGravity && !m_rigidbody.isKinematic && !attached)
            {
                m_rigidbody.useGravity = m_wasUsingGravity;
                StartCoroutine(m_defaultSelectionable.SendPhysicalStateRPC(false));
            }
            m_isJedied = false;
        }
    }

    protected void OnInteractionEnd(VSHand hand, GrabTypes grabType)
    {
        m_firstGrabPosition = Vector3.zero;
        hand.HideGrabHint();
        // Only the end of a scripted grab clears the pull flag.
        if (grabType == GrabTypes.Scripted) m_isJedied = false;
    }

    protected override void HandAttachedUpdate(Hand hand)
    {
        if (!GlobalManager.Instance.UserManager.IsUsingAttachOnClick)
        {
            base.HandAttachedUpdate(hand);
            return;
        }

        onHeldUpdate?.Invoke(hand);

        GrabTypes startingGrabType = hand.GetGrabStarting(GrabTypes.Grip);
        GetReleaseVelocities(hand, out Vector3 velocity, out Vector3 angularVelocity);
        
        // Detach if moving hand fast
        bool isMovingFast = velocity.magnitude + angularVelocity.magnitude >= 20.0f;
        // A new grip while attached detaches the object, so grip toggles the hold in
        // attach-on-click mode.
        bool shouldDetach = isMovingFast || startingGrabType == GrabTypes.Grip;

        if (shouldDetach)
        {
            hand.DetachObject(this.gameObject, restoreOriginalParent);
        }
    }

    protected override void HandHoverUpdate(Hand hand)
    {
        GrabTypes startingGrabType = hand.GetGrabStarting(m_overrideGripGrabType);

        if (m_overrideGripGrabType == GrabTypes.None)
        {
            base.HandHoverUpdate(hand);
            return;
        }

        // Attaches as soon as the override grab type starts, with no hold needed.
        if (startingGrabType == m_overrideGripGrabType)
        {
            hand.AttachObject(this.gameObject, m_overrideGripGrabType, attachmentFlags, attachmentOffset);
            hand.HideGrabHint();
        }
    }
    
    protected virtual void Update()
    {
    }


    protected virtual void OnDestroy()
    {
        // This flag is what IsDestroyed reports.
        m_isDestroyed = true;

    }

    public bool IsJediable()
    {
        // False when the object has no DefaultSelectionnable component.
        return m_defaultSelectionable && m_defaultSelectionable.IsJediable();
    }
    
    public bool IsDestroyed()
    {
        return m_isDestroyed;
    }
}
