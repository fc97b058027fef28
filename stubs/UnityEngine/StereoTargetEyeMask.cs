// Stand-in for UnityEngine.StereoTargetEyeMask (the Unity engine is not here): the eyes a camera renders to.
namespace UnityEngine
{
    [System.Flags]
    public enum StereoTargetEyeMask
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = Left | Right
    }
}
