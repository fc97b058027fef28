// Stand-in for Valve.VR.InteractionSystem.SkeletalMotionRangeChange (SteamVR's Interaction System): the hand skeleton's range of motion to set while an object is held.
namespace Valve.VR.InteractionSystem
{
    public enum SkeletalMotionRangeChange
    {
        None = -1,
        WithController = 0,
        WithoutController = 1,
    }
}
