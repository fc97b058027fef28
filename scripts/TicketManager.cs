/*
 * Mirrors the session's annotations into a scrollable list and exports tickets to CSV. Each
 * annotation gets one list item, and m_annotations maps that item to its annotation. Session
 * events add, remove, rename, hide or show items, and Start replays the annotations that already
 * exist. The toggle methods filter items by exact annotation type. ExportToCsv writes ticket rows
 * to an Exports folder and shows a confirmation, and a delete confirmation dialog is rewired for
 * each item it is opened for.
 */
using Script;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NORRINO.Scripts;
using Script.General.Managers;
using Script.IHM;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class TicketManager : MonoBehaviour
{
    [SerializeField] private GameObject m_listItem;
    [SerializeField] private Transform m_contentTransform;

    [SerializeField] private Sprite m_annotationWithTextSprite;
    [SerializeField] private Sprite m_annotationAudioSprite;
    [SerializeField] private Sprite m_annotationNoteSprite;

    [SerializeField] private Toggle m_toggleTicket;
    [SerializeField] private Toggle m_toggleAnnotation;
    [SerializeField] private Toggle m_toggleAudio;

    [SerializeField] private AnnotationChooserBehaviour m_annotationChooserBehaviour;

    [SerializeField] private GameObject m_deleteConfirmationPrefab;
    [SerializeField] private GameObject m_exportConfirmationPrefab;

    [SerializeField] private VRButton m_deleteButton;

    private const string SEPARATOR = ";";

    /// <summary>
    /// Keyed by the list item, with the annotation as the value, so every lookup by annotation is a
    /// linear scan.
    /// </summary>
    private Dictionary<GameObject, Annotation> m_annotations = new Dictionary<GameObject, Annotation>();
    private SessionManager m_sessionManager;

    /// <summary>
    /// These counters only go up, so a removed annotation's number is never reused. The next text
    /// annotation after "Annotation Text 3" is "Annotation Text 4" even if 3 was deleted.
    /// </summary>
    private int m_annotationWithTextIndex = 0;
    private int m_annotationAudioIndex = 0;

    private void Start()
    {
        m_sessionManager = GlobalManager.Instance.SessionManager;
        m_sessionManager.AnnotationAdded.AddListener(OnAnnotationAdded);
        m_sessionManager.AnnotationRemoved.AddListener(OnAnnotationRemoved);
        m_sessionManager.AnnotationChanged.AddListener(OnAnnotationChanged);
        m_sessionManager.OnHideAnnotation.AddListener(OnAnnotationHidden);
        m_sessionManager.OnShowAnnotation.AddListener(OnAnnotationShow);

        // Runs after subscribing, so annotations created before this Start also get list items.
        foreach (var annotation in m_sessionManager.GetAnnotationList()) OnAnnotationAdded(annotation);
    }

    private void OnAnnotationRemoved(Annotation annotation)
    {
        // Iterates over a copy because removing from a Dictionary while enumerating it throws
        // InvalidOperationException. The loop does not stop at the first match, so duplicates are
        // also cleared.
        foreach (var pair in m_annotations.ToArray())
            if (annotation == pair.Value)
            {
                // This destroys the annotation's own GameObject, and the next line destroys its
                // list item.
                Destroy(m_annotations[pair.Key].gameObject);
                Destroy(pair.Key.gameObject);
                m_annotations.Remove(pair.Key);
            }
    }

    private void OnAnnotationChanged(Annotation annotation)
    {
        foreach (var pair in m_annotations)
            if (annotation == pair.Value)
            {
                // Reads the title from a TicketBehaviour on the annotation's object, so this only
                // refreshes annotations that carry one.
                var ticket = annotation.gameObject.GetComponent<TicketBehaviour>();
                pair.Key.GetComponent<NoteItemListBehaviour>().EditAnnotationTitle(ticket.GetTitle());
                return;
            }
    }

    private void OnAnnotationHidden(Annotation annotation)
    {
        foreach (var pair in m_annotations)
            if (annotation == pair.Value)
            {
                pair.Key.GetComponent<NoteItemListBehaviour>().MakeItemInvisible();
                return;
            }
    }

    private void OnAnnotationShow(Annotation annotation)
    {
        foreach (var pair in m_annotations)
            if (annotation == pair.Value)
            {
                pair.Key.GetComponent<NoteItemListBehaviour>().MakeItemVisible();
                return;
            }
    }

    private void OnAnnotationAdded(Annotation annotation)
    {
        // The comparisons are exact type checks, so a subclass of these types matches none of them
        // and gets no list item.
        if (annotation.GetType() == typeof(AnnotationWithOptionalTextBehaviour))
            AnnotationAdded((AnnotationWithOptionalTextBehaviour)annotation);
        if (annotation.GetType() == typeof(AnnotationAudioBehavior))
            AnnotationAdded((AnnotationAudioBehavior)annotation);
        if (annotation.GetType() == typeof(TicketBehaviour))
            AnnotationAdded((TicketBehaviour)annotation);
    }

    private void AnnotationAdded(AnnotationWithOptionalTextBehaviour annotation)
    {
        var lazyListItem = Instantiate(m_listItem, m_contentTransform);
        var tb = lazyListItem.GetComponent<NoteItemListBehaviour>();
        tb.SetNonInteractableIcons();
        // The counter is incremented before use, so the first text annotation is titled
        // "Annotation Text 1".
        m_annotationWithTextIndex++;

        var title = "Annotation Text " + m_annotationWithTextIndex;
        tb.Initialization(annotation, title, annotation.gameObject.transform.position, m_annotationWithTextSprite,
            m_annotationChooserBehaviour);
        m_annotations.Add(lazyListItem, annotation);
    }

    private void AnnotationAdded(AnnotationAudioBehavior annotation)
    {
        var lazyListItem = Instantiate(m_listItem, m_contentTransform);
        var tb = lazyListItem.GetComponent<NoteItemListBehaviour>();
        tb.SetNonInteractableIcons();
        m_annotationAudioIndex++;

        var title = "Annotation Audio " + m_annotationAudioIndex;
        tb.Initialization(annotation, title, annotation.gameObject.transform.position, m_annotationAudioSprite,
            m_annotationChooserBehaviour);
        m_annotations.Add(lazyListItem, annotation);
    }

    private void AnnotationAdded(TicketBehaviour annotation)
    {
        var lazyListItem = Instantiate(m_listItem, m_contentTransform);
        var tb = lazyListItem.GetComponent<NoteItemListBehaviour>();
        tb.SetInteractableIcons();
        var title = annotation.GetTitle();
        // A ticket whose object is inactive when it is added starts out marked invisible in the
        // list.
        if (!annotation.gameObject.activeSelf) tb.NoteSetInvisible();


        tb.Initialization(annotation, title, annotation.gameObject.transform.position, m_annotationNoteSprite,
            m_annotationChooserBehaviour);
        m_annotations.Add(lazyListItem, annotation);
    }

    /// <summary>
    /// Shows or hides only the list items, not the annotations in the scene, based on the toggle's
    /// current state.
    /// </summary>
    public void ToggleAllTickets()
    {
        foreach (var pair in m_annotations)
            if (pair.Value.GetType() == typeof(TicketBehaviour))
                pair.Key.SetActive(m_toggleTicket.isOn);
    }

    public void ToggleAllAnnotations()
    {
        foreach (var pair in m_annotations)
            if (pair.Value.GetType() == typeof(AnnotationWithOptionalTextBehaviour))
                pair.Key.SetActive(m_toggleAnnotation.isOn);
    }

    public void ToggleAllAudios()
    {
        foreach (var pair in m_annotations)
            if (pair.Value.GetType() == typeof(AnnotationAudioBehavior))
                pair.Key.SetActive(m_toggleAudio.isOn);
    }

    private void OnDestroy()
    {
        m_sessionManager.AnnotationAdded.RemoveListener(OnAnnotationAdded);
        m_sessionManager.AnnotationRemoved.RemoveListener(OnAnnotationRemoved);
        m_sessionManager.AnnotationChanged.RemoveListener(OnAnnotationChanged);
        m_sessionManager.OnHideAnnotation.RemoveListener(OnAnnotationHidden);
        m_sessionManager.OnShowAnnotation.RemoveListener(OnAnnotationShow);
    }

    public void OpenConfirmationPrefab(NoteItemListBehaviour noteItem)
    {
        m_deleteConfirmationPrefab.SetActive(true);
        // Listeners from earlier calls are cleared before both listeners are added for this item.
        m_deleteButton.onClick.RemoveAllListeners();
        // Listener order means the annotation is destroyed first and the dialog closes afterwards.
        m_deleteButton.onClick.AddListener(noteItem.DestroyAnnotation);
        m_deleteButton.onClick.AddListener(CloseDeleteConfirmationPrefab);
    }

    public void ExportToCsv()
    {
        var data = ToCsv();

        // Path.Combine with a single argument returns it unchanged.
        var folderPath = Path.Combine(m_sessionManager.GetFolderPath("Exports"));
        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);

        var outputFilePath = Path.Combine(folderPath, "export_tickets.csv");

        // Passing false overwrites any earlier export. When there are no tickets, the file is
        // written empty.
        using (var writer = new StreamWriter(outputFilePath, false, Encoding.UTF8))
        {
            writer.Write(data);
        }

        UnityEngine.Debug.Log($"CSV file written to \"{outputFilePath}\"");
        string notificationText = "";
        // A locale name containing "English" selects the English text, and every other locale gets
        // the French one.
        notificationText = LocalizationSettings.Instance.GetSelectedLocale().LocaleName.Contains("English")
            ? "Notes and Tickets successfully exported."
            : "Les Notes et les Tickets ont été exportés.";

        NotificationManager.Get().CreateNotification(notificationText);
        m_exportConfirmationPrefab.SetActive(true);
    }

    public void CloseDeleteConfirmationPrefab()
    {
        m_deleteConfirmationPrefab.SetActive(false);
    }

    public void OpenExportExplorer()
    {
        // Opens the export folder through the operating system shell, then hides the export
        // confirmation.
        Process.Start(Path.Combine(m_sessionManager.GetFolderPath("Exports")));
        CloseConfirmationPrefab();
    }

    private string ToCsv()
    {
        var numEntries = 0;
        var res = new StringBuilder();
        // The header language follows the same English-or-French rule as the notification.
        if (LocalizationSettings.SelectedLocale.LocaleName.Contains("English"))
        {
            res.Append("Id");
            res.Append(SEPARATOR);
            res = AppendToStringBuilder(res, "Title", "Commentary", "Category", "Priority");
        }
        else
        {
            res.Append("Id");
            res.Append(SEPARATOR);
            res = AppendToStringBuilder(res, "Titre", "Commentaire", "Catégorie", "Priorité");
        }

        foreach (var pair in m_annotations)
        {
            if (pair.Value.GetType() != typeof(TicketBehaviour))
                continue;
            var priority = "";
            var ticket = (TicketBehaviour)pair.Value;
            // Priority 0 goes into the Category column as "Note", and any other value as "Ticket".
            // The Priority column takes GetPriorityAsString.
            if (ticket.GetPriority() == 0)
                priority = "Note";
            else
                priority = "Ticket";

            res.Append('\n');
            var ticketContent = ticket.GetContent();
            // Drops the last character of the content. Empty content makes Substring throw
            // ArgumentOutOfRangeException.
            ticketContent = ticketContent.Substring(0, ticketContent.Length - 1);
            // Id is a 1-based count of tickets only, since other annotation types are skipped.
            // Fields are written as they are, without quoting.
            res = AppendToStringBuilder(res, (numEntries + 1).ToString(), ticket.GetTitle(), ticketContent, priority,
                ticket.GetPriorityAsString());
            numEntries++;
        }

        // With no tickets the result is empty, so even the header line is left out.
        return numEntries == 0 ? "" : res.ToString();
    }

    /// <summary>
    /// Joins the values with SEPARATOR, adding none after the last value, and returns the same
    /// builder. ("a", "b", "c") appends "a;b;c", and a null or empty array appends nothing.
    /// </summary>
    private StringBuilder AppendToStringBuilder(StringBuilder sb, params string[] values)
    {
        if (values.IsNullOrEmpty())
            return sb;

        sb.Append(values[0]);
        for (var i = 1; i < values.Length; i++) sb.Append(SEPARATOR).Append(values[i]);

        return sb;
    }

    public void CloseConfirmationPrefab()
    {
        m_exportConfirmationPrefab.SetActive(false);
    }
}
