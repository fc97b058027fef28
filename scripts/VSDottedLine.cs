using UnityEngine;

/// <summary>
/// A dotted line between two points (a picked point and its projection, or a point being moved and
/// its ghost), drawn by the LineRenderer beside it.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class VSDottedLine : MonoBehaviour
{
    public void DrawDottedLine(Vector3 from, Vector3 to)
    {
        LineRenderer line = GetComponent<LineRenderer>();
        line.positionCount = 2;
        line.SetPosition(0, from);
        line.SetPosition(1, to);
        line.enabled = true;
    }
}
