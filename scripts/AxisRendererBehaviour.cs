using TMPro;
using UnityEngine;

/// <summary>
/// Shows how a measure splits along the world axes: three axis-aligned legs, X then Y then Z, from
/// the measure's start to its end (the projected end when the point is constrained), each with its
/// length. Under axis constraints only the constrained axes are drawn.
/// </summary>
public class AxisRendererBehaviour : MonoBehaviour
{
    [SerializeField] private LineRenderer[] m_axisLines = new LineRenderer[3];
    [SerializeField] private TextMeshPro[] m_axisLengths = new TextMeshPro[3];

    private Vector3 m_start;
    private Vector3 m_end;
    private MeasureCreationBehaviour.AXIS m_constraints;

    public void SetAxeRendererParams(Vector3 start, Vector3 end, Vector3? projectedEnd,
        MeasureCreationBehaviour.AXIS constraints = MeasureCreationBehaviour.AXIS.Default)
    {
        m_start = start;
        m_end = projectedEnd ?? end;
        m_constraints = constraints;
    }

    /// <param name="lineWidth">Width of the legs; a negative width keeps the current one.</param>
    /// <param name="showLengths">Whether each leg shows its length.</param>
    /// <param name="previewTextObject">The measure's own label, which the helpers leave in place.</param>
    public void DisplayAxisHelpers(float lineWidth = -1f, bool showLengths = true, GameObject previewTextObject = null)
    {
        Vector3 corner = m_start;
        for (int axis = 0; axis < 3; axis++)
        {
            Vector3 next = corner;
            next[axis] = m_end[axis];
            bool shown = m_constraints == MeasureCreationBehaviour.AXIS.Default || ((int)m_constraints & (1 << axis)) != 0;
            LineRenderer line = m_axisLines[axis];
            if (line)
            {
                line.enabled = shown;
                line.positionCount = 2;
                line.SetPosition(0, corner);
                line.SetPosition(1, next);
                if (lineWidth >= 0f) line.SetWidth(lineWidth, lineWidth);
            }
            TextMeshPro length = m_axisLengths[axis];
            if (length)
            {
                length.gameObject.SetActive(shown && showLengths);
                length.text = Mathf.Abs(next[axis] - corner[axis]).ToString("0.00") + " m";
                length.transform.position = (corner + next) / 2f;
            }
            corner = next;
        }
    }

    public void HideAxisHelpers()
    {
        foreach (LineRenderer line in m_axisLines)
            if (line) line.enabled = false;
        foreach (TextMeshPro length in m_axisLengths)
            if (length) length.gameObject.SetActive(false);
    }
}
