using Script;
using Script.General.Managers;
using Script.IHM;
using Sirenix.Utilities;

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using NORRINO.Scripts;
using UnityEngine.Localization.Settings;

/// <summary>
/// Behavior class for handling the tickets list (adding/deleting/changing the title and
/// disabling/enabling notes)
/// </summary>
public class TicketMenuBehaviour : MonoBehaviour
{
    /// <summary>
    /// Prefab of UI list item, aka one line in the scrollview
    /// </summary>
    [SerializeField]
    private GameObject m_listItem;
    /// <summary>
    /// Content element, ie the parent transform of the instanciated list items
    /// </summary>
    [SerializeField]
    private Transform m_contentTransform;
    /// <summary>
    /// Image displayed on an annotation with text list item
    /// </summary>
    [SerializeField]
    private Sprite m_annotationWithTextSprite;
    /// <summary>
    /// Image displayed on an annotation audio list item
    /// </summary>
    [SerializeField]
    private Sprite m_annotationAudioSprite;
    /// <summary>
    /// Image displayed on an annotation ticket list item
    /// </summary>
    [SerializeField]
    private Sprite m_annotationNoteSprite;

    /// <summary>
    /// Button to control every annotation ticket's visibility at once
    /// </summary>
    [SerializeField]
    private Toggle m_toggleTicket;
    /// <summary>
    /// Button to control every annotation's (with text) visibility at once
    /// </summary>
    [SerializeField]
    private Toggle m_toggleAnnotation;
    /// <summary>
    /// Button to control every annotation with audio's visibility at once
    /// </summary>
    [SerializeField]
    private Toggle m_toggleAudio;

    /// <summary>
    /// Because custom annotation is chosen outside of the menu,
    /// need to keep track of the chooser behaviour here to pass it
    /// to an inspected annotation
    /// </summary>
    [SerializeField]
    private AnnotationChooserBehaviour m_annotationChooserBehaviour;

    /// <summary>
    /// Delete confirmation panel, triggered when a note is deleted
    /// </summary>
    [SerializeField]
    private GameObject m_deleteConfirmationPrefab;

    /// <summary>
    /// Panel displayed when export to csv button is pressed
    /// </summary>
    [SerializeField]
    private GameObject m_exportConfirmationPrefab;

    /// <summary>
    /// Accept confirmation button of the confirmation panel
    /// </summary>
    [SerializeField]
    private VRButton m_deleteConfirmationPrefabAcceptButton;
    /// <summary>
    /// Reject confirmation button of the confirmation panel
    /// </summary>
    [SerializeField]
    private VRButton m_deleteConfirmationPrefabCancelButton;

    /// <summary>
    /// Maps each instantiated list row to the annotation it stands for; every handler below looks
    /// rows up by reference in this map.
    /// </summary>
    private Dictionary<GameObject, Annotation> m_annotations = new();
    /// <summary>
    /// char used as the CSV separator
    /// </summary>
    private const string SEPARATOR = ";";

    /// <summary>
    /// Session manager instance, to know about added/removed annotations
    /// </summary>
    private SessionManager m_sessionManager;
    /// <summary>
    /// Counters used to number the default titles of text and audio annotations
    /// </summary>
    private int m_annotationWithTextIndex;
    private int m_annotationAudioIndex;

    // Start is called before the first frame update
    private void Start()
    {
        // Needs the global session manager to be ready by Start; the listeners must be attached
        // before the replay loop below.
        m_sessionManager = GlobalManager.Instance.SessionManager;
        m_sessionManager.AnnotationAdded.AddListener(OnAnnotationAdded);
        m_sessionManager.AnnotationRemoved.AddListener(OnAnnotationRemoved);

        m_sessionManager.AnnotationChanged.AddListener(OnAnnotationChanged);
        m_sessionManager.OnHideAnnotation.AddListener(OnAnnotationHidden);
        m_sessionManager.OnShowAnnotation.AddListener(OnAnnotationShow);

        m_sessionManager.OnRefreshItemListEye.AddListener(RefreshEye);

        // Adding already present annotations in case the menu is opened after adding some
        foreach (var annotation in m_sessionManager.GetAnnotationList())
        {
            // Replays annotations that already exist, so a menu opened late still lists every one
            // of them.
            OnAnnotationAdded(annotation);
        }
    }

