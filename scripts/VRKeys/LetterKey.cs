/*
 * A key that types its character: on trigger enter it sends the current character to the keyboard
 * and calls ActivateFor(0.3f). The shifted property swaps which string the main and secondary
 * labels display.
 */
using TMPro;
using UnityEngine;

namespace VRKeys
{
    public class LetterKey : Key
    {
        public TextMeshPro shiftedLabel;
        public string character = "";
        public string shiftedChar = "";

        private bool _shifted;

        /// <summary>
        /// Setting shifted rewrites both labels; with character "a" and shiftedChar "A", true shows
        /// A on label and a on shiftedLabel.
        /// </summary>
        public bool shifted
        {
            get { return _shifted; }
            set
            {
                _shifted = value;
                label.text = _shifted ? shiftedChar : character;
                shiftedLabel.text = _shifted ? character : shiftedChar;
            }
        }

        public string GetCharacter()
        {
            // Uses the same rule as label in the setter, so the typed character matches the one
            // shown.
            return _shifted ? shiftedChar : character;
        }

        public override void HandleTriggerEnter(Collider other)
        {
            keyboard.AddCharacter(GetCharacter());
            // Activate the entered key
            ActivateFor(0.3f);
        }
    }
}
