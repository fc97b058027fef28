// Stand-in for Valve.VR.SteamVR_RenderModel (SteamVR's controller model loader, a device that is not here):
// which device it shows and the name of its model; no model is loaded, so the name stays empty.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_RenderModel : MonoBehaviour
    {
        public SteamVR_Input_Sources inputSource;
        public string renderModelName { get; private set; }
    }
}
