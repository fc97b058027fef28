using UnityEngine;
using Valve.VR.InteractionSystem;
using VS.Interaction;

/// <summary>
/// Forwards hover messages from this collider to every sibling under the same parent.
/// </summary>
public class ToolSelectionColliderBehaviour : MonoBehaviour
{
    /// <summary>
    /// Called when a Hand starts hovering over this object
    /// </summary>
    private void OnHandHoverBegin(Hand hand)
    {
        foreach (Transform child in transform.parent)
        {
            // Skipping itself stops SendMessage from calling this same method again in a loop.
            if (child != transform)
            {
                // The as-cast passes null when the hand is not a VSHand. A parent transform is
                // required.
                child.SendMessage("OnHandHoverBegin", hand as VSHand, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void HandHoverUpdate(Hand hand)
    {
        //Loop on sibling and send to them the HandHoverUpdate
        foreach (Transform child in transform.parent)
        {
            if (child != transform)
            {
                child.SendMessage("HandHoverUpdate", hand as VSHand, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Called when a Hand stops hovering over this object
    /// </summary>
    private void OnHandHoverEnd(Hand hand)
    {
        foreach (Transform child in transform.parent)
        {
            if (child != transform)
            {
                child.SendMessage("OnHandHoverEnd", hand as VSHand, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
