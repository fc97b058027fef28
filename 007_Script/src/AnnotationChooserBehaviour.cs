using Script.IHM;
using UnityEngine;

/// <summary>
/// The annotation tab of the tablet: holds the images offered for new annotations, the ticket
/// list and the note form, and opens or closes that form for a ticket to edit.
/// </summary>
public class AnnotationChooserBehaviour : MonoBehaviour
{
    [SerializeField] private Sprite[] m_images = new Sprite[0];
    [SerializeField] private TicketMenuBehaviour m_ticketMenuBehaviour;
    [SerializeField] private NoteCreation m_noteCreation;
    [SerializeField] private GameObject m_editTab;

    public Sprite[] GetImages()
    {
        return m_images;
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