    private void OnAnnotationRemoved(Annotation annotation)
    {
        // Iterates over a copy because entries are removed from the dictionary while looping.
        foreach(var (gameObject, anno) in m_annotations.ToArray())
        {
            if(ReferenceEquals(annotation, anno))
            {
                // Destroys the annotation's own object as well as its row.
                Destroy(m_annotations[gameObject].gameObject);
                Destroy(gameObject.gameObject);
                m_annotations.Remove(gameObject);
            }
        }
    }

    private void RefreshEye(Annotation annotation)
    {
        foreach (var (gameObject, anno) in m_annotations)
        {
            if (ReferenceEquals(annotation, anno))
            {
                // A direct cast throws if the annotation is not a TicketBehaviour, so only tickets
                // should raise this event.
                var myTicket = (TicketBehaviour)annotation;
                if (myTicket != null)
                {
                    // Only a visibility of exactly 1 counts as visible; any other value marks the
                    // row as hidden.
                    if (myTicket.Visibility == 1)
                    {
                        gameObject.GetComponent<NoteItemListBehaviour>().NoteSetVisible();
                    }
                    else
                    {
                        gameObject.GetComponent<NoteItemListBehaviour>().NoteSetInvisible();
                    }
                }
                break;
            }
        }
    }

    private void OnAnnotationChanged(Annotation annotation)
    {
        foreach (var (gameObject, anno) in m_annotations)
        {
            if (ReferenceEquals(annotation, anno))
            {
                // Assumes the changed annotation carries a TicketBehaviour; text and audio
                // annotations would fail on GetTitle here.
                var myTicket = annotation.gameObject.GetComponent<TicketBehaviour>();
                gameObject.GetComponent<NoteItemListBehaviour>().EditAnnotationTitle(myTicket.GetTitle());
                break;
            }
        }
    }
    private void OnAnnotationHidden(Annotation annotation)
    {
        foreach (var (gameObject, anno) in m_annotations)
        {
            if (ReferenceEquals(annotation, anno))
            {
                gameObject.GetComponent<NoteItemListBehaviour>().MakeItemInvisible();
                break;
            }
        }
    }
    private void OnAnnotationShow(Annotation annotation)
    {
        foreach (var (gameObject, anno) in m_annotations)
        {
            if (ReferenceEquals(annotation, anno))
            {
                gameObject.GetComponent<NoteItemListBehaviour>().MakeItemVisible();
                break;
            }
        }
    }

    private void OnAnnotationAdded(Annotation annotation)
    {
        // Exact type checks mean subclasses of these three types are never listed.
        if(annotation.GetType() == typeof(AnnotationWithOptionalTextBehaviour))
        {
            AnnotationAdded(annotation as AnnotationWithOptionalTextBehaviour);
        }
        if(annotation.GetType() == typeof(AnnotationAudioBehavior))
        {
            AnnotationAdded(annotation as AnnotationAudioBehavior);
        }
        if(annotation.GetType() == typeof(TicketBehaviour))
        {
            AnnotationAdded(annotation as TicketBehaviour);
        }
    }

