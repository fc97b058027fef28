// Stand-in for Valve.VR.InteractionSystem.ControllerButtonHints (SteamVR's Interaction System: hints drawn on
// the controller model, for a device that is not here): no controller model is shown, so hints show nothing.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class ControllerButtonHints : MonoBehaviour
    {
        public static void ShowButtonHint(Hand hand, params ISteamVR_Action_In_Source[] actions) { }
        public static void HideButtonHint(Hand hand, params ISteamVR_Action_In_Source[] actions) { }
        public static void HideAllButtonHints(Hand hand) { }
        public static void ShowTextHint(Hand hand, ISteamVR_Action_In_Source action, string text, bool highlightButton = true) { }
        public static void HideTextHint(Hand hand, ISteamVR_Action_In_Source action) { }
        public static void HideAllTextHints(Hand hand) { }
    }
}
