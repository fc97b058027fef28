using Script;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using VS.Interaction;

/// <summary>
/// LinearDrive that starts only on a chosen grab type and can drive the mapping while merely
/// selected. It reports values through UnityEvents.
/// </summary>
public class VSLinearDrive : LinearDrive
{ 
    [SerializeField] protected GrabTypes m_desiredGrabType;
    public bool AttachToHand = true;
    private bool m_isSelected;
    private VSHand m_vsHand;

    public UnityEvent<float, Hand> OnLinearDriveUpdate;
    public UnityEvent<float, Hand> OnLinearDriveAttached;
    public UnityEvent<float, Hand> OnLinearDriveReleased;
    
    protected override void HandHoverUpdate(Hand hand)
    {
        GrabTypes startingGrabType = hand.GetGrabStarting();
        // Starts only when no hand holds the drive and the hand begins the desired grab type.
        if (interactable.attachedToHand == null && startingGrabType == m_desiredGrabType)
        {
            //Set object as selected but not attached in hand to continue execution in the update for VR Mode
            VSHand vsHand = hand as VSHand;
            // Selection through VSHand keeps the drive working in VR when AttachToHand is false.
            if(vsHand != null){
                vsHand.SelectedButNotAttachedObject = gameObject;
                m_isSelected = true;
                m_vsHand = vsHand;
            }
            // A value of 0.6 with the hand mapping to 0.5 gives an offset of 0.1, so the value
            // stays at 0.6 on grab.
            initialMappingOffset = linearMapping.value - CalculateLinearMapping( hand.transform.position ); // Offset added to prevent the tool bar from teleporting with the hand when grabbed computed with the center of the object instead of the point grabbed by the hand
			// Resets the change-rate sampling for the new grab.
			sampleCount = 0;
			mappingChangeRate = 0.0f;
            
            // On desktop the object is always attached.
            if (AttachToHand || !InputManager.IsVRMode())
            {
                hand.AttachObject(gameObject, startingGrabType, attachmentFlags);
            }
        }else { 
            // Any other hover frame drops the selection, but only if this drive is the hand's
            // selected object.
            var currentVSHand = hand as VSHand;
            if (currentVSHand != null)
            {
                UnselectLinearDrive(currentVSHand);
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (m_isSelected)
        {
            // Deselects once the hand no longer offers the desired grab type.
            if (m_vsHand && m_vsHand.GetBestGrabbingType(m_desiredGrabType) != m_desiredGrabType)
            {
                UnselectLinearDrive(m_vsHand);
            }
        }
    }

    public float GetMappingChangeRate(){
        return mappingChangeRate;
    }
    
    protected virtual void OnAttachedToHand(Hand hand)
    {
        OnLinearDriveAttached.Invoke(linearMapping.value, hand);
    }
    
    public void ForceGameObjectRepositioning()
        {
			if ( repositionGameObject )
			{
				// Places the object between start and end at the fraction given by the current
				// mapping.
				transform.position = Vector3.Lerp( startPosition.position, endPosition.position, linearMapping.value );
			}
		}
    
    
    /// <param name="globalPosition">Correspond to the position of a controller which should move the mapping</param>
    protected void PositionScrollBar(Vector3 globalPosition){
        // Sets the mapping directly, without the grab offset.
        linearMapping.value = CalculateLinearMapping(globalPosition);
    }
    
    
    protected override void HandAttachedUpdate( Hand hand )
	{
		base.HandAttachedUpdate(hand);
		OnLinearDriveUpdate?.Invoke(linearMapping.value, hand);
    }


    protected override void OnDetachedFromHand(Hand hand)
    {
        base.OnDetachedFromHand(hand);
        OnLinearDriveReleased.Invoke(linearMapping.value, hand);
    }

    private void UnselectLinearDrive(VSHand vsHandDetaching){
				//Not based anymore on m_isSelected to make sure that the reference on the VSHand has been well cleared
                if (vsHandDetaching.SelectedButNotAttachedObject && vsHandDetaching.SelectedButNotAttachedObject.Equals(gameObject))
                {
                    vsHandDetaching.SelectedButNotAttachedObject = null;
                    m_isSelected = false;
                    m_vsHand = null;
                }
	}
}
