// Stand-in for UnityEngine.Input (the Unity engine is not here): no device is read; the state is
// whatever the host or a test sets.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }
}
