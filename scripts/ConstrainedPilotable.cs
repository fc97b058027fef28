/*
 * Lets a hand selector drive this object: the getters forward the selector's hovered, selected and
 * dragged objects, and OnDrag moves the parent.
 */
using UnityEngine;

public class ConstrainedPilotable : MonoBehaviour, IPilotable
{
    [Range(0, 20)]
    public float speed = 1.0f;
    private HandObjectSelecter m_handObjectSelecter;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter()
    {
        Debug.Log($"Triggered: {gameObject.name}");
        return;
    }

    public void SetPilotageHandManager(MonoBehaviour instance)
    {
        // The "as" cast stores null for any other type, so the getters then return null.
        m_handObjectSelecter = instance as HandObjectSelecter;
    }

    public void OnSelection()
    {
    }

    public GameObject GetHoveredGameObject() => m_handObjectSelecter ? m_handObjectSelecter.hoveredGameObject : null;

    public GameObject GetSelectedGameObject() => m_handObjectSelecter ? m_handObjectSelecter.selectedGameObject : null;

    public GameObject GetDraggedGameObject() => m_handObjectSelecter ? m_handObjectSelecter.m_draggedObject : null;

    public void OnDrag(Vector3 dragInfo)
    {
        // Moves the parent, not this object, along the parent's own axes; with speed 2, a drag of
        // (1,0,0) and a 0.02 s frame, it moves 0.04 units.
        gameObject.transform.parent.Translate(dragInfo * speed * Time.deltaTime);
        return;
    }
}
