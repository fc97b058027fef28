/*
 * Hover-driven contextual menu that, while grip or trigger is held, sets the progress-bar offset
 * from this object's facing and fires Action each time the menu opens.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(Collider))]
public class ContactContextualMenu : ContextualMenuBehaviour
{
    public UnityEvent Action;
    protected override void HandHoverUpdate(Hand hand)
    {
        if (!enabled)return;
        if (hand.IsGrabbingWithType(GrabTypes.Grip) || hand.IsGrabbingWithType(GrabTypes.Trigger))
        {
            m_displayedBarPosition = transform.position;
            // The base class adds this offset to the hand position when it places the bar, so the
            // bar appears 0.2 units against this object's forward axis.
            m_displacementVectorForBar =  -0.2f * transform.forward;
        }
        
        base.HandHoverUpdate(hand);
    }

    protected override void Open()
    {
        base.Open();
        Action.Invoke();
    }
}
