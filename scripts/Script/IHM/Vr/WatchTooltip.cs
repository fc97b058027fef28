/*
 * Tooltip variant whose hand hover shows or hides the tooltip on the other hand rather than on the
 * hovering one. Raycast hover also uses the other hand, except in power-wall mode, where the
 * pointing hand shows it.
 */
using Script.Interaction.SelectionSystem.Raycast;
using Valve.VR.InteractionSystem;

namespace Script.IHM.Vr
{
    public class WatchTooltip : WorldTooltip
    {
        public override void OnHandHoverBegin(Hand hand)
        {
            // Nothing happens when the other hand is missing or is not a VSHand.
            if (hand.otherHand is not VS.Interaction.VSHand vsHand) { return; }

            StartDisplayTooltip(vsHand);
        }
        public override void OnHandHoverEnd(Hand hand)
        {
            if (hand.otherHand is not VS.Interaction.VSHand vsHand) { return; }

            StopDisplayTooltip(vsHand);
        }
        public override void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {
            Hand hand = rayStr.hand;
            if (!hand) { return; }
            // This check applies in power-wall mode too, even though the other hand is not used
            // there.
            if (hand.otherHand is not VS.Interaction.VSHand vsHand) { return; }

            if (InputManager.IsPowerWallMode())
            {
                // In power-wall mode the pointing hand itself shows the tooltip. Nothing is
                // shown if that hand is not a VSHand.
                if (hand is VS.Interaction.VSHand selfHand) { StartDisplayTooltip(selfHand); }
            }
            else
            {
                StartDisplayTooltip(vsHand);
            }
        }
        public override void OnRaycastHoverEnd()
        {
            // Stops the tooltip on whichever displayer currently shows it, whatever hand started
            // it.
            base.OnRaycastHoverEnd();
        }
    }
}
