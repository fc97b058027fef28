// Stand-in for UnityEngine.RigidbodyInterpolation (the Unity engine is not here): rigidbody interpolation modes.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }
}
