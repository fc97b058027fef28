/*
 * Grabbable VR object that drifts back to its starting pose relative to its original parent
 * whenever it is not held. It can optionally be rescaled with both hands and can keep a constant
 * world scale. Start records the starting pose and scale, and Update pulls the rigidbody back each
 * frame. The hand callbacks switch the kinematic state, track the two-hand resize point, and
 * release the object on a pinch, on fast motion or on a second grip press. The resize fields use
 * Vector3.zero to mean that no resize point is set.
 */
using Script.General.Managers;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Valve.VR.InteractionSystem;

public class ThrowableWithFixPlaceInSpaceBehaviour : Throwable
{
    [SerializeField]
    private float m_moveBackSpeed = 0.1f, m_rotationSpeed = 2f;

    //The position and rotation when the script is launched, ie the original position of our object
    private Vector3 m_originPosition;
    private Quaternion m_originRotation;
    private Vector3 m_originLocalPosition;
    private Quaternion m_originLocalRotation;
    private Transform m_originalParent;

    private Hand m_hand;

    public UserManager UserManager { get; protected set; }
    [FormerlySerializedAs("m_resizable"), SerializeField] private Rescalable m_rescalable;
    [SerializeField] private bool m_isResizable;
    private Vector3 m_firstGrabPositionForScale;
    private float initialDistanceForResizing;
    private Vector3 localPointOfInterestForResizing;
    private Vector3 globalPointOfInterestForResizing;
    private bool isResizing;
    [SerializeField] private Vector2 m_fixedScale;
    private Vector3 m_firstGrabPosition;

    [FormerlySerializedAs("m_hasConstantSize"), SerializeField]
    private bool m_hasConstantScale;
    private Vector3 m_lossyScale;


	// Use this for initialization
    void Start()
    {
        // World scale is captured here and refreshed on attach and on every held frame, so the
        // constant-scale branches restore the most recent world size.
        m_lossyScale = transform.lossyScale;
        m_originalParent=transform.parent; // To move the tool bar by holding it by the handle. 
        //On enregistre la position et la rotation initiales
        m_originPosition = transform.position;
        m_originRotation = transform.rotation;
        m_originLocalPosition = transform.localPosition;
        m_originLocalRotation = transform.localRotation;
		
        if (m_isResizable)
        {
            UserManager = Script.General.Managers.GlobalManager.Instance.UserManager;
        }
    }
	
    void Update()
    {
        //Si l'objet n'est pas attaché et pas à sa position originale
        // Held objects skip this block, so the resize re-centring below still runs while held.
        if(m_originalParent && !attached)
        {   
            // To move the tool bar by holding it by the handle. 
		    Vector3 globalPlaceToMoveBack = m_originalParent.TransformPoint(m_originLocalPosition);
			
		    // If the object already sits exactly at its home point, Update returns here, which
		    // also skips the resize re-centring below.
		    float distancePosition = Vector3.Distance(transform.position, globalPlaceToMoveBack);
		    
            //For VR: This script is used for the toolbar (independant object) containing all the buttons in VR when sitting/not moving and pals that client VR have.
            if (!(distancePosition > 0f))
            {
                return;
            }
            
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            // The allowed step is a fraction of the remaining distance, so the approach slows near
            // home. With the default 0.1 and a 1 m gap, it moves 0.1 m, then 0.09 m, and so on.
            // Rotation turns at most m_rotationSpeed degrees per frame toward the parent's
            // rotation times the stored local rotation.
            GetComponent<Rigidbody>().MovePosition(Vector3.MoveTowards(transform.position, globalPlaceToMoveBack, m_moveBackSpeed * distancePosition));
            GetComponent<Rigidbody>().MoveRotation(Quaternion.RotateTowards(transform.rotation,
               m_originalParent.rotation * m_originLocalRotation, m_rotationSpeed));
        }
        // While resizing, the object is shifted so that the stored point between the hands stays
        // where it was in world space horizontally. The y component is cleared so scaling does not
        // move the object up or down.
        if (isResizing && localPointOfInterestForResizing != Vector3.zero)
        {
            Vector3 translate = transform.TransformPoint(localPointOfInterestForResizing) -
                                globalPointOfInterestForResizing;
            translate.y = 0;
            transform.position -= translate;
            globalPointOfInterestForResizing = transform.TransformPoint(localPointOfInterestForResizing);
        }
    }

