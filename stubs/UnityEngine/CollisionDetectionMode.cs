// Stand-in for UnityEngine.CollisionDetectionMode (the Unity engine is not here): the rigidbody collision detection modes.
namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }
}
