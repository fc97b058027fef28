/*
 * Swaps the Rigidbody's constraints while the object is held. Start caches the constraints the
 * body began with, OnAttachedToHand applies the inspector-set m_attachedConstraints, and
 * OnDetachedFromHand puts the cached ones back.
 */
using UnityEngine;

public class FixPositionAndRotationWhenAttached : MonoBehaviour
{
    Rigidbody m_rigidbody;
    RigidbodyConstraints m_standardConstraints;

    [SerializeField]
    RigidbodyConstraints m_attachedConstraints;

    void Start()
    {
        m_rigidbody = GetComponent<Rigidbody>();

        if (!m_rigidbody)
        {
            Debug.LogError("FixPositionAndRotationWhenAttached: Start(): No rigidbody on this GameObject : " + gameObject.name);
            // Removing the component when there is no Rigidbody keeps the attach and detach
            // handlers from running against a missing body.
            Destroy(this);
            return;
        }

        m_standardConstraints = m_rigidbody.constraints;
    }

    private void OnAttachedToHand(Valve.VR.InteractionSystem.Hand hand)
    {
        m_rigidbody.constraints = m_attachedConstraints;
    }

    private void OnDetachedFromHand(Valve.VR.InteractionSystem.Hand hand)
    {
        m_rigidbody.constraints = m_standardConstraints;
    }
}
