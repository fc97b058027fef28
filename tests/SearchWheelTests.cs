using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nova;
using Script;
using Script.General;
using Script.General.Managers;
using Script.IHM.WheelBrowser.NewWheel;
using Script.Interaction.UI;
using Script.Interaction.VrUI;
using Script.Library3d;
using Script.Pov.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// The browsing wheels behind the licence gate: the models of the session and the premises' floors
    /// and rooms listed and searched, the models reached; and the older wheel.
    /// </summary>
    public class SearchWheelTests : IDisposable
    {
        private readonly string m_folder = Directory.CreateTempSubdirectory("wheel-").FullName;
        private GlobalManager m_program;
        private GlobalManager m_premisesProgram;

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
            m_program?.SessionManager.GetCurrentDE().Delete(true);
            AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
            PremisesRoomTests.Stop(m_premisesProgram);
        }

        /// <summary>The main scene's search wheel, opened as its menu opens it and filled: its manager, and the wheel it drives.</summary>
        internal static SearchWheelManager OpenWheel(out SearchWheelBehaviour wheel)
        {
            SearchWheelManager manager = SearchWheelManager.Instance;
            manager.gameObject.SetActive(true);
            wheel = manager.GetComponentInChildren<SearchWheelBehaviour>();
            EngineLoop.RunFrames(4);
            Assert.True(manager.InitializeWheel().Result);
            EngineLoop.RunFrames(6);
            return manager;
        }

        internal static string[] Labels(SearchWheelBehaviour wheel) => wheel.GetAllPanels().Skip(1)
            .Where(p => p.activeSelf).Select(p => p.GetComponentInChildren<Text>().text).ToArray();

        [Fact]
        public void TheWheelListsTheSessionsModelsFindsOneByNameAndTeleportsToIt()
        {
            m_program = ModelExchangeTests.StartWithTablet(); // its resources hold the title shown beside a model reached through the wheel

            string chair = ModelExchangeTests.BoxModel(m_folder, "chair");
            m_program.Library3dManager.AddToGestionImportedModels(chair, "Chair", TypeImportTo.Scene, null);
            var item = m_program.Library3dManager.AllImportedFilesInSession.Single();
            for (int frame = 0; frame < 1000 && !item.IsModelCreated(); frame++)
            {
                EngineLoop.RunFrame();
                m_program.Manager3D.Update();
                m_program.DisplayManager.Update();
                System.Threading.Thread.Sleep(2);
            }

            SearchWheelManager manager = OpenWheel(out SearchWheelBehaviour wheel);
            Assert.Equal(new[] { SearchWheelManager.MAIN_PROJECT_WHEEL_PARENT, SearchWheelManager.MAIN_IMPORTED_WHEEL_PARENT }, Labels(wheel));
            // A top-level holder is no place to go: the user stays where they are.
            Vector3 before = VSPlayer.Instance.transform.position;
            manager.TeleportToHighlightedObject();
            Assert.Equal(before, VSPlayer.Instance.transform.position);

            // A typed search lists every model whose name holds the text, wherever it is in the tree.
            manager.ItemSearchingByKeyboard("BOX");
            EngineLoop.RunFrames(4);
            Assert.Equal(new[] { "chair box" }, Labels(wheel));
            Assert.Equal("chair box", wheel.CurrentShownItem.BrowsableName);

            // The configuration menu, opened once, labels its teleport button by mode; the player's description still goes out.
            Script.CONFIGURATION.ConfigurationMenu menu = m_program.ConfigManager.VSConfigurationIhmManager.GetConfigurationMenu();
            menu.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            int described = 0;
            VSPlayer.Instance.OnUserDescriptionChanged += () => described++;
            // The user's eyes 1.62 above their feet, where the desktop camera controller puts the camera for a standing user.
            Transform head = VSPlayer.Instance.hmdTransform;
            head.localPosition = Vector3.up * 1.62f;
            manager.TeleportToHighlightedObject();
            Assert.Equal(AppState.PossibleStates.POINT_CLOUD_MODE, AppState.GetApplicationMode());
            Assert.Equal((1, "Retour Accueil"), (described, menu.transform.Find("m_teleportBackAndForthText").GetComponent<TextMeshProUGUI>().text));
            Bounds box = item.Holder.GetComponentInChildren<Renderer>().bounds;
            Assert.NotEqual(Vector3.zero, head.position);
            // The user stands on the level of the chair's bottom.
            Assert.Equal(box.min.y, VSPlayer.Instance.transform.position.y, 3);
            // The user looks at the model, its name beside it.
            Vector3 toBox = box.center - head.position;
            Assert.True(Vector3.Angle(Vector3.ProjectOnPlane(head.forward, Vector3.up), Vector3.ProjectOnPlane(toBox, Vector3.up)) < 1f);
            Assert.Equal("chair box", Tooltip3DHighlight.Instance.GetComponent<TextBlock>().Text);
            // Its line runs from the model to the label.
            var line = Tooltip3DHighlight.Instance.GetComponent<LineRenderer>();
            Assert.Equal((box.center, Tooltip3DHighlight.Instance.transform.position), (line.GetPosition(0), line.GetPosition(1)));
        }

        [Fact]
        public void AClickOnAPanelOffTheCentreTurnsTheWheelUntilItsItemIsCentred()
        {
            m_program = ModelExchangeTests.StartWithTablet();
            SearchWheelManager manager = OpenWheel(out SearchWheelBehaviour wheel);
            Assert.Equal(SearchWheelManager.MAIN_PROJECT_WHEEL_PARENT, wheel.CurrentShownItem.BrowsableName);

            // A click on the panel after the centre's (as its button calls) turns the wheel's torus by one panel, over 2 s.
            Transform torus = wheel.transform.Find("Torus");
            float start = torus.localEulerAngles.z;
            wheel.CenterPanel(4);
            EngineLoop.RunFrames(20, 0.05f);
            Assert.InRange(torus.localEulerAngles.z - start, 1f, 15f);
            EngineLoop.RunFrames(30, 0.05f);
            Assert.Equal(new[] { SearchWheelManager.MAIN_IMPORTED_WHEEL_PARENT, SearchWheelManager.MAIN_PROJECT_WHEEL_PARENT }, Labels(wheel));
            Assert.Equal(SearchWheelManager.MAIN_IMPORTED_WHEEL_PARENT, wheel.CurrentShownItem.BrowsableName);
        }

        [Fact]
        public void AGroupOrModelHighlightedAfterAnotherIsShownAloneInTheMiniature()
        {
            m_program = ModelExchangeTests.StartWithTablet();
            foreach (string name in new[] { "chair", "table" })
                m_program.Library3dManager.AddToGestionImportedModels(ModelExchangeTests.BoxModel(m_folder, name), name, TypeImportTo.Scene, null);
            ModelExchangeTests.Frames(m_program, () => m_program.Library3dManager.AllImportedFilesInSession.All(i => i.IsModelCreated()));
            SearchWheelManager manager = OpenWheel(out SearchWheelBehaviour wheel);
            void ShownAlone(string name)
            {
                Assert.Equal(name, wheel.CurrentShownItem.BrowsableName);
                Assert.Equal(1, manager.CurrentDisplayedMiniature.GetComponentsInChildren<Renderer>(true).Length);
            }
            // A click turns the wheel over 2 s, its next item reaching the centre half way: 4 s cover the turn and the wait.
            void NextShownAlone(string name)
            {
                wheel.CenterPanel(4);
                EngineLoop.RunFrames(80, 0.05f);
                ShownAlone(name);
            }

            // The imported models' holder opened, each group highlighted in turn shows its box alone, 2 s after.
            wheel.CenterPanel(4);
            EngineLoop.RunFrames(50, 0.05f);
            wheel.SelectPanel();
            EngineLoop.RunFrames(60, 0.05f);
            ShownAlone("chair");
            NextShownAlone("table");

            // So does each model found by a search.
            manager.ItemSearchingByKeyboard("BOX");
            EngineLoop.RunFrames(60, 0.05f);
            ShownAlone("chair box");
            NextShownAlone("table box");
        }

        [Fact]
        public void ATurnWhileANewSearchReplacesTheFoundModelsIsIgnored()
        {
            m_program = ModelExchangeTests.StartWithTablet();
            m_program.Library3dManager.AddToGestionImportedModels(ModelExchangeTests.BoxModel(m_folder, "chair"), "Chair", TypeImportTo.Scene, null);
            ModelExchangeTests.Frames(m_program, () => m_program.Library3dManager.AllImportedFilesInSession.All(i => i.IsModelCreated()));
            SearchWheelManager manager = OpenWheel(out SearchWheelBehaviour wheel);
            manager.ItemSearchingByKeyboard("BOX");
            EngineLoop.RunFrames(4);
            Assert.Equal("chair box", wheel.CurrentShownItem.BrowsableName); // its group now heads the wheel

            // A letter more: the found list is emptied, the new one comes once the wheel has turned; a step of the torus meanwhile.
            manager.ItemSearchingByKeyboard("BOXES");
            wheel.SetValue(0f, 1);
            EngineLoop.RunFrames(4);
            Assert.Empty(Labels(wheel).Where(label => label != ""));
        }

        [Fact]
        public void ASelectPressOnASearchThatFoundNothingDoesNothing()
        {
            m_program = ModelExchangeTests.StartWithTablet();
            SearchWheelManager manager = OpenWheel(out SearchWheelBehaviour wheel);
            manager.ItemSearchingByKeyboard("NOTHING");
            EngineLoop.RunFrames(4);

            wheel.SelectPanel();
            EngineLoop.RunFrames(4);
            Assert.Empty(Labels(wheel).Where(label => label != ""));
        }

        [Fact]
        public void ASearchedProjectModelNotYetShownOnTheWheelIsReachedBesideItWhereTheProjectsOriginPutsIt()
        {
            // The project's models (a box 1 wide, 3 high and 2 deep, centred on its file's origin) and its origin.
            string project = Path.Combine(m_folder, "project");
            ModelExchangeTests.BoxModel(Directory.CreateDirectory(Path.Combine(project, "DATA", "Maquettes 3D projet")).FullName, "pump");
            File.WriteAllText(Path.Combine(project, "DATA", "Site_Structure.xml"), "<SiteStructure><origin>120 160 2</origin><path>STRUCTURE</path></SiteStructure>");
            m_premisesProgram = Manager4DTests.Project(project);
            // The window-title hook calls Windows (user32/Kernel32) when a project is read: no such window here.
            typeof(ProjectRoot).GetField(nameof(ProjectRoot.OnProjectRootCreated), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            m_premisesProgram.TourManager.ReadProject(project);
            m_premisesProgram.DisplayManager.Initialize();
            m_premisesProgram.Manager3D.Run();
            m_premisesProgram.Manager3D.Initialize();
            ModelExchangeTests.Frames(m_premisesProgram, () => m_premisesProgram.Manager3D.InitProcess.IsCompleted);
            var model = Assert.Single(m_premisesProgram.Manager3D.GetProjectImportItems());
            ModelExchangeTests.Frames(m_premisesProgram, () => model.IsModelCreated());
            Renderer box = model.Holder.GetComponentInChildren<Renderer>();
            Assert.True(new Bounds(new Vector3(120, 2, 160), new Vector3(1, 3, 2)) == box.bounds, box.bounds.ToString());
            // Its stored box, which the wheels read, is the box as drawn, in the file's place.
            Assert.Equal(new Bounds(Vector3.zero, new Vector3(1, 3, 2)), box.GetComponent<Model3DInfo>().ItemAsRvDeItem.BB.ToBounds());

            // Found by a search, the box is reached before the wheel has shown it: the user stands on its bottom's
            // level, in front of it, half again its larger horizontal half size away.
            SearchWheelManager manager = OpenWheel(out SearchWheelBehaviour wheel);
            manager.ItemSearchingByKeyboard("PUMP BOX");
            EngineLoop.RunFrames(4);
            Assert.Equal("pump box", wheel.CurrentShownItem.BrowsableName);
            manager.TeleportToHighlightedObject();
            Assert.True(Vector3.Distance(new Vector3(120, 0.5f, 158.5f), VSPlayer.Instance.transform.position) < 1e-3f, VSPlayer.Instance.transform.position.ToString());
        }

        [Fact]
        public void TheRoomTreeListsTheFloorsWithTheirRoomsOfThePremisesModelAndFindsARoomByName()
        {
            string project = Path.Combine(m_folder, "project");
            PremisesRoomTests.WriteOffices(project);
            m_premisesProgram = KeyPlanTests.Start(project);
            for (int i = 0; i < 200 && m_premisesProgram.RoomManager.RoomFlatList.Count == 0; i++)
            {
                System.Threading.Thread.Sleep(5);
                EngineLoop.RunFrame();
            }
            // Once the program is initialised, the floors take their rooms and head the tree.
            m_premisesProgram.EventAppInitialized.Invoke();
            SearchWheelManager manager = OpenWheel(out SearchWheelBehaviour wheel);

            manager.SwitchToAnotherBrowsingTree(SearchWheelManager.WheelTreeType.FLOOR_ROOM_TREE);
            EngineLoop.RunFrames(4);
            Assert.Equal(new[] { "floorsRoomsTree" }, Labels(wheel));
            manager.ItemSearchingByKeyboard("LEVEL");
            EngineLoop.RunFrames(4);
            Assert.Equal(new[] { "Level 0", "Level 1", "Level 2" }, Labels(wheel).OrderBy(label => label));
            manager.ItemSearchingByKeyboard("BUREAU");
            EngineLoop.RunFrames(4);
            Assert.Equal("Bureau 101", wheel.CurrentShownItem.BrowsableName);

            // A room is a plain group of the wheel, which teleports to models only: the user stays.
            Vector3 before = VSPlayer.Instance.transform.position;
            manager.TeleportToHighlightedObject();
            Assert.Equal(before, VSPlayer.Instance.transform.position);
        }

        /// <summary>The older wheel as its prefab holds it: its hinge, three labels 20 degrees apart and a handle.</summary>
        private static VSBrowsingWheelBehaviour OlderWheel(Transform parent) => Make<VSBrowsingWheelBehaviour>("Older wheel", w =>
        {
            w.centerOfRotation = new GameObject("Center", typeof(Rigidbody), typeof(HingeJoint));
            var virtualCenter = new GameObject("Virtual center");
            w.m_HandleModel = new GameObject("Handle");
            foreach (var part in new[] { w.centerOfRotation, virtualCenter, w.m_HandleModel })
                part.transform.SetParent(w.transform, false);
            Set(w, "m_virtualCenter", virtualCenter);
            var label = Make<WheelLabelBehaviour>("Label", l =>
            {
                l.m_labelName = Make<TextMeshProUGUI>("Name", null, l.transform);
                l.gameObject.AddComponent<AlwaysFaceObject>();
                Renderer(l.gameObject, Color.white);
            }, w.transform);
            label.gameObject.SetActive(false);
            w.m_LabelButtonModel = label.gameObject;
            w.startAngleInDegree = 20;
            w.endAngleInDegreeForLabel = -20;
        }, parent);

        private static string[] Labels(VSBrowsingWheelBehaviour wheel) =>
            wheel.m_labelButtonList.Where(l => l.activeSelf).Select(l => l.GetComponent<WheelLabelBehaviour>().m_labelName.text).ToArray();

        [Fact]
        public void TheOlderWheelListsAModelTreeFiltersItAndTheChosenItemIsShownAndReached()
        {
            m_premisesProgram = PremisesRoomTests.StartWithAnOffice(Path.Combine(m_folder, "project"));
            m_premisesProgram.EventAppInitialized.Invoke();
            // Nothing in the program starts the older wheel (only its room toggle reaches it): it is started as a
            // caller would, with a model tree, and its preview takes the model prefab's older component.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var zone = new GameObject("Display zone");
            Renderer(zone, Color.white);
            var info = Enumerable.Range(0, 5).Select(i => new GameObject("Info " + i).AddComponent<TextMeshPro>()).ToList();
            var manager = Make<VSBrowsingWheelManager>("Older wheel manager", m =>
            {
                m.WheelPrefab = OlderWheel(prefabs.transform).gameObject;
                m.FirstWheel = UnityEngine.Object.Instantiate(m.WheelPrefab);
                m.m_nbWheels = 2;
                m.m_ObjectDisplayZone = zone;
                m.m_waitAnimation = new GameObject("Wait");
                m.m_infoInputList = info;
            });
            EngineLoop.RunFrames(2);
            var furniture = new RvDEItemGroup { Name = "Furniture" };
            var chair = new RvGenericBoxItem(1, 1, 1) { Name = "Chair" };
            chair.setTransformationMatrix_DUM(Matrix4x4.Translate(new Vector3(4, 0, 5)));
            chair.compileWithThisPrimitive();
            furniture.addChild(chair);
            furniture.addChild(new RvGenericBoxItem(2, 1, 1) { Name = "Table" });

            // The first wheel lists the tree's top; a group chosen there lists its children on the next one.
            manager.Initialize(new List<RvDEItemGroup> { furniture }, null);
            var wheels = manager.GetComponentsInChildren<VSBrowsingWheelBehaviour>();
            Assert.Equal(new[] { "Furniture" }, Labels(wheels[0]));
            wheels[0].SelectedLabel(wheels[0].m_labelButtonList.First(l => l.activeSelf));
            Assert.Equal(new[] { "Chair", "Table" }, Labels(wheels[1]));
            manager.ItemSearchingByKeyboard("CHAIR");
            Assert.Equal(new[] { "Chair" }, Labels(wheels[0]));
            Assert.Empty(Labels(wheels[1]));

            // Choosing the chair shows it in the display zone with its place, and the jump button takes the user in front of it.
            wheels[0].SelectedLabel(wheels[0].m_labelButtonList.First(l => l.activeSelf));
            EngineLoop.RunFrames(2);
            Assert.Same(chair, manager.SelectedItem());
            Assert.Equal("Chair", zone.transform.GetChild(0).name);
            Assert.Equal(chair.BB.center().ToString(), info[3].text);
            Assert.Equal("0.5 mètres", info[2].text);
            var jump = Make<JumpToWheelSelectedItemBehaviour>("Jump", j =>
            {
                Renderer(j.gameObject, Color.white);
                j.m_wheelManager = manager;
            });
            jump.SendMessage("OnRaycastHoverClick");
            Transform head = VSPlayer.Instance.hmdTransform;
            Assert.Equal(chair.BB.center() - head.forward * chair.BB.size(), head.position);

            // The room toggle puts the program's floors/rooms tree on the wheel.
            var rooms = Make<VrToggleForSearchWheel>("Rooms", t => t.m_TreeType = VSBrowsingWheelManager.WheelTreeType.FLOOR_ROOM_TREE);
            rooms.SwitchToAnotherBrowsingTree();
            Assert.Equal(new[] { "floorsRoomsTree" }, Labels(wheels[0]));

            // Started again, it shows its new wheels in place of the old ones.
            manager.Initialize(new List<RvDEItemGroup> { furniture }, null);
            EngineLoop.RunFrame();
            wheels = manager.GetComponentsInChildren<VSBrowsingWheelBehaviour>();
            Assert.Equal(2, wheels.Length);
            Assert.Equal(new[] { "Furniture" }, Labels(wheels[0]));
        }
    }
}
