// Stand-in for Valve.VR.EVRSkeletalMotionRange (OpenVR, a VR device runtime that is not here): how far the hand skeleton bends.
namespace Valve.VR
{
    public enum EVRSkeletalMotionRange
    {
        WithController = 0,
        WithoutController = 1,
    }
}
