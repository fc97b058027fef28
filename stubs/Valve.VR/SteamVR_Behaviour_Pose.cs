// Stand-in for Valve.VR.SteamVR_Behaviour_Pose (SteamVR's tracked device component, a device that is not
// here): which device it follows and its pose action; nothing is tracked, so the object stays where it is put.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Action_Pose poseAction = new SteamVR_Action_Pose();
        public SteamVR_Input_Sources inputSource;

        /// <summary>The tracked device index; no device is connected, so there is none (-1).</summary>
        public int GetDeviceIndex() => -1;
    }
}
