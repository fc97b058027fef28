/*
 * Imports a small PNG through the import menu, previews it, places it 1 m in front of the head as
 * an annotation, then checks its sprite, the session's own copy of the file, the saved model table
 * and the management list. The session's private static default folder is pointed at a per-test
 * temporary folder and restored in Dispose. Setup runs in a fixed order: display, an empty
 * project, session initialization awaited to completion, a fresh file loader, then the vignette
 * manager, before the menu opens. Dispose deletes the session folder, clears the import event and
 * removes the managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Script;
using Script.General.Managers;
using Script.IHM;
using Script.Interaction.SelectionSystem;
using Script.Serialization.Objects;
using Script.Tools.Annotation;
using Script.Tools.Import;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>An imported document placed in the scene as an annotation, from the import menu.</summary>
    public class DocumentAnnotationTests : IDisposable
    {
        /// <summary>
        /// A new temporary folder each time the class is constructed, which xUnit does once per
        /// test.
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory("annotation-").FullName;
        private static readonly FieldInfo s_defaultFolderField = typeof(SessionManager).GetField("DefaultDE", BindingFlags.Static | BindingFlags.NonPublic);
        /// <summary>
        /// Read when the instance is built, before the test changes it, so Dispose can put it back.
        /// </summary>
        private readonly object m_previousFolder = s_defaultFolderField.GetValue(null);
        private GlobalManager m_program;

        public void Dispose()
        {
            SessionLibraryTests.DeleteSessionFolder(m_program, new DirectoryInfo(m_folder));
            s_defaultFolderField.SetValue(null, m_previousFolder);
            // A static event: clearing it keeps this test's handlers from firing in later tests.
            FileLoaderManager.ImportListUpdated = null;
            SessionLibraryTests.LeaveNoManagers();
        }

        [Fact]
        public void AnImportedImageChosenInTheMenuIsPlacedBeforeTheUserAsAnAnnotationOfTheSessionAndListed()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            MainScene.Build(); // its resources hold the imported document annotation's prefab
            // Must precede the session's initialization so the session is created inside the
            // temporary folder.
            s_defaultFolderField.SetValue(null, new DirectoryInfo(m_folder));
            GlobalManager program = m_program = GlobalManager.Instance;
            program.DisplayManager.Initialize();
            program.TourManager.ReadProject(Directory.CreateDirectory(Path.Combine(m_folder, "Plant")).FullName);
            program.SessionManager.Initialize();
            // Waits up to 20 s for the session's initialization and fails the test if it has not
            // finished.
            Assert.True(program.SessionManager.InitProcess.Wait(20000));
            FileLoaderManager.Instance = null; // no earlier program's manager is there or listens any more
            FileLoaderManager.ImportListUpdated = null;
            program.FileLoaderManager.Initialize();

            program.VignetteGestionManager.Initialize();

            var menu = ToolBoxTests.OpenTool<ImportMenuBehaviour>("Import");
            var input = menu.transform.Find("menuRectTransform/Files/inputField").GetComponent<TMP_InputField>();

            // A plan is imported, and the imported images are loaded as the annotations' sprites.
            string plan = Path.Combine(m_folder, "plan.png");
            // A 4 × 2 texture, so the preview's width of 4 below shows this very image was
            // decoded.
            File.WriteAllBytes(plan, new Texture2D(4, 2).EncodeToPNG());
            input.text = plan;
            menu.ImportDocument();
            // Runs frames until the image is registered in the personal folder under its file
            // name.
            ScenarioTests.RunFramesUntil(() => AnnotationImages.GetByNameAndFolder("plan.png", AnnotationImages.ImageFolder.Personal));

            // Chosen in the list, it is previewed; "place as annotation" puts it 1 m before the user.
            var listed = Assert.Single(menu.GetComponentsInChildren<ImportedDocumentVignette>());
            listed.DisplayOnDesktop();
            Assert.Equal(4, menu.GetComponentInChildren<ImagePanelBehaviour>().Image.texture.width);
            // The head at (2, 1.5, 0) turned 90° about y looks along +x, so 1 m ahead is (3, 1.5,
            // 0), the position checked below.
            VSPlayer.Instance.hmdTransform.SetPositionAndRotation(new Vector3(2, 1.5f, 0), Quaternion.Euler(0, 90, 0));
            menu.CreateAnnotationFromImportedDocument();
            EngineLoop.RunFrame();

            var placed = Assert.Single(UnityEngine.Object.FindObjectsOfType<AnnotationImportedDocument>());
            Assert.True(Vector3.Distance(new Vector3(3, 1.5f, 0), placed.transform.position) < 1e-5f, placed.transform.position.ToString());
            Assert.Equal(DocumentType.Image, placed.DocumentType);
            Assert.Equal("plan.png", placed.GetIcon.GetComponent<SpriteRenderer>().sprite.name); // the annotation shows the plan
            Assert.True(placed.GetIcon.activeInHierarchy);
            Assert.True(File.Exists(Path.Combine(program.SessionManager.GetInternalDocumentsFolderPath(), "plan.png"))); // its own copy

            // It is in the session's saved table, and listed in the menu's management tab.
            RvDEItemGroup table = new VSImportMSZ().LoadSynchronously(new FileInfo(program.SessionManager.GetResPackFile().GetDefaultRes().GetModelDbPath()));
            var saved = Assert.IsType<RvAnnotation3DItem>(Assert.Single(table.GetItems()));
            // The flag is stored as the string "True", not as a boolean.
            Assert.Equal("True", saved.getMetadata("importedImage"));
            var managed = Assert.Single(menu.transform.Find("menuRectTransform/Gestion/gestionTransform").GetComponentsInChildren<AnnotationImportedDocumentVignette>());
            Assert.Same(placed, managed.TargetObject);

            UnityEngine.Object.DestroyImmediate(placed.gameObject); // its handlers leave the players' events
            UnityEngine.Object.DestroyImmediate(menu.gameObject);
            // The counterpart of its Initialize above.
            program.VignetteGestionManager.Destroy();
        }
    }
}
