/*
 * A trigger slot that hooks an ISlotable object once it is let go inside it. While the user
 * manager reports the object attached, the slot records it as hovering and shows the hovered
 * material. When that same object is reported idling, the slot hooks it. Only one object is hooked
 * at a time, and leaving the trigger detaches it.
 */
using UnityEngine;
using VS;
using VS.Interaction.SelectionSystem;
using Valve.VR.InteractionSystem;
using Script.General.Managers;

public class SlotBehaviour : MonoBehaviour
{
    public Material m_defaultSlotMaterial;
    public Material m_hoveredSlotMaterial;
    UserManager m_userManager;
    GameObject m_hoveringObject = null;
    GameObject m_hookedObject = null;

    void Awake()
    {
        m_userManager = GlobalManager.Instance.UserManager;
    }

    private void OnTriggerStay(Collider other)
    {

        // While an object is hooked, every other collider is ignored.
        if (m_hookedObject) return;


        ISlotable slotable = other.GetComponent<ISlotable>();

        if (slotable == null) return;

        SelectionInfo primaryInteractableInfo = m_userManager.GetSelectionInfo(other.gameObject, SelectionInfo.State.Attached);
        // Both lookups use the same object: one for the attached state and one for the idling
        // state.
        SelectionInfo anyStateGetSelectionInfo = m_userManager.GetSelectionInfo(other.gameObject, SelectionInfo.State.Idling);

        if (primaryInteractableInfo != null)
        {
            m_hoveringObject = slotable.gameObject;
            GetComponent<Renderer>().material = m_hoveredSlotMaterial;
            return;
        }
        else
        if (m_hoveringObject == slotable.gameObject && anyStateGetSelectionInfo != null)
        {
            // The slot keeps whatever Hook returns; if that is null, the slot stays free.
            m_hookedObject = slotable.Hook(gameObject);
        }

        GetComponent<Renderer>().material = m_defaultSlotMaterial;
    }

    private void OnTriggerExit(Collider col)
    {
        if (col.gameObject == m_hookedObject)
        {
            // The slot keeps whatever Detach returns, and is free again only if that is null.
            m_hookedObject = m_hookedObject.GetComponent<ISlotable>().Detach();
            Debug.Log("unhooked " + col.gameObject);
        }
        GetComponent<Renderer>().material = m_defaultSlotMaterial;
    }
}
