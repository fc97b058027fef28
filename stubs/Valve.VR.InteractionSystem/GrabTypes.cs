// Stand-in for Valve.VR.InteractionSystem.GrabTypes (SteamVR's Interaction System): how a hand grabs an object.
namespace Valve.VR.InteractionSystem
{
    public enum GrabTypes
    {
        None,
        Trigger,
        Pinch,
        Grip,
        Scripted,
    }
}