    protected override void OnAttachedToHand(Hand hand)
    {
        if(!enabled){
            return;
        }
        m_lossyScale = transform.lossyScale;
        base.OnAttachedToHand(hand);
        m_hand = hand;
        
        //If we don't have the flag that the attach hand should keep its velocity after being released then we make it not kinematic 
        if (!attachmentFlags.HasFlag(Hand.AttachmentFlags.VelocityMovement))
        {
            GetComponent<Rigidbody>().isKinematic = false;
        }

        if (m_hasConstantScale)
        {
            Vector3 parentScale = transform.parent.lossyScale;
            // Local scale is the stored world scale divided by the parent's world scale on each
            // axis. For example, a world scale of 1 under a parent of 2 gives a local scale of
            // 0.5, so the object keeps its world size under its current parent.
            transform.localScale = new Vector3(m_lossyScale.x / parentScale.x, 
                                               m_lossyScale.y / parentScale.y, 
                                               m_lossyScale.z / parentScale.z);
        }
    }

    protected override void OnDetachedFromHand(Hand hand)
    {
        if(!enabled){
            return;
        }
        base.OnDetachedFromHand(hand);
        m_hand = null;
        // Releasing makes the rigidbody kinematic again and clears the resize point, which ends
        // any resize in progress on the Rescalable.
        GetComponent<Rigidbody>().isKinematic = true;
        localPointOfInterestForResizing = Vector3.zero;
        globalPointOfInterestForResizing = Vector3.zero;
        if (isResizing)
        {
            m_rescalable.StopResizing();
        }
        isResizing = false;
        
        if (m_hasConstantScale)
        {
            Vector3 parentScale = transform.parent.lossyScale;
            transform.localScale = new Vector3(m_lossyScale.x / parentScale.x,
                                               m_lossyScale.y / parentScale.y,
                                               m_lossyScale.z / parentScale.z);
        }
    }

    protected override void HandHoverUpdate(Hand hand)
    {        
        if(!enabled){
            return;
        }
        base.HandHoverUpdate(hand);
        if (!m_isResizable)
        {
            return;
        }
        GrabTypes startingGrabType = hand.GetBestGrabbingType();
        
        if (startingGrabType == GrabTypes.Grip)
        {
            // A resize starts when this hand grips while the other hand holds the object. The
            // starting distance between the hands is stored, and their midpoint is saved in local
            // space.
            if (hand.otherHand.ObjectIsAttached(gameObject) && localPointOfInterestForResizing == Vector3.zero)
            {
                m_firstGrabPositionForScale = hand.otherHand.transform.position;
                Vector3 newGrabPosition = hand.transform.position;
                initialDistanceForResizing = Vector3.Distance(m_firstGrabPositionForScale, newGrabPosition);
                localPointOfInterestForResizing = transform.InverseTransformPoint((m_firstGrabPositionForScale + newGrabPosition)/2);
            }
            if (localPointOfInterestForResizing != Vector3.zero)
            {
                // Resizing runs only while the hands are at least 5 mm apart and a Rescalable is
                // assigned.
                if (Vector3.Distance(hand.transform.position, hand.otherHand.transform.position) >= 0.005f)
                {
                    if (m_rescalable)
                    {
                        isResizing = true;
                        m_rescalable.ResizeV2(hand, initialDistanceForResizing);
                        globalPointOfInterestForResizing = transform.TransformPoint(localPointOfInterestForResizing);
                    }
                }
            }
        }
           
        else
        {
            // A pinch releases the object from this hand.
            if (startingGrabType == GrabTypes.Pinch)
            {
                if (hand.ObjectIsAttached(gameObject))
                {
                    hand.DetachObject(gameObject, true);
                }
            }
            // When no grab is active, a stored starting distance is cleared so that the next
            // two-hand grip measures afresh.
            if(Math.Abs(initialDistanceForResizing) > 0.005f && startingGrabType == GrabTypes.None)
            {
                initialDistanceForResizing = 0;
                m_firstGrabPositionForScale = Vector3.zero;
            }
        }

    }

    protected override void HandAttachedUpdate(Hand hand)
    {      
        if(!enabled){
            return;
        }
        m_lossyScale = transform.lossyScale;
        // Without attach-on-click the base held behaviour applies. Otherwise the object stays held
        // until it is released below.
        if (!GlobalManager.Instance.UserManager.IsUsingAttachOnClick)
        {
            base.HandAttachedUpdate(hand);
            return;
        }

        if (onHeldUpdate != null)
            onHeldUpdate.Invoke(hand);

        GrabTypes grabType = hand.GetGrabStarting(GrabTypes.Grip);


        Vector3 velocity;
        Vector3 angularVelocity;
        GetReleaseVelocities(hand, out velocity, out angularVelocity);

        // We should detach the tablet if the hand velocity is too quick
        float speed = velocity.magnitude + angularVelocity.magnitude;
        Debug.Log($"Speed of : {speed}");
        // Release happens when the summed linear and angular release speeds reach 30, or when a
        // new grip press starts, so a second grip takes the object off the hand.
        if (speed >= 30 || grabType == GrabTypes.Grip)
        {
            hand.DetachObject(gameObject, restoreOriginalParent);
        }
    }

}
