// Stand-in for UnityEngine.ForceMode (the Unity engine is not here): how a force is applied to a rigidbody.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }
}
