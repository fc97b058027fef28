using System.Collections.Generic;
using Script;
using Script.IHM;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.P03EquipmentTests;

namespace Tests
{
    /// <summary>The tablet's note form behind the licence gate: notes and tickets created in front of the user and listed.</summary>
    public class P11NotesTests
    {
        [Fact]
        public void TheFormCreatesNumberedNotesAndTicketsInFrontOfTheUserAndEditsThemFromTheList()
        {
            Script.General.Managers.GlobalManager program = P07SessionLibraryTests.StartWithoutProject();
            VSPlayer player = VSPlayer.Instance;
            player.trackingOriginTransform = player.transform;
            player.transform.position = Vector3.zero; // the user stands at the origin, his head 1.7 up
            player.GetMainVrCamera().transform.localPosition = new Vector3(0f, 1.7f, 0f);
            TicketMenuBehaviour list = P07SessionLibraryTests.TicketMenu();
            GameObject notePrefab = program.GetResources().ticketPrefab;

            T Field<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
            VrDropDown Dropdown(string name, params string[] options) => Make<VrDropDown>(name, d =>
            {
                d.captionText = Field<TextMeshProUGUI>(name + " caption");
                d.AddOptions(new List<string>(options));
            });
            VrDropDown type = Dropdown("type", "Ticket", "Note"), urgency = Dropdown("urgency", "Low", "Medium", "High");
            TextMeshProUGUI title = Field<TextMeshProUGUI>("title"), menuTitle = Field<TextMeshProUGUI>("menu title");
            TMP_InputField titleInput = Field<TMP_InputField>("title input");
            GameObject save = new GameObject("save"), editTab = new GameObject("edit tab");
            var chooser = Make<AnnotationChooserBehaviour>("Annotations", c =>
            {
                Set(c, "m_ticketMenuBehaviour", list);
                Set(c, "m_editTab", editTab);
            });
            var form = Make<NoteCreation>("Note form", f =>
            {
                Set(f, "m_menuTitle", menuTitle); Set(f, "m_title", title); Set(f, "m_content", Field<TextMeshProUGUI>("content"));
                Set(f, "m_titleInputField", titleInput); Set(f, "m_contentInputField", Field<TMP_InputField>("content input"));
                Set(f, "m_typeOfTicket", type); Set(f, "m_urgencyOfTicket", urgency); Set(f, "m_notePrefab", notePrefab);
                Set(f, "m_createButton", new GameObject("create")); Set(f, "m_saveButton", save); Set(f, "m_cancelButton", new GameObject("cancel"));
                Set(f, "m_annotationChooserBehaviour", chooser);
            });
            Set(chooser, "m_noteCreation", form);
            Set(list, "m_annotationChooserBehaviour", chooser);
            EngineLoop.RunFrame();

            // An untitled note gets the next note number and no urgency.
            type.value = (int)TypeOfExaminationTicket.Note;
            form.SetUrgency();
            form.CreateItem();
            form.CreateItem();
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Note 0", "Note 1" }, P07SessionLibraryTests.RowTitles(list));
            var notes = Object.FindObjectsOfType<TicketBehaviour>();
            Assert.All(notes, n => Assert.Equal(0, n.GetPriority()));
            Assert.True(Vector3.Distance(new Vector3(0f, 1.7f, 0.5f), notes[0].transform.position) < 1e-4f);

            // A titled ticket keeps its title and the chosen urgency.
            type.value = (int)TypeOfExaminationTicket.Ticket;
            form.SetUrgency();
            urgency.value = 2;
            title.text = "Fuite";
            titleInput.text = "Fuite";
            form.CreateItem();
            Assert.Equal("", titleInput.text);
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Note 0", "Note 1", "Fuite" }, P07SessionLibraryTests.RowTitles(list));
            TicketBehaviour ticket = System.Array.Find(Object.FindObjectsOfType<TicketBehaviour>(), t => t.GetTitle() == "Fuite");
            Assert.Equal(3, ticket.GetPriority());

            // The row's edit button fills the form; saving renames the ticket and its row.
            NoteItemListBehaviour row = System.Array.Find(list.transform.Find("contentTransform").GetComponentsInChildren<NoteItemListBehaviour>(true), r => r.GetComponentInChildren<TextMeshProUGUI>(true).text == "Fuite");
            row.EditAnnotation();
            Assert.Equal(("Fuite", "Editer une annotation", true), (titleInput.text, menuTitle.text, save.activeSelf));
            Assert.Equal((int)TypeOfExaminationTicket.Ticket, type.value);
            Assert.Equal(2, urgency.value);
            title.text = "Fuite V12";
            form.SaveEdit();
            Assert.Equal("Fuite V12", ticket.GetTitle());
            Assert.Equal(new[] { "Note 0", "Note 1", "Fuite V12" }, P07SessionLibraryTests.RowTitles(list));
            Assert.False(save.activeSelf || editTab.activeSelf);
            Assert.Equal("Créer une note", menuTitle.text);
        }
    }
}
