/*
 * A VRButton that, on each press, also asks a referenced UserOrientedFeedback to play its click
 * feedbacks, passing the pressing hand as a VSHand; presses still work when none is set.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.VrUI
{
    [System.Serializable]
    public class VrButtonWithUserOrientedFeedbacks : VRButton
    {
        [SerializeField]
        public UserOrientedFeedback m_userOrientedFeedback;

        protected override void Start()
        {
            base.Start();
            if (!m_userOrientedFeedback)
            {
                Debug.LogWarning("No UserOrientedFeedback script referenced. Reference one or use a VrButton instead of a VrButtonWithUserOrientedFeedbacks.");
            }
        }

        protected override void Press(Hand hand = null)
        {
            base.Press(hand);
            ActivateFeedbacks(hand);
        }

        private void ActivateFeedbacks(Hand hand)
        {
            // The cast gives null when no hand was passed or the hand is not a VSHand.
            VS.Interaction.VSHand vSHand = hand as VS.Interaction.VSHand;
            if (m_userOrientedFeedback)
            {
                m_userOrientedFeedback.OnClickFeedbacks(vSHand, null, null);
            }
        }
    }
}
