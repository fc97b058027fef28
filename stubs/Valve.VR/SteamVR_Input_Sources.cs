// Stand-in for Valve.VR.SteamVR_Input_Sources (SteamVR, a VR device runtime that is not here): the devices an action is read from.
namespace Valve.VR
{
    public enum SteamVR_Input_Sources
    {
        Any,
        LeftHand,
        RightHand,
        LeftFoot,
        RightFoot,
        LeftShoulder,
        RightShoulder,
        Waist,
        Chest,
        Head,
        Gamepad,
        Camera,
        Keyboard,
        Treadmill,
    }
}
