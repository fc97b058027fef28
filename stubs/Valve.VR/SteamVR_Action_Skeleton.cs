// Stand-in for Valve.VR.SteamVR_Action_Skeleton (SteamVR, a VR device runtime that is not here): the hand
// skeleton action; no device gives bone data, so it is never bound.
namespace Valve.VR
{
    public class SteamVR_Action_Skeleton : SteamVR_Action_In<SteamVR_Action_Skeleton.SourceState>
    {
        public delegate void ActiveChangeHandler(SteamVR_Action_Skeleton fromAction, bool active);

        public class SourceState { }

        public event ActiveChangeHandler onActiveChange;
    }
}
