/*
 * Each trigger toggles the keyboard's lock and flips the key's own shifted flag, which picks the
 * active or inactive material; the label comes from lockedButtonLabel.
 */
using UnityEngine;

namespace VRKeys
{
    public class LockedKey : Key
    {
        private bool shifted = false;

        public override void HandleTriggerEnter(Collider other)
        {
            keyboard.ToggleLocked();
            shifted = !shifted;
            meshRenderer.material = shifted ? activeMat : inactiveMat;
        }

        public override void UpdateLayout(Layout translation)
        {
            label.text = translation.lockedButtonLabel;
        }
    }
}
