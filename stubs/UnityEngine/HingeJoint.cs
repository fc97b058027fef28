// Stand-in for UnityEngine.HingeJoint (the Unity engine is not here): a hinge joint that keeps its limits.
namespace UnityEngine
{
    public class HingeJoint : Joint
    {
        public bool useLimits { get; set; }
        public JointLimits limits { get; set; }
    }
}
