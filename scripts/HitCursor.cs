/*
 * Caches the UI raycaster and event system found on this same object at start, and keeps the last
 * physics hit passed to Raycast.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HitCursor : MonoBehaviour
{
    private GraphicRaycaster m_Raycaster;
    private PointerEventData m_PointerEventData;
    private EventSystem m_EventSystem;

    private RaycastHit m_ray;

    void Start()
    {
        m_Raycaster = GetComponent<GraphicRaycaster>();
        m_EventSystem = GetComponent<EventSystem>();
    }

    void Update()
    {
    }

    public void Raycast(Ray ray, RaycastHit hit)
    {
        m_ray = hit;
    }
}
