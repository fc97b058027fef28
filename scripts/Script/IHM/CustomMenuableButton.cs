/*
 * Plain data for one menu button: its click action, its label and flags for confirmation-menu
 * control, interactability, raycasting and a desktop override. The constructor defaults to no
 * action and empty text, interactable and raycastable, with the other two flags off.
 */
using UnityEngine.Events;

namespace Script.IHM
{
    public struct CustomMenuableButton
    {
        public UnityAction ActionOnClick;
        public string ButtonText;
        public bool IsControlledByConfirmationMenu;
        public bool IsInteractable;
        public bool IsRaycastable;
        public bool ForceOverrideDesktop;

        public CustomMenuableButton(UnityAction actionOnClick = null, string text = "",
            bool isControlledByConfirmationMenu = false, bool isInteractable = true,
            bool isRaycastable = true, bool forceOverrideDesktop = false)
        {
            ActionOnClick = actionOnClick;
            ButtonText = text;
            IsControlledByConfirmationMenu = isControlledByConfirmationMenu;
            IsInteractable = isInteractable;
            IsRaycastable = isRaycastable;
            ForceOverrideDesktop = forceOverrideDesktop;
        }
    }
}