    private void AnnotationAdded(AnnotationWithOptionalTextBehaviour annotation)
    {
        var item = Instantiate(m_listItem, m_contentTransform);
        var noteItem = item.GetComponent<NoteItemListBehaviour>();
        noteItem.SetNonInteractableIcons();
        // Numbers are never reused: the third text annotation is titled "Annotation Text 3" even
        // if earlier ones were deleted.
        m_annotationWithTextIndex++;
        string newTitle = "Annotation Text " + m_annotationWithTextIndex;
        noteItem.Initialization(annotation, newTitle, annotation.gameObject.transform.position, m_annotationWithTextSprite, m_annotationChooserBehaviour);
        m_annotations.Add(item, annotation);


    }
    private void AnnotationAdded(AnnotationAudioBehavior annotation)
    {
        var item = Instantiate(m_listItem, m_contentTransform);
        var noteItem = item.GetComponent<NoteItemListBehaviour>();
        noteItem.SetNonInteractableIcons();
        m_annotationAudioIndex++;
        string newTitle = "Annotation Audio " + m_annotationAudioIndex;
        noteItem.Initialization(annotation, newTitle, annotation.gameObject.transform.position, m_annotationAudioSprite, m_annotationChooserBehaviour);
        m_annotations.Add(item, annotation);
    }
    private void AnnotationAdded(TicketBehaviour annotation)
    {
        var item = Instantiate(m_listItem, m_contentTransform);
        var noteItem = item.GetComponent<NoteItemListBehaviour>();
        // Only ticket rows get interactable icons; text and audio rows do not.
        noteItem.SetInteractableIcons();
        string newTitle = annotation.GetTitle();

        // A ticket whose object is inactive when added starts with its row shown as hidden.
        if (!annotation.gameObject.activeSelf)
        {
            noteItem.NoteSetInvisible();
        }

        noteItem.Initialization(annotation, newTitle, annotation.gameObject.transform.position, m_annotationNoteSprite, m_annotationChooserBehaviour);
        m_annotations.Add(item, annotation);
    }

    public void ToggleAllTickets()
    {
        foreach (var (gameObject, anno) in m_annotations)
        {
            if (anno.GetType() == typeof(TicketBehaviour))
            {
                // Hides or shows the rows only; the annotations in the scene are left as they are.
                gameObject.SetActive(m_toggleTicket.isOn);
            }
        }
    }
    public void ToggleAllAnnotations()
    {
        foreach (var (gameObject, anno) in m_annotations)
        {
            if (anno.GetType() == typeof(AnnotationWithOptionalTextBehaviour))
            {
                gameObject.SetActive(m_toggleAnnotation.isOn);
            }
        }
    }
    public void ToggleAllAudios()
    {
        foreach (var (gameObject, anno) in m_annotations)
        {
            if (anno.GetType() == typeof(AnnotationAudioBehavior))
            {
                gameObject.SetActive(m_toggleAudio.isOn);
            }
        }
    }

    private void OnDestroy()
    {
        // Detaches every session-manager listener registered in Start.
        m_sessionManager.AnnotationAdded.RemoveListener(OnAnnotationAdded);
        m_sessionManager.AnnotationRemoved.RemoveListener(OnAnnotationRemoved);
        m_sessionManager.AnnotationChanged.RemoveListener(OnAnnotationChanged);
        m_sessionManager.OnHideAnnotation.RemoveListener(OnAnnotationHidden);
        m_sessionManager.OnShowAnnotation.RemoveListener(OnAnnotationShow);
        m_sessionManager.OnRefreshItemListEye.RemoveListener(RefreshEye);
    }

