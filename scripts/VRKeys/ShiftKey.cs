/*
 * On trigger it only calls keyboard.ToggleShift; its material changes through Toggle, and Enable
 * reapplies the material for the stored state. The label comes from shiftButtonLabel.
 */
using UnityEngine;

namespace VRKeys
{
    public class ShiftKey : Key
    {
        private bool shifted = false;

        public override void HandleTriggerEnter(Collider other)
        {
            keyboard.ToggleShift();
        }

        public override void Enable()
        {
            base.Enable();
            // Runs after base.Enable, so any material the base sets is replaced by the one for the
            // stored shift state.
            meshRenderer.material = shifted ? activeMat : inactiveMat;
        }

        public void Toggle(bool shift)
        {
            shifted = shift;
            meshRenderer.material = shifted ? activeMat : inactiveMat;
        }

        public override void UpdateLayout(Layout translation)
        {
            label.text = translation.shiftButtonLabel;
        }
    }
}
