// Stand-in for Valve.VR.SteamVR_ActionSet (SteamVR, a VR device runtime that is not here): a set of actions;
// with no device to bind them, activating it changes nothing.
namespace Valve.VR
{
    public class SteamVR_ActionSet
    {
        public void Activate(SteamVR_Input_Sources activateForSource = SteamVR_Input_Sources.Any, int priority = 0, bool disableAllOtherActionSets = false) { }
    }
}
