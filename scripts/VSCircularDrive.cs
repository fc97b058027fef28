using System;
using Photon.Pun;
using Script;
using Script.Network.Photon;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

/// <summary>
/// Knob built on CircularDrive whose normalized position (0 to 1) is sent to the other players in a
/// Photon room. Turning it claims its PhotonView.
/// </summary>
public class VSCircularDrive : CircularDrive, IPhotonInteractable
{
    private float m_directionOfRotation;
    private float m_angleRange;

    private PhotonView m_photonView;
    private bool m_isInitializedForPhoton;
    
    private bool m_photonAttached;
    
    [SerializeField]
    protected float correctedMinMaxAngularThreshold = 10f;
    [SerializeField]
    private bool m_showControllerHintOnHovering;
    
    private bool m_hasPhotonView = true;
    void Start()
	{
		if ( childCollider == null )
		{
			childCollider = GetComponentInChildren<Collider>();
		}

		if ( linearMapping == null )
		{
			linearMapping = GetComponent<LinearMapping>();
		}
		
		if ( linearMapping == null )
		{
			linearMapping = gameObject.AddComponent<LinearMapping>();
		}
		
		// Unit normal on the chosen rotation axis, turned into world space by the parent's matrix
		// when there is a parent.
		worldPlaneNormal = new Vector3( 0.0f, 0.0f, 0.0f );
		worldPlaneNormal[(int)axisOfRotation] = 1.0f;
		localPlaneNormal = worldPlaneNormal;
		
		if ( transform.parent )
		{
			worldPlaneNormal = transform.parent.localToWorldMatrix.MultiplyVector(worldPlaneNormal).normalized;
		}
		
		if ( limited )
		{
			start = transform.localRotation;
			outAngle = transform.localEulerAngles[(int)axisOfRotation];
			
			if ( forceStart )
			{
				outAngle = Mathf.Clamp( startAngle, minAngle, maxAngle );
			}
		}
		else
		{
			start = Quaternion.AngleAxis( transform.localEulerAngles[(int)axisOfRotation], localPlaneNormal );
			outAngle = 0.0f;
		}
		
		if ( debugText )
		{
			debugText.alignment = TextAlignment.Left;
			debugText.anchor = TextAnchor.UpperLeft;
		}
		
		UpdateAll();

		// Set after UpdateAll, replacing the base threshold with the inspector value.
		minMaxAngularThreshold = correctedMinMaxAngularThreshold; // Normalize the threshold
		m_angleRange = maxAngle - minAngle;
		
		// One bound must be zero. With min -90 and max 0 the range is 90 and the direction -1, so
		// SetAngle(0.5) gives -45 and 1 gives -90. Value 1 is always the non-zero bound.
		if(Mathf.Approximately(minAngle, 0)){
			m_directionOfRotation = Mathf.Sign(maxAngle);
		}else if (Mathf.Approximately(maxAngle, 0)){
			m_directionOfRotation = Mathf.Sign(minAngle);
		}else{
			// Here the direction stays 0, so SetAngle always sets the angle to 0.
			Debug.Log("WARNING: VSCircularDrive: The VSCircularDrive on " + 
				gameObject.name + " should always have one born equals to zero");
		}
	}

	protected override void ComputeAngle( Hand hand )
    {
        base.ComputeAngle(hand);

        if (InputManager.IsVRMode())
        {
            // Haptic pulse within 5 degrees of either bound, in VR only.
            if (outAngle <= minAngle + 5 || outAngle >= maxAngle - 5)
            {
                hand.TriggerHapticPulse(1000);
            }
        }

        // Sends the normalized angle to the others on every computed frame while this client can
        // claim the view.
        if(PhotonNetwork.InRoom && TransferOwnership()){
            m_photonView.RPC("OnAttachedUpdate", RpcTarget.Others, GetAngle());
        }
	}


    /// <summary>
    /// Releases the knob as soon as the grab ends.
    /// </summary>
    protected  virtual void HandAttachedUpdate( Hand hand )
    {
        ComputeAngle( hand );
        UpdateAll();
        
        // Detach from the controller, by releasing the trigger button
        if ( hand.IsGrabEnding(this.gameObject) ) 
        {
            hand.DetachObject(gameObject);
        }
    }
    
