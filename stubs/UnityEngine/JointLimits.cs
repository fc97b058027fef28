// Stand-in for UnityEngine.JointLimits (the Unity engine is not here): the angle range of a hinge.
namespace UnityEngine
{
    public struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
    }
}
