using UnityEngine;
using Valve.VR;

/// <summary>
/// Signature shared by all pointer events raised by VS_Raycast.
/// </summary>
public delegate void PointerEventHandler(object sender, PointerEventArgs e);

/// <summary>
/// Value type, so each handler gets its own copy of the hit data.
/// </summary>
public struct PointerEventArgs
{
    public uint flags;
    public SteamVR_Input_Sources fromInputSource;
    public float distance; //Distance collider hit from the raycast origin or distance to plane
    public Transform target;
    public Vector3 hitPoint;
    public Vector2 hitTexCoord; //uv coordinates of raycast
}
