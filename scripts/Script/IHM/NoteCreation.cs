/*
 * Drives the form for writing a note or ticket annotation in VR. In create mode CreateItem spawns
 * the note prefab 0.5 units in front of the headset and fills its TicketBehaviour from the form.
 * SetToEditMode loads an existing TicketBehaviour into the form and swaps the create button for
 * save and cancel; SaveEdit writes the form back, announces the change through the session manager
 * and returns to create mode. Whether the urgency dropdown is enabled decides between ticket and
 * note.
 */
using System;
using NORRINO.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using Script.General.Managers;

namespace Script.IHM
{
    public class NoteCreation : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_menuTitle;
        [SerializeField] private TextMeshProUGUI m_title;
        [SerializeField] private TextMeshProUGUI m_content;
        [SerializeField] private TMP_InputField m_titleInputField;
        [SerializeField] private TMP_InputField m_contentInputField;
        [SerializeField] private VrDropDown m_typeOfTicket;
        [SerializeField] private VrDropDown m_urgencyOfTicket;
        [SerializeField] private GameObject m_notePrefab;
        [SerializeField] private GameObject m_createButton;
        [SerializeField] private GameObject m_saveButton;
        [SerializeField] private GameObject m_cancelButton;
        [SerializeField] private AnnotationChooserBehaviour m_annotationChooserBehaviour;
        /// <summary>
        /// Default-title counters; each grows only when an untitled item takes a default name, so
        /// two untitled tickets become Ticket 0 and Ticket 1, while notes count separately.
        /// </summary>
        private int m_annotationNoteIndex = 0;
        private int m_annotationTicketIndex = 0;
        private TicketBehaviour m_annotationToEdit;

        private void Start()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// Only the Note type disables the urgency dropdown; CreateItem and SaveEdit read that
        /// enabled state to choose ticket or note.
        /// </summary>
        public void SetUrgency()
        {
            if (m_typeOfTicket.value == (int)TypeOfExaminationTicket.Note)
            {
                m_urgencyOfTicket.enabled = false;
            }
            else
            {
                m_urgencyOfTicket.enabled = true;
            }
        }

        /// <summary>
        /// A text holding only the zero-width space U+200B counts as empty too, since a TextMeshPro
        /// text can contain just that character when nothing was typed.
        /// </summary>
        private bool IsNullOrEmptyOrZwsp(string str)
        {
            return (str.IsNullOrEmpty() || str.Equals("\u200B"));
        }

        public void CreateItem()
        {
            // Head position plus the horizontal part of the gaze direction, normalized and scaled
            // to 0.5, so the note appears at head height straight ahead even when looking up or
            // down.
            var noteCreationPos = VSPlayer.Instance.hmdTransform.position + Vector3.ProjectOnPlane(VSPlayer.Instance.hmdTransform.forward, Vector3.up).normalized * 0.5f;
            var spawnnedNote = Instantiate(m_notePrefab, noteCreationPos, transform.rotation);
            var spawnnedTicket = spawnnedNote.GetComponent<TicketBehaviour>();
            // Title and content come from the displayed TextMeshPro texts; only the input fields
            // are cleared at the end.
            var title = m_title.text;
            if (m_urgencyOfTicket.enabled)
            {
                if (IsNullOrEmptyOrZwsp(title))
                {
                    title = "Ticket " + m_annotationTicketIndex.ToString();
                    m_annotationTicketIndex++;
                }
                spawnnedTicket.InitializeTicket(m_urgencyOfTicket.captionText.text, title, m_content.text);
            }
            else
            {
                if (IsNullOrEmptyOrZwsp(title))
                {
                    title = "Note " + m_annotationNoteIndex.ToString();
                    m_annotationNoteIndex++;
                }
                // Notes get a localized caption in place of an urgency caption.
                var noneStr = LocalizationUtil.GetLocalizedString("TabletteAnnotation", "Aucune");
                spawnnedTicket.InitializeTicket(noneStr, title, m_content.text);
            }
            m_titleInputField.text = "";
            m_contentInputField.text = "";
        }

        /// <summary>
        /// Needs SetToEditMode to have run first, since it sets m_annotationToEdit.
        /// </summary>
        public void SaveEdit()
        {
            var title = m_title.text;
            if (m_urgencyOfTicket.enabled)
            {
                if (IsNullOrEmptyOrZwsp(title))
                {
                    title = "Ticket " + m_annotationTicketIndex.ToString();
                    m_annotationTicketIndex++;
                }
                m_annotationToEdit.InitializeTicket(m_urgencyOfTicket.captionText.text, title, m_content.text);
            }
            else
            {
                if (IsNullOrEmptyOrZwsp(title))
                {
                    title = "Note " + m_annotationNoteIndex.ToString();
                    m_annotationNoteIndex++;
                }
                m_annotationToEdit.InitializeTicket("none", title, m_content.text);
            }
            m_titleInputField.text = "";
            m_contentInputField.text = "";
            GlobalManager.Instance.SessionManager.AnnotationChanged.Invoke(m_annotationToEdit);
            SetBackToNormal();
        }

        public void SetToEditMode(TicketBehaviour annotationToEdit)
        {
            m_annotationToEdit = annotationToEdit;
            m_menuTitle.text = "Editer une annotation";
            m_createButton.SetActive(false);
            m_saveButton.SetActive(true);
            m_cancelButton.SetActive(true);
            m_contentInputField.text = annotationToEdit.GetContent();
            m_titleInputField.text = annotationToEdit.GetTitle();
            var priority = annotationToEdit.GetPriority();
            // A positive priority selects ticket, anything else note. For a ticket, priority 1
            // selects urgency option 0; with priority 0 the urgency selection keeps its previous
            // value.
            m_typeOfTicket.value = ( priority > 0 ? (int)TypeOfExaminationTicket.Ticket : (int)TypeOfExaminationTicket.Note);
            if (priority != 0)
            {
                m_urgencyOfTicket.value = priority - 1;
            }
            // The caption is copied from the selected option so it shows the new selection.
            m_urgencyOfTicket.captionText.text = m_urgencyOfTicket.options[m_urgencyOfTicket.value].text;

        }

        /// <summary>
        /// Leaves edit mode: drops the edited annotation, restores the create button and menu
        /// title, clears the fields and has the chooser close its edit tab.
        /// </summary>
        private void SetBackToNormal()
        {
            m_annotationToEdit = null;
            m_menuTitle.text = "Créer une note";
            m_createButton.SetActive(true);
            m_cancelButton.SetActive(false);
            m_saveButton.SetActive(false);
            m_titleInputField.text = "";
            m_contentInputField.text = "";
            m_annotationChooserBehaviour.CloseEditTab();
        }

        public void Cancel()
        {
            SetBackToNormal();
        }
    }
}
