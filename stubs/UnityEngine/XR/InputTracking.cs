// Stand-in for UnityEngine.XR.InputTracking (the Unity engine is not here): no XR runtime tracks a
// device here. A node's pose is its tracked device's, set by whoever drives the device (SetLocalPose,
// as the SteamVR actions' states are set); a node given a pose is reported tracked, under its node's
// name, and the others are at the origin.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        private static readonly Dictionary<XRNode, (Vector3 position, Quaternion rotation)> s_poses = new Dictionary<XRNode, (Vector3, Quaternion)>();

        /// <summary>The node's device moved: set by whoever drives the device, not by the engine's callers.</summary>
        public static void SetLocalPose(XRNode node, Vector3 position, Quaternion rotation) => s_poses[node] = (position, rotation);

        public static Vector3 GetLocalPosition(XRNode node) => s_poses.TryGetValue(node, out var pose) ? pose.position : Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => s_poses.TryGetValue(node, out var pose) ? pose.rotation : Quaternion.identity;
        public static string GetNodeName(ulong uniqueId) => s_poses.ContainsKey((XRNode)uniqueId) ? ((XRNode)uniqueId).ToString() : "";

        public static void GetNodeStates(List<XRNodeState> nodeStates)
        {
            nodeStates.Clear();
            foreach (var node in s_poses)
                nodeStates.Add(new XRNodeState { uniqueID = (ulong)node.Key, nodeType = node.Key, position = node.Value.position, tracked = true });
        }

        public static void Recenter() { }
    }
}
