using TMPro;
using UnityEngine;

/// <summary>
/// Labels the three dimensions of a box (the bounding box of the models being edited, its first
/// child): one label per axis, in metres. With DisplayRealScale the labels give the box's size in the
/// world, otherwise its size relative to its parent.
/// </summary>
public class AxisHelpers : MonoBehaviour
{
    public bool DisplayRealScale;

    [SerializeField] private TextMeshPro[] m_axisLabels = new TextMeshPro[3];

    private void LateUpdate()
    {
        if (transform.childCount == 0) return;
        Transform box = transform.GetChild(0);
        Vector3 size = DisplayRealScale ? box.lossyScale : box.localScale;
        for (int axis = 0; axis < 3; axis++)
        {
            if (m_axisLabels[axis]) m_axisLabels[axis].text = size[axis].ToString("0.00") + " m";
        }
    }
}
