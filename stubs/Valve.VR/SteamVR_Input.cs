// Stand-in for Valve.VR.SteamVR_Input (SteamVR, a VR device runtime that is not here): the input system's
// per-frame steps; with no device there is nothing to read, so the steps only count as done.
namespace Valve.VR
{
    public static class SteamVR_Input
    {
        public static void InitializeWithoutNewActionSets(bool force = false) { }
        public static void Update() { }
        public static void LateUpdate() { }
        public static void FixedUpdate() { }
        public static void OnPreCull() { }
    }
}
