using UnityEngine;
using Valve.VR.InteractionSystem;
using VS.Interaction;

/// <summary>
/// Forwards hover messages from this collider to every sibling under the same parent.
/// </summary>
public class ToolSelectionColliderBehaviour : MonoBehaviour
{
    /// <summary>
    /// Set while a hover message is forwarded, so a sibling carrying this component does not send
    /// it back.
    /// </summary>
    private static bool s_forwarding;

    /// <summary>
    /// Called when a Hand starts hovering over this object
    /// </summary>
    private void OnHandHoverBegin(Hand hand)
    {
        ForwardToSiblings("OnHandHoverBegin", hand);
    }

    private void HandHoverUpdate(Hand hand)
    {
        ForwardToSiblings("HandHoverUpdate", hand);
    }

    /// <summary>
    /// Called when a Hand stops hovering over this object
    /// </summary>
    private void OnHandHoverEnd(Hand hand)
    {
        ForwardToSiblings("OnHandHoverEnd", hand);
    }

    private void ForwardToSiblings(string message, Hand hand)
    {
        if (s_forwarding)
        {
            return;
        }
        s_forwarding = true;
        try
        {
            foreach (Transform child in transform.parent)
            {
                // Skipping itself stops SendMessage from calling this same method again in a loop.
                if (child != transform)
                {
                    // The as-cast passes null when the hand is not a VSHand. A parent transform is
                    // required.
                    child.SendMessage(message, hand as VSHand, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        finally
        {
            s_forwarding = false;
        }
    }
}
