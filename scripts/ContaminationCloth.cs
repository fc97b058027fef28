/*
 * Holds a cloth's contamination flag and particle type, which the area sets and the detector
 * reads, and turns gravity on once the hand lets go.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class ContaminationCloth : MonoBehaviour
{
    [SerializeField] bool m_isContaminated;
    [SerializeField] ParticuleType m_particuleType;
    
    private Rigidbody m_rigidbody;

    public bool IsContaminated
    {
        get => m_isContaminated;
        set => m_isContaminated = value;
    }

    public ParticuleType ParticuleType
    {
        get => m_particuleType;
        set => m_particuleType = value;
    }
    
    private void Awake()
    {
        // The particle type is reset to None here, overriding its serialized value. The
        // contamination flag keeps its serialized value.
        m_particuleType = ParticuleType.None;
        m_rigidbody = GetComponent<Rigidbody>();
    }

    private void OnDetachedFromHand(Hand hand)
    {
        m_rigidbody.useGravity = true;
    }

}
