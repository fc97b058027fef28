// Stand-in for UnityEngine.XR.XRNodeState (the Unity engine is not here): the tracking state of one XR node.
namespace UnityEngine.XR
{
    public struct XRNodeState
    {
        public ulong uniqueID { get; set; }
        public XRNode nodeType { get; set; }
        public Vector3 position { get; set; }
        public bool tracked { get; set; }

        public bool TryGetPosition(out Vector3 position)
        {
            position = this.position;
            return tracked;
        }
    }
}
