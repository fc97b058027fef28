/*
 * InitRigidbody fills in the Rigidbody from this object when none is assigned, and SetCenterOfMass
 * then copies the marker's local position into that body's center of mass.
 */
using UnityEngine;

public class CenterOfMass : MonoBehaviour
{
    [Tooltip("The wanted center of mass must be in localPosition (attached to the same GameObject).")]
    [SerializeField]
    private GameObject m_centerOfMass = null;
    [SerializeField]
    private Rigidbody m_rigidbody = null;

    private void SetCenterOfMass()
    {
        if (m_rigidbody)
        {
            // The value is relative to the marker's parent, so it lands correctly only if that
            // parent is the Rigidbody's transform.
            m_rigidbody.centerOfMass = m_centerOfMass.transform.localPosition;
        }
    }

    private void InitRigidbody()
    {
        if (!m_rigidbody)
        {
            m_rigidbody = GetComponent<Rigidbody>();
        }
    }
}
