// Stand-in for SteamVR_Utils (SteamVR's helpers; its callers reach it without a namespace): the scale helpers the code calls, as working math.
using UnityEngine;

public static class SteamVR_Utils
{
    /// <summary>The scale held by a transformation matrix: the lengths of its three axis columns.</summary>
    public static Vector3 GetScale(Matrix4x4 matrix) => new Vector3(
        ((Vector3)matrix.GetColumn(0)).magnitude,
        ((Vector3)matrix.GetColumn(1)).magnitude,
        ((Vector3)matrix.GetColumn(2)).magnitude);

    /// <summary>The world scale of a transform along its x axis (the rig scales uniformly).</summary>
    public static float GetLossyScale(Transform t) => t.lossyScale.x;
}
