using Script;
using UnityEngine;
using Valve.VR.InteractionSystem;

/// <summary>
/// The hand's object selecter that the pilotable objects (IPilotable) read: the object under the
/// hand's ray is the hovered one; the hand's trigger action (the input manager's Grab, as the hand's
/// other selections) selects it on its press, and keeps it as the dragged one from the next frame while held,
/// handing it the drag.
/// Each pilotable it hovers is handed this selecter (SetPilotageHandManager), as the pilotables
/// read their state from it.
/// </summary>
public class HandObjectSelecter : MonoBehaviour
{
    public float maxDistance = 10f;

    public GameObject hoveredGameObject;
    public GameObject selectedGameObject;
    public GameObject m_draggedObject;

    private Vector3 m_lastPosition;

    void Update()
    {
        hoveredGameObject = null;
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, maxDistance))
        {
            var pilotable = hit.collider.GetComponentInParent<IPilotable>();
            if (pilotable != null)
            {
                hoveredGameObject = ((MonoBehaviour)pilotable).gameObject;
                pilotable.SetPilotageHandManager(this);
            }
        }

        var trigger = InputManager.Instance.Grab;
        var handType = GetComponent<Hand>().handType;
        bool pressed = trigger.GetStateDown(handType);
        if (pressed)
        {
            selectedGameObject = hoveredGameObject;
            m_lastPosition = transform.position;
        }
        m_draggedObject = !pressed && selectedGameObject && trigger.GetState(handType) ? selectedGameObject : null;
        if (!m_draggedObject)
            return;

        // A constrained pilotable moves its parent by the hand's displacement in the parent's own axes,
        // as it translates it; any other goes to its position plus it.
        Vector3 displacement = transform.position - m_lastPosition;
        m_lastPosition = transform.position;
        var dragged = m_draggedObject.GetComponent<IPilotable>();
        dragged.OnDrag(dragged is ConstrainedPilotable
            ? m_draggedObject.transform.parent.InverseTransformDirection(displacement)
            : m_draggedObject.transform.position + displacement);
    }
}
