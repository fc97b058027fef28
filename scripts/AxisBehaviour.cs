/*
 * Draws an axis as a 2000-unit, two-point line centred on a given origin, with the direction taken
 * from the serialized axis setting.
 */
using UnityEngine;

public class AxisBehaviour : MonoBehaviour
{
    [SerializeField] private LineRenderer m_lineRenderer;
    
    [SerializeField] private MeasureCreationBehaviour.AXIS m_axis;
    
    public void SetOrigin(Vector3 origin)
    {
        // Vector3.one stays only for an axis value other than X, Y or Z, which gives a short
        // diagonal segment.
        var offset = Vector3.one;
        switch (m_axis)
        {
            case MeasureCreationBehaviour.AXIS.X:
                offset = Vector3.right * 1000;
                break;
            case MeasureCreationBehaviour.AXIS.Y:
                offset = Vector3.forward * 1000;
                break;
            case MeasureCreationBehaviour.AXIS.Z:
                offset = Vector3.up * 1000;
                break;
            default:
                break;
        }
        
        // Example: origin (2,0,0) on X gives endpoints (-998,0,0) and (1002,0,0). The LineRenderer
        // must have at least two positions.
        m_lineRenderer.SetPosition(0, origin - offset);
        m_lineRenderer.SetPosition(1, origin + offset);
    }
}
