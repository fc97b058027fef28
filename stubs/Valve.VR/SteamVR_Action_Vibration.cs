// Stand-in for Valve.VR.SteamVR_Action_Vibration (SteamVR, a VR device runtime that is not here): a haptic
// output action; there is no controller to vibrate, so a pulse does nothing.
namespace Valve.VR
{
    public class SteamVR_Action_Vibration
    {
        public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources inputSource)
        {
        }
    }
}
