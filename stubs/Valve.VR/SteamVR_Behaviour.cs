// Stand-in for Valve.VR.SteamVR_Behaviour (SteamVR's per-frame driver, a device runtime that is not here):
// the frame steps of the input system; with no device they step nothing.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Behaviour : MonoBehaviour
    {
        protected int lastFrameCount = -1;

        protected virtual void PreCull() { }
        protected virtual void FixedUpdate() { }
        protected virtual void LateUpdate() { }
        protected virtual void Update() { }
    }
}
