/*
 * When a SteamVR hand hovering this object starts a grip, spawns a cloth in that hand, makes it
 * collide with the pump capsule, attaches it and raises ClothTaken.
 */
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;

public class ClothSelectionBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject m_clothPrefab;

    [SerializeField]
    private Material m_doubleSidedMaterialRef;

    [SerializeField]
    private CapsuleCollider m_pumpCapsuleCollider;

    public UnityEvent ClothTaken;

    private void HandHoverUpdate(Hand hand)
    {
        if (hand.GetGrabStarting(GrabTypes.Grip) == GrabTypes.Grip)
        {
            var clone =
                Instantiate(m_clothPrefab, hand.transform);
            // The trash, contamination area and detector all find the cloth by this exact name.
            clone.name = "ContaminationCloth";
            var cloneRb = clone.GetComponent<Rigidbody>();
            // Physics is frozen while the clone is positioned and attached.
            cloneRb.isKinematic = true;
            cloneRb.useGravity = false;
            clone.transform.localPosition = Vector3.zero;

            var cloneCloth = clone.GetComponent<Cloth>();
            // Replaces any capsule colliders from the prefab with the single pump collider.
            cloneCloth.capsuleColliders = new[] { m_pumpCapsuleCollider };

            var cloneRenderer = clone.GetComponent<Renderer>();
            cloneRenderer.material = m_doubleSidedMaterialRef;

            var flags = Hand.AttachmentFlags.ParentToHand | Hand.AttachmentFlags.DetachFromOtherHand;
            hand.AttachObject(clone, GrabTypes.Grip, flags);

            // Physics resumes after attaching. Gravity stays off until ContaminationCloth turns it
            // on at detach.
            cloneRb.isKinematic = false;

            ClothTaken?.Invoke();
        }

    }
}
