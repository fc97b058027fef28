// Stand-in for Valve.VR.InteractionSystem.UIElement (SteamVR's Interaction System): a UI control a hand
// presses; hovering shows the grab hint and a grab starting on it raises onHandClick.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    [RequireComponent(typeof(Interactable))]
    public class UIElement : MonoBehaviour
    {
        public HandEvent onHandClick = new HandEvent();
        protected Hand currentHand;

        protected virtual void OnHandHoverBegin(Hand hand)
        {
            currentHand = hand;
            hand.ShowGrabHint();
        }

        protected virtual void OnHandHoverEnd(Hand hand)
        {
            hand.HideGrabHint();
            currentHand = null;
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            if (hand.GetGrabStarting() != GrabTypes.None) onHandClick.Invoke(hand);
        }
    }
}
