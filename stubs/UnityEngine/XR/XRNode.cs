// Stand-in for UnityEngine.XR.XRNode (the Unity engine is not here): the tracked XR nodes.
namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftEye,
        RightEye,
        CenterEye,
        Head,
        LeftHand,
        RightHand
    }
}
