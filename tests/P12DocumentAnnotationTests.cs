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
using static Tests.P03EquipmentTests;

namespace Tests
{
    /// <summary>An imported document placed in the scene as an annotation, from the import menu.</summary>
    public class P12DocumentAnnotationTests : IDisposable
    {
        private readonly string m_folder = Directory.CreateTempSubdirectory("p12-annotation-").FullName;
        private static readonly FieldInfo s_defaultFolderField = typeof(SessionManager).GetField("DefaultDE", BindingFlags.Static | BindingFlags.NonPublic);
        private readonly object m_previousFolder = s_defaultFolderField.GetValue(null);
        private GlobalManager m_program;

        public void Dispose()
        {
            P07SessionLibraryTests.DeleteSessionFolder(m_program, new DirectoryInfo(m_folder));
            s_defaultFolderField.SetValue(null, m_previousFolder);
            FileLoaderManager.ImportListUpdated = null;
            P07SessionLibraryTests.LeaveNoManagers();
        }

        [Fact]
        public void AnImportedImageChosenInTheMenuIsPlacedBeforeTheUserAsAnAnnotationOfTheSessionAndListed()
        {
            EngineLoop.Reset();
            P13PlayerTests.ForgetSingletons();
            MainScene.Build(); // its resources hold the imported document annotation's prefab
            s_defaultFolderField.SetValue(null, new DirectoryInfo(m_folder));
            GlobalManager program = m_program = GlobalManager.Instance;
            program.DisplayManager.Initialize();
            program.TourManager.ReadProject(Directory.CreateDirectory(Path.Combine(m_folder, "Plant")).FullName);
            program.SessionManager.Initialize();
            Assert.True(program.SessionManager.InitProcess.Wait(20000));
            FileLoaderManager.Instance = null; // no earlier program's manager is there or listens any more
            FileLoaderManager.ImportListUpdated = null;
            program.FileLoaderManager.Initialize();

            program.VignetteGestionManager.Initialize();

            // The import menu: its tabs (files, preview, management), its lists, the path field and the viewers.
            var menuGo = new GameObject("Import menu");
            menuGo.SetActive(false);
            var tabs = Make<MenuWithTabsGenerator>("Tabs", g =>
            {
                foreach (string field in new[] { "m_tabsRectTransform", "m_menuRectTransform" })
                    Set(g, field, Make<RectTransform>(field, null, g.transform));
                Set(g, "m_buttonPrefab", Make<Button>("Tab", b => b.targetGraphic = b.gameObject.AddComponent<Image>(), P12InfoBubbleTests.Assets).gameObject);
            }, menuGo.transform);
            var menu = menuGo.AddComponent<ImportMenuBehaviour>();
            foreach (string tab in new[] { "m_gestionUI", "m_visualisationUI", "m_fileBrowserParent" })
            {
                var panel = new GameObject(tab, typeof(RectTransform));
                tabs.AddTabRuntime(panel, null); // the prefab's label kept
                Set(menu, tab, tab == "m_fileBrowserParent" ? panel.transform : panel);
                tabs.Navigate(panel);
            }
            foreach (string field in new[] { "m_contentParentTransform", "m_gestionTransform" })
                Set(menu, field, Make<RectTransform>(field, null, menuGo.transform));
            var input = Make<TMP_InputField>("Path", null, menuGo.transform);
            Set(menu, "m_inputField", input);
            Set(menu, "m_menuWithTabsGenerator", tabs);
            foreach (string filter in new[] { "m_toggleAllFiles", "m_toggleAllImages", "m_toggleAllVideos", "m_toggleAllSounds" })
                Set(menu, filter, Make<Toggle>(filter, t => t.isOn = true, menuGo.transform));
            Set(menu, "m_imageViewerVR", Make<ImagePanelBehaviour>("Image viewer", v =>
            {
                Set(v, "m_imageName", Make<TextMeshProUGUI>("Name", null, v.transform));
                Set(v, "m_rawImage", Make<RawImage>("Image", null, v.transform));
            }, menuGo.transform).gameObject);
            Set(menu, "m_pdfViewerVR", new GameObject("PDF viewer"));
            Set(menu, "m_videoViewerVR", new GameObject("Video viewer"));
            menuGo.SetActive(true);

            // A plan is imported, and the imported images are loaded as the annotations' sprites.
            string plan = Path.Combine(m_folder, "plan.png");
            File.WriteAllBytes(plan, new Texture2D(4, 2).EncodeToPNG());
            input.text = plan;
            menu.ImportDocument();
            P03ScenarioTests.RunFramesUntil(() => AnnotationImages.GetByNameAndFolder("plan.png", AnnotationImages.ImageFolder.Personal));

            // Chosen in the list, it is previewed; "place as annotation" puts it 1 m before the user.
            var listed = Assert.Single(menuGo.GetComponentsInChildren<ImportedDocumentVignette>());
            listed.DisplayOnDesktop();
            Assert.Equal(4, menu.GetComponentInChildren<ImagePanelBehaviour>().Image.texture.width);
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
            Assert.Equal("True", saved.getMetadata("importedImage"));
            var managed = Assert.Single(menuGo.transform.Find("m_gestionTransform").GetComponentsInChildren<AnnotationImportedDocumentVignette>());
            Assert.Same(placed, managed.TargetObject);

            UnityEngine.Object.DestroyImmediate(placed.gameObject); // its handlers leave the players' events
            UnityEngine.Object.DestroyImmediate(menuGo);
            program.VignetteGestionManager.Destroy();
        }
    }
}
