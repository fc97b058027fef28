using Script.IHM;
using UnityEngine;

/// <summary>
/// The annotation tab of the tablet: offers the program's annotation images (none until they are
/// loaded) for new annotations, holds the ticket list and the note form, and opens or closes that
/// form for a ticket to edit.
/// </summary>
public class AnnotationChooserBehaviour : MonoBehaviour
{
    [SerializeField] private TicketMenuBehaviour m_ticketMenuBehaviour;
    [SerializeField] private NoteCreation m_noteCreation;
    [SerializeField] private GameObject m_editTab;

    public Sprite[] GetImages()
    {
        return AnnotationImages.APPLICATIONIMAGES ?? new Sprite[0];
    }

    public TicketMenuBehaviour GetTicketMenuBehaviour()
    {
        return m_ticketMenuBehaviour;
    }

    public void OpenAndEdit(TicketBehaviour ticket)
    {
        if (m_editTab) m_editTab.SetActive(true);
        m_noteCreation.SetToEditMode(ticket);
    }

    public void CloseEditTab()
    {
        if (m_editTab) m_editTab.SetActive(false);
    }
}
