/*
 * Shows the keyboard object when this UI element is selected through the event system, and hides
 * it on deselection only when the flag is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace VRUiKits.Utils
{
    public class InvokeKeyboard : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public GameObject keyboard;
        public bool hideKeyboardOnDeslect;
        public void OnSelect(BaseEventData eventData)
        {
            if (!keyboard.activeSelf)
            {
                keyboard.SetActive(true);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // With the flag off, the keyboard stays visible after deselection.
            if (hideKeyboardOnDeslect && keyboard.activeSelf)
            {
                keyboard.SetActive(false);
            }
        }
    }
}
