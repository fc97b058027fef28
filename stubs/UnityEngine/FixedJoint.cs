// Stand-in for UnityEngine.FixedJoint (the Unity engine is not here): a joint that holds two bodies together.
namespace UnityEngine
{
    public class FixedJoint : Joint { }
}
