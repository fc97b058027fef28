/*
 * On trigger it adds a single space through the keyboard and calls ActivateFor(0.3f); its label
 * comes from spaceButtonLabel.
 */
using UnityEngine;

namespace VRKeys
{
    public class SpaceKey : Key
    {
        public override void HandleTriggerEnter(Collider other)
        {
            keyboard.AddCharacter(" ");
            // Activate the space key
            ActivateFor(0.3f);
        }

        public override void UpdateLayout(Layout translation)
        {
            label.text = translation.spaceButtonLabel;
        }
    }
}
