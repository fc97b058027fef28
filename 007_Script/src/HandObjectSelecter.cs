using UnityEngine;

/// <summary>
/// The hand's object selecter that the pilotable objects (IPilotable) read: the object under the
/// hand's ray is the hovered one, and the selected and dragged ones are set by the hand's input.
/// Each pilotable it hovers is handed this selecter (SetPilotageHandManager), as the pilotables
/// read their state from it.
/// </summary>
public class HandObjectSelecter : MonoBehaviour
{
    public float maxDistance = 10f;

    public GameObject hoveredGameObject;
    public GameObject selectedGameObject;
    public GameObject m_draggedObject;

    void Update()
    {
        hoveredGameObject = null;
        if (!Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, maxDistance))
            return;
        var pilotable = hit.collider.GetComponentInParent<IPilotable>();
        if (pilotable == null)
            return;
        hoveredGameObject = ((MonoBehaviour)pilotable).gameObject;
        pilotable.SetPilotageHandManager(this);
    }
}
