// Stand-in for VRKeys.Keyboard (the VRKeys VR keyboard asset): holds the typed text and the shift and
// caps-lock states that its keys change.
using UnityEngine;

namespace VRKeys
{
    public class Keyboard : MonoBehaviour
    {
        public string text = "";
        public bool shifted;
        public bool locked;

        /// <summary>Appends the character; a one-shot shift (not locked) ends after it.</summary>
        public void AddCharacter(string character)
        {
            text += character;
            if (shifted && !locked) shifted = false;
        }

        public void ToggleShift() => shifted = !shifted;

        public void ToggleLocked()
        {
            locked = !locked;
            shifted = locked;
        }
    }
}
