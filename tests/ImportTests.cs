/*
 * Drives the import menu end to end against a temporary folder. The session manager's private
 * static default folder is pointed there by reflection, and Dispose restores it, clears the file
 * loader singleton and deletes the folder. The test seeds one document already in the session,
 * opens the menu, and imports five files through the input field's semicolon-separated list. It
 * then checks the copies on disk, the tiles' types, the image viewer, the images filter and the
 * refusal of a name already imported.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Script.General.Managers;
using Script.IHM;
using Script.Tools.Import;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The document import menu: files chosen are copied into the session and listed by type.</summary>
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// Each instance makes its own folder, so every test gets a fresh one.
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory("import-").FullName;
        private static readonly FieldInfo s_defaultFolderField = typeof(SessionManager).GetField("DefaultDE", BindingFlags.Static | BindingFlags.NonPublic);
        /// <summary>
        /// Read at construction, before the test changes the field, so Dispose can put the earlier
        /// folder back.
        /// </summary>
        private readonly object m_previousFolder = s_defaultFolderField.GetValue(null);

        public void Dispose()
        {
            s_defaultFolderField.SetValue(null, m_previousFolder);
            FileLoaderManager.Instance = null;
            // Recursive, so the session, its imports and the source files all go.
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void ChosenFilesAreCopiedIntoTheSessionAndListedByTypeAndAnExistingNameIsRefused()
        {
            InfoBubbleTests.Scene();
            string session = Directory.CreateDirectory(Path.Combine(m_folder, "session")).FullName;
            // Imports are then expected under this folder's ImportedDocuments.
            s_defaultFolderField.SetValue(null, new DirectoryInfo(session));
            GlobalManager global = GlobalManager.Instance;
            FileLoaderManager.Instance = global.FileLoaderManager;
            FileLoaderManager.ImportListUpdated = null; // no earlier program's manager listens any more
            global.VignetteGestionManager.Initialize();
            // A document already in the session, as the file loader's start asks its tile: the first opening lists it once.
            string earlier = Path.Combine(global.SessionManager.GetImportedDocumentsFolder(), "earlier.pdf");
            File.WriteAllText(earlier, "x");
            global.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, null, new DocumentStruct { FilePath = earlier, Type = DocumentType.Pdf });

            var menu = ToolBoxTests.OpenTool<ImportMenuBehaviour>("Import");
            // Every part is found by its path under the menu's rect transform.
            Transform Part(string path) => menu.transform.Find("menuRectTransform/" + path);
            var list = Part("Files/contentParentTransform");
            // After a frame the seeded document is the only tile.
            EngineLoop.RunFrame();
            Assert.Equal(earlier, Assert.Single(list.GetComponentsInChildren<ImportedDocumentVignette>(true)).Document.FilePath);
            var input = Part("Files/inputField").GetComponent<TMP_InputField>();
            var images = Part("Files/toggleAllImages").GetComponent<Toggle>();
            var viewer = Part("Visualisation/imageViewerVR").GetComponent<ImagePanelBehaviour>();

            string source = Directory.CreateDirectory(Path.Combine(m_folder, "source")).FullName;
            string[] files = new[] { "plan.png", "notice.pdf", "alarm.wav", "visit.mp4", "notes.txt" }
                .Select(name => Path.Combine(source, name)).ToArray();
            foreach (string file in files) File.WriteAllText(file, "x");
            // The paths are joined with ";" and end with a trailing one; the field is expected
            // empty after the import.
            input.text = string.Join(";", files) + ";";
            menu.ImportDocument();
            EngineLoop.RunFrame(); // the list's previous copies go at the end of the frame

            Assert.Equal("", input.text);
            string imported = Path.Combine(session, "ImportedDocuments");
            // Six files: the five chosen plus earlier.pdf, compared by sorted name.
            Assert.Equal(files.Append(earlier).Select(Path.GetFileName).OrderBy(n => n), Directory.GetFiles(imported).Select(Path.GetFileName).OrderBy(n => n));
            var listed = list.GetComponentsInChildren<ImportedDocumentVignette>(true);
            // Five tiles: earlier.pdf and notice.pdf as Pdf, plan.png as Image, visit.mp4 as Video
            // and alarm.wav as Sound, with no tile for notes.txt. OrderBy sorts by the enum's
            // values, which is the expected array's order.
            Assert.Equal(new[] { DocumentType.Pdf, DocumentType.Pdf, DocumentType.Image, DocumentType.Video, DocumentType.Sound }, listed.Select(v => v.Document.Type).OrderBy(t => t));
            Assert.Equal(Path.Combine(imported, "plan.png"), listed.Single(v => v.Document.Type == DocumentType.Image).Document.FilePath);

            // The .png, which is no image, opens in the image viewer under its name, blank.
            menu.SelectDocument(listed.Single(v => v.Document.Type == DocumentType.Image));
            Assert.True(viewer.gameObject.activeSelf);
            Assert.Equal(listed.Single(v => v.Document.Type == DocumentType.Image).GetName(), viewer.GetComponentInChildren<TextMeshProUGUI>().text);
            // The texture is set even though the file's bytes are no image.
            Assert.NotNull(viewer.Image.texture);

            // The images' filter hides them; a file of a name already imported is refused.
            images.isOn = false;
            menu.ToggleAllImages();
            Assert.False(listed.Single(v => v.Document.Type == DocumentType.Image).gameObject.activeSelf);
            // Collects the notifications shown from here on, so the refusal can be read.
            var pile = InfoBubbleTests.Notifications();
            // plan.png is already in the session.
            input.text = files[0];
            menu.ImportDocument();
            EngineLoop.RunFrame();
            Assert.Equal(LocalizationUtil.GetLocalizedString("ImportMenu", "FileAlreadyExists"), pile.Single().Text);
            // The refusal adds no tile, so there are still five.
            Assert.Equal(5, list.GetComponentsInChildren<ImportedDocumentVignette>(true).Length);
            InfoBubbleTests.NotificationsOff();
            UnityEngine.Object.DestroyImmediate(menu.gameObject); // its handlers leave the managers' events
            global.VignetteGestionManager.Destroy();
        }
    }
}
