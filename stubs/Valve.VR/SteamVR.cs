// Stand-in for Valve.VR.SteamVR (SteamVR, a VR device runtime that is not here), with the PowerWall flag of
// the patched copy: no headset is ever found, so Initialize fails and instance stays null.
namespace Valve.VR
{
    public class SteamVR
    {
        public enum InitializedStates
        {
            None,
            Initializing,
            InitializeSuccess,
            InitializeFailure,
        }

        public static bool enabled { get; set; } = true;
        public static bool active => instance != null;
        public static SteamVR instance { get; private set; }
        public static InitializedStates initializedState { get; set; } = InitializedStates.None;
        public static bool IsPowerWallModeActive { get; set; }

        public static void Initialize(bool forceUnityVRMode = false)
        {
            initializedState = enabled ? InitializedStates.InitializeFailure : InitializedStates.None;
        }

        public static void SafeDispose() { instance = null; }
    }
}
