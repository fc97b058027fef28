// Stand-in for Valve.VR.SteamVR_Fade (SteamVR's headset fade, a rendering effect that is not here): a plain
// effect; there is no headset view to fade, so a fade asked for changes nothing.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Fade : MonoBehaviour
    {
        public static void Start(Color newColor, float duration, bool fadeOverlay = false) { }
    }
}