    public void OpenConfirmationPrefab(NoteItemListBehaviour noteItem)
    {
        m_deleteConfirmationPrefab.SetActive(true);
        // Listeners pile up on the shared buttons, so CloseDeleteConfirmationPrefab must clear
        // them before the panel opens for another note.
        m_deleteConfirmationPrefabAcceptButton.onClick.AddListener(noteItem.DestroyAnnotation);
        m_deleteConfirmationPrefabAcceptButton.onClick.AddListener(CloseDeleteConfirmationPrefab);
        m_deleteConfirmationPrefabCancelButton.onClick.AddListener(CloseDeleteConfirmationPrefab);
    }

    
    /// <summary>
    /// Create the notes and tickets csv files and display confirmation messages.
    /// </summary>
    public void ExportToCsv()
    {
        string str = ToCsv();
        // Make sure the exports folder exists
        string dir = Path.Combine(m_sessionManager.GetFolderPath("Exports"));
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        string path = Path.Combine(dir, "export_tickets.csv");
        // Overwrites any previous export_tickets.csv; with no tickets, an empty file is written.
        using (var sw = new StreamWriter(path, false, Encoding.UTF8))
        {
            sw.Write(str);
        }
        Debug.Log("CSV file written to \"" + path + "\"");

        string message = "";
        // Any locale whose name contains "English" gets the English message; every other locale
        // gets the French one.
        if (LocalizationSettings.Instance.GetSelectedLocale().LocaleName.Contains("English"))
        {
            message = "Notes and Tickets successfully exported.";
        }
        else
        {
            message = "Les Notes et les Tickets ont été exportés.";
        }
        NotificationManager.Get().CreateNotification(message);
        m_exportConfirmationPrefab.SetActive(true);
    }

    public void CloseDeleteConfirmationPrefab()
    {
        // Clears every listener, including the ones that delete the note, so a later accept cannot
        // delete an earlier note.
        m_deleteConfirmationPrefabAcceptButton.onClick.RemoveAllListeners();
        m_deleteConfirmationPrefabCancelButton.onClick.RemoveAllListeners();
        m_deleteConfirmationPrefab.SetActive(false);
    }

    public void OpenExportExplorer()
    {
        System.Diagnostics.Process.Start(Path.Combine(m_sessionManager.GetFolderPath("Exports")));
        CloseConfirmationPrefab();
    }

    /// <summary>
    /// Create the notes and tickets csv string.
    /// </summary>
    /// <returns></returns>
    private string ToCsv()
    {
        int tickets = 0;
        StringBuilder sb = new StringBuilder();
        sb.Append("Id").Append(SEPARATOR);
        // Headers follow the locale at export time, so the same data exports with different column
        // names per language.
        if (LocalizationSettings.SelectedLocale.LocaleName.Contains("English"))
        {
            sb = AppendToStringBuilder(sb, "Title", "Commentary", "Category", "Priority");
        }
        else
        {
            sb = AppendToStringBuilder(sb, "Titre", "Commentaire", "Catégorie", "Priorité");
        }

        foreach (var (entry, annotation) in m_annotations)
        {
            // Only exact TicketBehaviour entries are exported; text and audio annotations are
            // skipped.
            if (annotation.GetType() != typeof(TicketBehaviour)) continue;
            
            string category = "";
            var ticket = annotation as TicketBehaviour;

            // Priority 0 is exported as a Note and any other value as a Ticket.
            if (ticket.GetPriority() == 0)
            {
                category = "Note";
            }
            else
            {
                category = "Ticket";
            }
            
            sb.Append('\n');
            // Content is quoted so separators inside it stay in one field; quotes inside the
            // content are not escaped.
            var content = "\"" + ticket.GetContent() + "\"";
            // Ids start at 1 and count only exported tickets, e.g. rows 1, 2, 3.
            sb = AppendToStringBuilder(sb, (tickets + 1).ToString(), ticket.GetTitle(), content, category, ticket.GetPriorityAsString());
            tickets++;
        }

        //No ticket to save
        if (tickets == 0) { return ""; }

        return sb.ToString();
    }

    private StringBuilder AppendToStringBuilder(StringBuilder sb, params string[] values)
    {
        // With no values nothing is appended, not even a separator.
        if (values.IsNullOrEmpty())
        {
            return sb;
        }

        //Separate string with ';'
        sb.Append(values[0]);
        for (int i = 1; i < values.Length; i++)
        {
            sb.Append(SEPARATOR).Append(values[i]);
        }

        return sb;
    }

    public void CloseConfirmationPrefab()
    {
        m_exportConfirmationPrefab.SetActive(false);
    }
}
