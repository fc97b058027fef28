using System.Reflection;
using Script;
using Script.IHM;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The tablet's note form behind the licence gate: notes and tickets created in front of the user and listed.</summary>
    public class NotesTests
    {
        [Fact]
        public void TheFormCreatesNumberedNotesAndTicketsInFrontOfTheUserAndEditsAndDeletesThemFromTheList()
        {
            SessionLibraryTests.StartWithoutProject();
            VSPlayer player = VSPlayer.Instance;
            player.trackingOriginTransform = player.transform;
            player.transform.position = Vector3.zero; // the user stands at the origin, his head 1.7 up
            player.GetMainVrCamera().transform.localPosition = new Vector3(0f, 1.7f, 0f);
            TicketMenuBehaviour list = SessionLibraryTests.TicketMenu();

            // The host's annotation tablet, opened beside the list: its note form.
            var form = ToolBoxTests.OpenTool<NoteCreation>("Annotations");
            T Field<T>(string name) => (T)typeof(NoteCreation).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            VrDropDown type = Field<VrDropDown>("m_typeOfTicket"), urgency = Field<VrDropDown>("m_urgencyOfTicket");
            TextMeshProUGUI menuTitle = Field<TextMeshProUGUI>("m_menuTitle");
            TMP_InputField titleInput = Field<TMP_InputField>("m_titleInputField"), contentInput = Field<TMP_InputField>("m_contentInputField");
            GameObject save = Field<GameObject>("m_saveButton"), editTab = form.transform.parent.Find("editTab").gameObject;
            EngineLoop.RunFrame();

            // An untitled note gets the next note number and no urgency.
            type.value = (int)TypeOfExaminationTicket.Note;
            form.SetUrgency();
            form.CreateItem();
            form.CreateItem();
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Note 0", "Note 1" }, SessionLibraryTests.RowTitles(list));
            var notes = Object.FindObjectsOfType<TicketBehaviour>();
            Assert.All(notes, n => Assert.Equal(0, n.GetPriority()));
            Assert.True(Vector3.Distance(new Vector3(0f, 1.7f, 0.5f), notes[0].transform.position) < 1e-4f);

            // A ticket typed in the fields keeps its title, its content and the chosen urgency.
            type.value = (int)TypeOfExaminationTicket.Ticket;
            form.SetUrgency();
            urgency.value = 2;
            titleInput.text = "Fuite";
            contentInput.text = "Goutte sous la bride";
            form.CreateItem();
            Assert.Equal(("", ""), (titleInput.text, contentInput.text));
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Note 0", "Note 1", "Fuite" }, SessionLibraryTests.RowTitles(list));
            TicketBehaviour ticket = System.Array.Find(Object.FindObjectsOfType<TicketBehaviour>(), t => t.GetTitle() == "Fuite");
            Assert.Equal((3, "Goutte sous la bride"), (ticket.GetPriority(), ticket.GetContent()));

            // The row's edit button fills the form; saving what is typed renames the ticket and its row.
            NoteItemListBehaviour row = System.Array.Find(list.transform.Find("contentTransform").GetComponentsInChildren<NoteItemListBehaviour>(true), r => r.GetComponentInChildren<TextMeshProUGUI>(true).text == "Fuite");
            row.EditAnnotation();
            Assert.Equal(("Fuite", "Editer une annotation", true), (titleInput.text, menuTitle.text, save.activeSelf));
            Assert.Equal((int)TypeOfExaminationTicket.Ticket, type.value);
            Assert.Equal(2, urgency.value);
            titleInput.text = "Fuite V12";
            form.SaveEdit();
            Assert.Equal(("Fuite V12", "Goutte sous la bride"), (ticket.GetTitle(), ticket.GetContent()));
            Assert.Equal(new[] { "Note 0", "Note 1", "Fuite V12" }, SessionLibraryTests.RowTitles(list));
            Assert.False(save.activeSelf || editTab.activeSelf);
            Assert.Equal("Créer une note", menuTitle.text);

            // The row's delete button asks first; accepting deletes the ticket and its row.
            row.OpenConfirmationPrefab();
            Transform confirmation = list.transform.Find("deleteConfirmationPrefab");
            Assert.True(confirmation.gameObject.activeSelf);
            confirmation.Find("deleteConfirmationPrefabAcceptButton").GetComponent<VRButton>().onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.True(ticket == null);
            Assert.Equal(new[] { "Note 0", "Note 1" }, SessionLibraryTests.RowTitles(list));
            Assert.False(confirmation.gameObject.activeSelf);
        }
    }
}