    protected override void HandHoverUpdate( Hand hand )
	{
        // Pinch hovers never reach the base hover logic.
        if(hand.GetBestGrabbingType() == GrabTypes.Pinch){
            return;
        }
        base.HandHoverUpdate(hand);
	}

    
    
    protected virtual void OnAttachedToHand(Hand hand)
    {
        TransferOwnership();
    }

    protected override void OnHandHoverBegin(Hand hand)
    {
        // The base hover handling runs only when the hint flag is set.
        if (m_showControllerHintOnHovering)
        {
            base.OnHandHoverBegin(hand);
        }
    }

    protected override void OnHandHoverEnd(Hand hand)
    {
        base.OnHandHoverEnd(hand);
    }

    private bool TransferOwnership(){
        if(PhotonNetwork.InRoom && m_hasPhotonView){
            // The view lookup runs once. If no view is found the flag stays false and this always
            // returns false afterwards.
            if(!m_isInitializedForPhoton){
                if(!m_photonView){
                    m_photonView = PhotonView.Get(this);
                }
                if(!m_photonView){
                    m_hasPhotonView = false;
                    return m_hasPhotonView;
                }
                m_isInitializedForPhoton = true;
            }
            // Ownership is requested, not awaited, so true is returned before the transfer
            // completes.
            if(!m_photonView.IsMine){
                m_photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
            }
            return true;
        }
        return false;
    }

    
    protected virtual void OnDetachedFromHand(Hand hand)
    {
       
    }
    
    /// <summary>
    /// Set the new angle in percent of the knob, where 1 means the knob is at its maximum
    /// angle. And 0 the knob is at its minimum angle. The value is between 0 and 1. This method can also be used
    /// along the photon rpc to update the UI in real time for multiple users(coop mode).
    /// </summary>
    /// <param name="value">Value between 0 to 1 which correspond to the percentage of the global angle</param>
    public void SetAngle(float value){
        // Values outside 0 to 1 are ignored rather than clamped, and the knob keeps its angle.
        if(value <= 1f && value >= 0f){
            outAngle = m_directionOfRotation * value * m_angleRange;
            UpdateAll();
            return;
        } 
        Debug.Log($"DEBUG VSCircularDrive: SetAngle: 'value' parameter is out of bounds. Must be between 0 and 1");
    }

    /// <summary>
    /// Returns the angle in percent of the knob, where 1 means the knob is at its maximum
    /// angle. And 0 the knob is at its minimum angle. To be more explicit, the minimum and 
    /// maximum angle are defined in the inspector along with their corresponding "Unity value" which
    /// is normalized between 0 and 1.
    /// </summary>
    /// <returns> value between 0 and 1, where 0 is the minimum and 1 is the
    /// maximum angle of the knob</returns>
    public float GetAngle(){
        // Inverse of SetAngle.
        return this.outAngle/(m_directionOfRotation * m_angleRange);
    }
    
    /// <summary>
    /// PUN RPC: Use to update the knob state on a remote device after it being attached : triggered for all
    /// clients other than the one who performed the action: In collab mode, multiple user can interact with the
    /// same VSCircularDrive.
    /// </summary>
    /// <param name="value">The value between 0 and 1 which correspond to the percentage of the 
    /// angle from the start point till the end point. </param>
    /// <param name="info">Information about the message: sender and timestamps</param>
    [PunRPC]
    private void OnAttachedUpdate(float value, PhotonMessageInfo info){
        // Skips echoes of this client's own message.
        if(info.Sender.Equals(PhotonNetwork.LocalPlayer)){
            return;
        }
        SetAngle(value);

    }
    public bool IsNetworkedAttached(){
        return m_photonAttached;
    }
    public void NetworkAttach(bool state){
        m_photonAttached = state;
    }
    
    public PhotonView GetPhotonView(){
        return m_photonView;
    }
}
