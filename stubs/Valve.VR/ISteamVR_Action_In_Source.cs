// Stand-in for Valve.VR.ISteamVR_Action_In_Source (SteamVR, a VR device runtime that is not here): an input action as the code lists it.
namespace Valve.VR
{
    public interface ISteamVR_Action_In_Source
    {
        string fullPath { get; }
        bool active { get; }
        bool activeBinding { get; }
    }
}
