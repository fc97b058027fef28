// Stand-in for UnityEngine.EventSystems.RaycastResult (the Unity UI package is not here): what a
// pointer ray hit.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector3 worldPosition { get; set; }
    }
}
