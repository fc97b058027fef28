// Stand-in for UnityEngine.XR.InputTracking (the Unity engine is not here): no XR device is tracked
// here: no node states are reported and every node is at the origin.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        public static Vector3 GetLocalPosition(XRNode node) => Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => Quaternion.identity;
        public static string GetNodeName(ulong uniqueId) => "";
        public static void GetNodeStates(List<XRNodeState> nodeStates) => nodeStates.Clear();
        public static void Recenter() { }
    }
}
