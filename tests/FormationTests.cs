/*
 * Tests that drive formations, their episodes and their hazards through the tablet's formation
 * menu and the hazard editor, with the engine's frame loop run by hand. Each test builds a fresh
 * scene with StartBehindTheGate, then makes formations either directly (OpenNewFormation) or from
 * the tablet's list (FormationsList), and Dispose resets the tablets, deletes m_unit's folder and
 * clears the managers. SceneObject builds inactive objects whose serialized references are filled
 * by reflection before they wake, and HazardEditor assembles the hazard editor from such objects.
 * Tests that make several formations delete every folder in their own finally block, because
 * m_unit holds only one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Script._3DModelDisplay;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.Formation.IHM;
using Script.Formation.IHM.Alea;
using Script.General;
using Script.General.Managers;
using Script.ViSuAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// Formations behind the licence gate: a tablet's formation menu drives the formation
    /// manager's formations, their episodes and their hazards as the program does.
    /// </summary>
    public class FormationTests : IDisposable
    {
        /// <summary>
        /// The scene's GlobalManager, set by StartBehindTheGate; each test builds its own through
        /// MainScene.Build.
        /// </summary>
        private GlobalManager m_global;
        /// <summary>
        /// The formation whose folder Dispose deletes. Tests that remove or move that folder
        /// themselves set it back to null.
        /// </summary>
        private FormationUnit m_unit;
        /// <summary>
        /// The tablet's formation menu that the helpers open; the tests act on it and read its
        /// private fields with Field.
        /// </summary>
        private FormationMenu m_menu;

        /// <summary> The scene behind the gate, with its formations. </summary>
        private void StartBehindTheGate()
        {
            // The loop is reset before the statics and the scene are set up, so nothing an earlier
            // test left in it is part of this scene.
            EngineLoop.Reset();
            // The formation's static events, which the API objects of earlier programs subscribed to (a new program starts without).
            FormationUnit.OnFormationEpisodeLaunched = FormationUnit.OnFormationEpisodeStopped = null;
            // The code's awaits go on in the frame loop, as in the engine.
            EngineLoop.Init();
            m_global = MainScene.Build();
            m_global.PhotonNetworkManager.Initialize(); // its spawnable list, whose 19th entry is a formation's networked object
            // The session's read, started by the scene's light start (GlobalManager.Awake) as in the program, ends on a worker by displaying the open API workspace's objects: a formation opened before would get a second, uncancelled display of its own.
            ScenarioTests.RunFramesUntil(() => m_global.SessionManager.ModelTableRead);
            // The formation manager is initialized only after the session's read has ended, so no
            // formation is open yet while that read displays the workspace.
            m_global.FormationManager.Initialize();
        }

        /// <summary> The scene behind the gate, and a new formation opened on a tablet. </summary>
        private void OpenNewFormation()
        {
            StartBehindTheGate();
            // The "N" format gives 32 hex digits with no dashes. A fresh name per run keeps the
            // Single below from meeting a folder left by another run.
            string name = "Formation " + Guid.NewGuid().ToString("N");
            m_global.FormationManager.CreateFormation(name);
            // Single throws unless exactly one unit has that folder name, so the name must be
            // unique.
            m_unit = m_global.FormationManager.FormationUnits.Single(f => f.DirPath.Name == name);
            // The tool is opened by its name on the tablet, and OpenFormation then makes m_unit
            // the menu's current formation.
            m_menu = ToolBoxTests.OpenTool<FormationMenu>("Formation");
            m_menu.OpenFormation(m_unit);
        }

        public void Dispose()
        {
            // The tablets' shared state is reset before the folder is deleted.
            FormationMenu.StaticResetAllTablets();
            // The null check skips tests that deleted or moved the folder themselves. Delete(true)
            // removes the folder with all its episodes.
            m_unit?.DirPath.Delete(true);
            SessionLibraryTests.LeaveNoManagers();
        }


        /// <summary>
        /// A scene object as the scene file holds it: its serialized references (objects and
        /// components) are set before it wakes, each to a blank object of its own; those given are
        /// used instead.
        /// </summary>
        private static T SceneObject<T>(string name, Transform parent = null, params (string field, object value)[] given) where T : Component
        {
            var go = new GameObject(name);
            // The object stays inactive while the component is added, so the component does not
            // wake yet. It wakes only at SetActive(true) below, once every reference is set.
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            T component = go.AddComponent<T>();
            // The loop walks from T up to MonoBehaviour, because DeclaredOnly with NonPublic
            // returns only the private fields of the type being asked. A base class's private
            // serialized fields are reached only by asking that base type.
            for (Type type = typeof(T); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields without [SerializeField] are skipped, and so are fields that already
                    // hold a live Unity object. The second test uses Unity's bool conversion, so a
                    // destroyed object counts as unset and is replaced.
                    if (!field.IsDefined(typeof(SerializeField)) || field.GetValue(component) is UnityEngine.Object set && set)
                        continue;
                    // A GameObject field gets a new object named after the field. A concrete
                    // component field gets a new object carrying that component. Abstract
                    // component types and any other field types keep their value, since
                    // AddComponent cannot make an abstract type.
                    if (field.FieldType == typeof(GameObject))
                        field.SetValue(component, new GameObject(field.Name));
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                        field.SetValue(component, new GameObject(field.Name).AddComponent(field.FieldType));
                }
            }
            // Given values are applied after the blanks, so they replace any blank made for the
            // same field. Set comes from EquipmentTests through the static using.
            foreach ((string field, object value) in given)
                Set(component, field, value);
            // Activation wakes the component with every reference in place.
            go.SetActive(true);
            return component;
        }

        /// <summary> The scene behind the gate, the formation tablet opened on its formations' list, and new formations made there. </summary>
        private FormationPanelsNavigator FormationsList(int newFormations)
        {
            StartBehindTheGate();
            // Unlike OpenNewFormation, this path also initializes the VignetteGestionManager
            // before the tablet opens.
            m_global.VignetteGestionManager.Initialize();
            m_menu = ToolBoxTests.OpenTool<FormationMenu>("Formation");
            var navigator = m_menu.GetComponent<FormationPanelsNavigator>();
            // The list panel is opened before any formation is created, and each
            // BtnCreateNewFormation then adds one formation. FormationsList(2) gives the two
            // counted by the first test.
            navigator.BtnGoToGestionListOfFormations();
            for (int i = 0; i < newFormations; i++)
                navigator.BtnCreateNewFormation();
            return navigator;
        }

        [Fact]
        public void TwoNewFormationsAreListedOnTheTabletAndOneOpensFromItsTileAsDoesItsNewEpisode()
        {
            var navigator = FormationsList(2);
            // The units are snapshotted as a list, because m_unit is not set here and the finally
            // block must delete every formation's folder.
            List<FormationUnit> created = m_global.FormationManager.FormationUnits.ToList();
            try
            {
                // Only units that have a folder are counted: the two just made.
                Assert.Equal(2, created.Count(unit => unit.DirPath != null));
                FormationVignette[] tiles = Field<Transform>(m_menu, "m_formationsListContent").GetComponentsInChildren<FormationVignette>();
                // The tiles must follow FormationUnits in the same order, so the tile at index 1
                // stands for created[1].
                Assert.Equal(created, tiles.Select(tile => tile.RefFormation));

                tiles[1].BtnAccederFormation();
                Assert.Same(created[1], m_menu.GetCurrentFormation());

                navigator.BtnGoToEpisodesList();
                navigator.BtnCreateNewEpisode();
                Field<Transform>(m_menu, "m_episodesListContent").GetComponentInChildren<EpisodeVignette>().BtnAccedeEpisode();
                // The new episode is the formation's only step, so Single also checks that no
                // other step was made.
                Assert.Same(created[1].m_steps.Single(), m_menu.GetCurrentEpisode());
            }
            finally
            {
                // DirPath?. skips any unit that has no folder.
                created.ForEach(unit => unit.DirPath?.Delete(true));
            }
        }

        [Fact]
        public void AFormationsTileDeleteAsksThenConfirmedRemovesTheTileAndTheFormation()
        {
            FormationsList(1);
            Transform list = Field<Transform>(m_menu, "m_formationsListContent");
            FormationVignette tile = list.GetComponentInChildren<FormationVignette>();
            // m_unit takes the tile's formation, so Dispose deletes it if the deletion under test
            // leaves it behind.
            m_unit = tile.RefFormation;

            // The tile's three-dots button opens the confirmation window, whose text is checked
            // before it is accepted.
            m_menu.OnButton3PointsForVignettes(tile);
            var question = m_menu.GetComponentInChildren<ConfirmationWindowBehaviour>();
            Assert.Equal("SupprimerItem", question.GetComponentInChildren<TextMeshProUGUI>().text);
            question.BtnAccept();
            // Unity finishes destroying objects at the end of a frame. Without this frame the tile
            // would still be found under the list.
            EngineLoop.RunFrame();
            Assert.Empty(list.GetComponentsInChildren<FormationVignette>());
            Assert.False(Directory.Exists(m_unit.DirPath.FullName));
            Assert.False(question.gameObject.activeSelf);
            // The folder is gone, and DirectoryInfo.Delete throws on a missing folder, so Dispose
            // must not try it again.
            m_unit = null;
        }

        [Fact]
        public void AnEpisodesTileDeleteAsksAndAfterTheFirstOfTwoIsDeletedANewEpisodeAddsOne()
        {
            var navigator = FormationsList(1);
            FormationVignette formation = Field<Transform>(m_menu, "m_formationsListContent").GetComponentInChildren<FormationVignette>();
            m_unit = formation.RefFormation;
            formation.BtnAccederFormation();
            navigator.BtnGoToEpisodesList();
            navigator.BtnCreateNewEpisode();
            navigator.BtnCreateNewEpisode();
            Transform list = Field<Transform>(m_menu, "m_episodesListContent");

            // GetComponentInChildren returns the first tile, so the first of the two episodes is
            // the one deleted.
            list.GetComponentInChildren<EpisodeVignette>().ButtonDeleteTarget();
            var question = m_menu.GetComponentInChildren<ConfirmationWindowBehaviour>();
            Assert.Equal("SupprimerItem", question.GetComponentInChildren<TextMeshProUGUI>().text);
            question.BtnAccept();
            EngineLoop.RunFrame();
            navigator.BtnCreateNewEpisode();
            // One episode is left after the deletion and one is new, so there are 2, and the tiles
            // list them in m_steps order.
            Assert.Equal(2, m_unit.m_steps.Count);
            Assert.Equal(m_unit.m_steps, list.GetComponentsInChildren<EpisodeVignette>().Select(tile => tile.RefEpisode));
        }

        [Fact]
        public void AFormationOpenedAfterAnotherListsOnlyItsOwnEpisodesAndItsTileOpensItsOwn()
        {
            var navigator = FormationsList(2);
            List<FormationUnit> created = m_global.FormationManager.FormationUnits.ToList();
            try
            {
                var content = Field<Transform>(m_menu, "m_formationsListContent");
                // Tile 1 is opened first and gets index + 1 = 2 episodes. Tile 0 is opened next
                // and gets 1, so the list ends up showing only created[0]'s single episode.
                foreach (int index in new[] { 1, 0 })
                {
                    navigator.BtnGoToGestionListOfFormations();
                    content.GetComponentsInChildren<FormationVignette>()[index].BtnAccederFormation();
                    navigator.BtnGoToEpisodesList();
                    for (int i = 0; i <= index; i++) navigator.BtnCreateNewEpisode(); // two in the first opened, one in the next
                }

                EpisodeVignette[] tiles = Field<Transform>(m_menu, "m_episodesListContent").GetComponentsInChildren<EpisodeVignette>();
                // The episodes' list must hold created[0]'s steps alone. The two episodes of the
                // formation opened before must not be listed.
                Assert.Equal(created[0].m_steps, tiles.Select(tile => tile.RefEpisode));
                tiles.Single().BtnAccedeEpisode();
                Assert.Same(created[0].m_steps.Single(), m_menu.GetCurrentEpisode());
            }
            finally
            {
                created.ForEach(unit => unit.DirPath?.Delete(true));
            }
        }

        /// <summary> A new formation opened from its tile on the tablet, given a light and a camera. </summary>
        private FormationPanelsNavigator FormationWithLightAndCamera()
        {
            var navigator = FormationsList(1);
            Field<Transform>(m_menu, "m_formationsListContent").GetComponentInChildren<FormationVignette>().BtnAccederFormation();
            // The formation opened from its tile becomes m_unit, so Dispose deletes its folder.
            m_unit = m_menu.GetCurrentFormation();
            RvDEItemAPI[] items = { new RvDELightItem { Name = "Hall light" }, new RvDECameraItem { Name = "Hall camera" } };
            foreach (var item in items) item.CreateNewUuid(); // as the program's own have: an episode's saved copy read again is then not taken for another
            m_menu.AddElementsToFormation(items.ToList<RvDEItem>(), true);
            return navigator;
        }

        /// <summary> That formation, once its light is shown (and has its id), given a light hazard turning it off and on, and a new episode on its episodes' list. </summary>
        private FormationPanelsNavigator FormationWithABlackoutAndAnEpisode(out RvDELightItem light, out RvAleaLightItem blackout)
        {
            var navigator = FormationWithLightAndCamera();
            // The out parameter is copied to a local because C# does not let a lambda capture an
            // out parameter.
            RvDELightItem own = light = m_unit.ApiWorkspace.ApiItems.Keys.OfType<RvDELightItem>().Single();
            // The frames run until the light has a game object, so GetApiId below reads the id of
            // a shown light.
            ScenarioTests.RunFramesUntil(() => own.GetGameObject());
            // The hazard turns the light Off when activated and back On when deactivated;
            // TurnsOffAndOn checks both.
            blackout = new RvAleaLightItem("Blackout", "", light.GetApiId(), RvAleaLightItem.OverrideLightActivationStatus.Off, RvAleaLightItem.OverrideLightActivationStatus.On);
            m_menu.AddElementsToFormation(new List<RvDEItem> { blackout }, false);
            navigator.BtnGoToEpisodesList();
            navigator.BtnCreateNewEpisode();
            return navigator;
        }

        private void TurnsOffAndOn(RvAleaLightItem blackout, Light shown)
        {
            // Both actions act at once, with no frame run between them, so the light's state is
            // read right after each one.
            m_unit.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardActivation, blackout);
            Assert.False(shown.enabled);
            m_unit.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardDeactivation, blackout);
            Assert.True(shown.enabled);
        }

        [Fact]
        public void BackFromAnEpisodeHoldingItsCopyOfALightTheSceneHoldsTheFormationsLightAndCameraAndNotTheCopy()
        {
            var navigator = FormationWithLightAndCamera();
            // The formation's own items are kept before the episode exists, to check later that
            // they are shown again and the copy is not.
            RvDEItemAPI[] own = m_unit.ApiWorkspace.ApiItems.Keys.ToArray();
            navigator.BtnGoToEpisodesList();
            navigator.BtnCreateNewEpisode();
            Field<Transform>(m_menu, "m_episodesListContent").GetComponentInChildren<EpisodeVignette>().BtnAccedeEpisode();
            // Putting the formation's first item into the episode makes the episode's own copy,
            // which is the only key of its workspace.
            m_menu.AddElementToEpisodeByToggle(own[0]);
            RvDEItemAPI copy = m_menu.GetCurrentEpisode().ApiWorkspace.ApiItems.Keys.Single();
            ScenarioTests.RunFramesUntil(() => copy.GetGameObject() && !own.Any(item => item.GetGameObject())); // the episode shows only its copy

            navigator.BtnReturnToPreviousPanel(); // the episodes' list
            navigator.BtnReturnToPreviousPanel(); // the formation's panel
            // After the two steps back, every formation item must be shown again and the episode's
            // copy must be hidden.
            ScenarioTests.RunFramesUntil(() => own.All(item => item.GetGameObject()) && !copy.GetGameObject());
        }

        [Fact]
        public void BackFromAnEpisodeToItsFormationALightHazardTurnsTheFormationsLightOffAndOn()
        {
            var navigator = FormationWithABlackoutAndAnEpisode(out RvDELightItem light, out RvAleaLightItem hazard);
            Field<Transform>(m_menu, "m_episodesListContent").GetComponentInChildren<EpisodeVignette>().BtnAccedeEpisode();
            ScenarioTests.RunFramesUntil(() => !light.GetGameObject()); // the episode shows none of the formation's
            navigator.BtnReturnToPreviousPanel(); // the episodes' list
            navigator.BtnReturnToPreviousPanel(); // the formation's panel
            // Back on the formation's panel, the frames run until its own light is shown again,
            // and the hazard must act on that light.
            ScenarioTests.RunFramesUntil(() => light.GetGameObject());

            TurnsOffAndOn(hazard, light.GetGameObject().GetComponentInChildren<Light>());
        }

        [Fact]
        public void AnEpisodeOpenedFromItsTileAfterAnotherShowsNoneOfTheOthersCopiesAndTheOtherOpenedAgainShowsItsCopyOnce()
        {
            var navigator = FormationWithABlackoutAndAnEpisode(out RvDELightItem light, out RvAleaLightItem blackout);
            // A second episode is made, so that E1 and E2 stand for the first and second steps.
            navigator.BtnCreateNewEpisode();
            FormationStep e1 = m_unit.m_steps[0], e2 = m_unit.m_steps[1];
            // Single throws unless exactly one tile refers to the episode, so a duplicated tile
            // would fail here.
            void Open(FormationStep episode) => Field<Transform>(m_menu, "m_episodesListContent").GetComponentsInChildren<EpisodeVignette>().Single(tile => tile.RefEpisode == episode).BtnAccedeEpisode();
            Open(e2);
            navigator.BtnGoToGestionElementsListClickedElementIsType((int)FormationMenu.GestionElements.API); // the light's switch on in E2's elements list
            var tile = Field<Transform>(m_menu, "m_gestionElementsListContent").GetComponentsInChildren<FormationElementVignette>().Single(t => t.TargetObject == light);
            Field<Toggle>(tile, "m_toggleInEpisode").isOn = true;
            tile.ToggleInEpisode();
            // The blackout is put into E2 as well, so that E2's hazard can later find E2's copy of
            // the light.
            m_menu.AddElementToEpisodeByToggle(blackout);
            // The light's copy is the only key of E2's workspace; the hazard is not kept among its
            // API items.
            RvDEItemAPI copy = e2.ApiWorkspace.ApiItems.Keys.Single();
            ScenarioTests.RunFramesUntil(() => copy.GetGameObject());
            navigator.BtnReturnToPreviousPanel(); // E2's panel

            navigator.BtnReturnToPreviousPanel(); // the episodes' list
            Open(e1);
            // Opening E1 must hide E2's copy, since E1 holds none of it.
            ScenarioTests.RunFramesUntil(() => !copy.GetGameObject());
            navigator.BtnGoToGestionElementsListClickedElementIsType((int)FormationMenu.GestionElements.API); // the light's tile back on the formation's light
            navigator.BtnReturnToPreviousPanel(); // E1's panel
            navigator.BtnReturnToPreviousPanel();
            // The console is redirected while E2 opens again, so that any exception the display
            // logs is caught. It is put back in finally, even if the wait throws.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { Open(e2); ScenarioTests.RunFramesUntil(() => copy.GetGameObject()); }
            finally { Console.SetOut(console); }
            Assert.DoesNotContain("Exception", log.ToString());
            Assert.True(e2.ApiWorkspace.ApiItems[copy].IsDisplayed); // its display ran to its end
            Assert.Same(copy.GetGameObject(), Assert.Single(UnityEngine.Object.FindObjectsOfType<APILight>()).gameObject); // the copy shown once, and no other light

            navigator.BtnReturnToPreviousPanel(); // E2 stays open, and its tile is clicked again
            Open(e2);
            // One frame is run after E2's tile is clicked again, before the hazard is fired.
            EngineLoop.RunFrame();
            TurnsOffAndOn(blackout, Assert.Single(UnityEngine.Object.FindObjectsOfType<APILight>()).GetComponentInChildren<Light>()); // the hazard finds the copy in E2's workspace
        }

        [Fact]
        public void AnEpisodesSwitchesLeaveEveryElementListedInTheEpisodesListWithoutDeleteAndInTheFormationsListWhoseDeleteRemovesIt()
        {
            var navigator = FormationsList(1);
            Field<Transform>(m_menu, "m_formationsListContent").GetComponentInChildren<FormationVignette>().BtnAccederFormation();
            m_unit = m_menu.GetCurrentFormation();
            var light = new RvDELightItem { Name = "Hall light" };
            var camera = new RvDECameraItem { Name = "Hall camera" };
            light.CreateNewUuid();
            camera.CreateNewUuid();
            m_menu.AddElementsToFormation(new List<RvDEItem> { light, camera }, false);
            navigator.BtnGoToEpisodesList();
            navigator.BtnCreateNewEpisode();
            Field<Transform>(m_menu, "m_episodesListContent").GetComponentInChildren<EpisodeVignette>().BtnAccedeEpisode();
            var list = Field<Transform>(m_menu, "m_gestionElementsListContent");
            // The shown tiles by their element's name: the camera's, the light's.
            FormationElementVignette[] Tiles() => list.GetComponentsInChildren<FormationElementVignette>().OrderBy(tile => ((RvDEItemAPI)tile.TargetObject).Name).ToArray();
            // Workspace items are ordered by name, the same order as Tiles: "Hall camera" at index
            // 0, "Hall light" at index 1.
            IEnumerable<RvDEItemAPI> Items(FormationData data) => data.ApiWorkspace.ApiItems.Keys.OrderBy(item => item.Name);
            IEnumerable<bool> Deletes() => Tiles().Select(tile => Field<Button>(tile, "m_btnDelete").gameObject.activeInHierarchy);
            IEnumerable<bool?> Switches() => Tiles().Select(tile => Field<Toggle>(tile, "m_toggleInEpisode")).Select(inEpisode => inEpisode.gameObject.activeInHierarchy ? inEpisode.isOn : (bool?)null); // null: not shown

            navigator.BtnGoToGestionElementsListClickedElementIsType((int)FormationMenu.GestionElements.API);
            // In the episode's elements list both switches are shown and off, because the episode
            // holds nothing yet.
            Assert.Equal(new bool?[] { false, false }, Switches());
            foreach (var (index, isOn) in new[] { (1, true), (0, true), (0, false) }) // the light's switch on, the camera's on then off
            {
                Field<Toggle>(Tiles()[index], "m_toggleInEpisode").isOn = isOn;
                Tiles()[index].ToggleInEpisode();
            }
            // Only the light's copy is in the episode, and it carries the formation's light's
            // uuid.
            Assert.Equal(light.GetUuid(), Items(m_menu.GetCurrentEpisode()).Single().GetUuid());

            navigator.BtnReturnToPreviousPanel(); // the episode's panel, then its list again
            navigator.BtnGoToGestionElementsListClickedElementIsType((int)FormationMenu.GestionElements.API);
            // Opened again, the list shows the light's switch on (index 1) and the camera's off.
            Assert.Equal(new bool?[] { false, true }, Switches());
            Assert.Equal(new[] { Items(m_unit).First(), Items(m_menu.GetCurrentEpisode()).Single() }, Tiles().Select(tile => tile.TargetObject)); // the held light's tile acts on the episode's copy
            // The episode's list shows no delete buttons.
            Assert.Equal(new[] { false, false }, Deletes());

            for (int i = 0; i < 3; i++) navigator.BtnReturnToPreviousPanel(); // the episode's panel, the episodes' list, the formation's panel
            navigator.BtnGoToGestionElementsListClickedElementIsType((int)FormationMenu.GestionElements.API);
            // On the formation's list the tiles target the formation's own items, no switches are
            // shown and both delete buttons are.
            Assert.Equal(Items(m_unit), Tiles().Select(tile => tile.TargetObject));
            Assert.Equal(new bool?[] { null, null }, Switches());
            Assert.Equal(new[] { true, true }, Deletes());

            Tiles()[1].ButtonDeleteTarget(); // the light's, which the episode holds
            var question = m_menu.GetComponentInChildren<ConfirmationWindowBehaviour>();
            Assert.Equal("SupprimerItem", question.GetComponentInChildren<TextMeshProUGUI>().text);
            question.BtnAccept();
            // One frame lets the deleted tile's object be destroyed before the tiles are counted
            // again.
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Hall camera" }, Items(m_unit).Select(item => item.Name));
            // Deleting the light from the formation also empties the episode, which held only the
            // light's copy.
            Assert.Empty(m_unit.m_steps.Single().ApiWorkspace.ApiItems);
            Assert.Equal(Items(m_unit), Tiles().Select(tile => tile.TargetObject));
        }

        [Fact]
        public void AnEpisodeSavesItsHazardAndPlaysFromItsStartingPointWithEveryHazardReset()
        {
            OpenNewFormation(); // the scene's fire prefab spreads its flames
            // The fire's position is (3, 0, 4); the episode's starting point set below is a
            // different place, (1, 0, 2).
            var fire = new RvAleaFireItem("Fire", "", new Vector3(3f, 0f, 4f));
            m_menu.AddElementsToFormation(new List<RvDEItem> { fire }, false);
            m_menu.CreateNewEpisode();
            FormationStep episode = m_unit.m_steps.Single();
            m_menu.OpenEpisode(episode);
            m_menu.AddElementToEpisodeByToggle(fire);
            // The starting point is set with POINT_CLOUD_MODE, and Play is later checked to bring
            // the desktop user's eyes to (1, 0, 2).
            episode.SetPointDeDepartByFlag(new Vector3(1f, 0f, 2f), AppState.PossibleStates.POINT_CLOUD_MODE);

            // Read again from its folder as at the next start, the episode holds the formation's hazard.
            var project = m_global.SessionManager.GetResPackFile().GetDefaultRes();
            // The formation is read again from its saved msz file through the default project, as
            // a new start would read it.
            project.ReadAndCreateFormation(new FileInfo(Path.Combine(m_unit.DirPath.FullName, FormationUnit.FORMATION_MSZ_NAME)));
            // The reread unit is the last one the project added to its private list.
            FormationUnit reread = Field<List<FormationUnit>>(project, "m_formationUnits").Last();
            // The reread episode's hazards come in over frames, so the frames run until its list
            // is not empty.
            ScenarioTests.RunFramesUntil(() => reread.m_steps.Single().GetAleasItems().Count > 0);
            // The reread episode must hold the same instance as its formation, not a copy of its
            // own, and it must keep the fire's uuid.
            Assert.Same(reread.GetAleasItems().Single(), reread.m_steps.Single().GetAleasItems().Single());
            Assert.Equal(fire.Uuid, reread.GetAleasItems().Single().Uuid);

            // Activating the fire hazard spawns one SpreadingFire after a frame.
            m_unit.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardActivation, fire);
            EngineLoop.RunFrame();
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Script.Fx.SpreadingFire>());

            // Playing resets every hazard, so the fire is gone. It also locks saving and places
            // the user at the episode's starting point.
            m_unit.ProcessSerializableAction(FormationData.FormationSerializableAction.Play);
            EngineLoop.RunFrame();
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Script.Fx.SpreadingFire>());
            Assert.False(episode.CanBeSaved);
            Assert.True(Vector3.Distance(new Vector3(1f, 0f, 2f), Script.VSPlayer.Instance.hmdTransform.position) < 1e-4f); // the desktop user's eyes

            // Stopping the play makes the episode saveable again.
            m_unit.ProcessSerializableAction(FormationData.FormationSerializableAction.Stop);
            Assert.True(episode.CanBeSaved);
        }

        /// <summary>
        /// The hazard editor: its list and its create-or-edit panel, where the tab of each hazard
        /// type opens that type's panel (the one asked for here), and the lights the hazards act on.
        /// </summary>
        private AleaEditorBehaviour HazardEditor<T>(string panelField, string tabField, out T panel, out Button tab, out GameObject createOrEditPanel, params (string field, object value)[] given)
            where T : CreateOrEditAleaBaseClassBehaviour
        {
            // The GlobalManager's lighting optimizator is given a scene object, the lights the
            // hazards act on.
            Set(m_global, "m_lightingOptimizator", SceneObject<Script.DayCycle.WorldLightingOptimizator>("Lighting"));
            AleaEditorBehaviour editor = SceneObject<AleaEditorBehaviour>("Hazard editor");
            // SceneObject fills the ScrollRect reference, but its content stays null, so a
            // RectTransform object is given as its content.
            Field<ScrollRect>(editor, "m_scrollView").content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            createOrEditPanel = Field<GameObject>(editor, "m_createOrEditMainPanel");
            // The type panel is made under the create-or-edit panel. It gets the editor as its
            // back-reference along with the caller's values.
            T typePanel = SceneObject<T>(typeof(T).Name, createOrEditPanel.transform, given.Append(("m_aleaEditorBehaviour", editor)).ToArray());
            // The type panel stays hidden until its tab is clicked.
            typePanel.gameObject.SetActive(false);
            // The panels' object gets the type panel in the field the caller names; every other
            // reference is a blank.
            CreateOrEditAleaMainBehaviour panels = SceneObject<CreateOrEditAleaMainBehaviour>("Hazard panels", null, (panelField, typePanel));
            tab = Field<Button>(panels, tabField);
            // The tab's click is wired here to show the type panel, so invoking the tab opens it.
            tab.onClick.AddListener(() => typePanel.gameObject.SetActive(true));
            Set(editor, "m_createOrEditAleaMainBehaviour", panels);
            panel = typePanel;
            return editor;
        }

        /// <summary>
        /// The light hazard's field names are passed to HazardEditor.
        /// </summary>
        private AleaEditorBehaviour LightHazardEditor(out CreateOrEditLightAleaBehaviour lightPanel, out Button lightTab, out GameObject createOrEditPanel) =>
            HazardEditor("m_createOrEditLightAleaBehaviour", "m_openCreateOrEditLightAlea", out lightPanel, out lightTab, out createOrEditPanel);

        [Fact]
        public void ALightHazardIsCreatedInTheFormationFromItsEditorThenEditedInPlace()
        {
            OpenNewFormation();
            AleaEditorBehaviour editor = LightHazardEditor(out CreateOrEditLightAleaBehaviour lightPanel, out Button lightTab, out GameObject createOrEditPanel);
            // Initialize binds the editor to the menu's current formation, which is where the
            // hazard goes.
            editor.Initialize(m_menu);

            // Created: the global lights go off on activation.
            editor.OpenCreateOrEditMainPanel();
            lightTab.onClick.Invoke();
            TMP_InputField name = Field<TMP_InputField>(lightPanel, "m_nameInputField");
            name.text = "Blackout";
            // Index 1 of the light list gives ALEA_ON_GLOBAL_LIGHT_ID, and index 1 of the status
            // list gives Off, as the assertion below reads them.
            Field<TMP_Dropdown>(lightPanel, "m_selectedLight").value = 1;
            Field<TMP_Dropdown>(lightPanel, "m_overrideLightActivationStatus").value = 1;
            lightPanel.CreateOrEditAlea();
            var created = Assert.IsType<RvAleaLightItem>(Assert.Single(m_unit.GetAleasItems()));
            Assert.Equal(("Blackout", (long)RvAleaLightItem.ALEA_ON_GLOBAL_LIGHT_ID, RvAleaLightItem.OverrideLightActivationStatus.Off),
                (created.Name, created.LightId, created.OverrideLightStatusOnActivation));
            // Creating the hazard closes the create-or-edit panel.
            Assert.False(createOrEditPanel.activeSelf);

            // Edited: the panel shows it, and its change replaces it under the same identity.
            editor.OpenCreateOrEditMainPanel(created);
            // Reopened on the hazard, the panel shows its name and its chosen light.
            Assert.Equal("Blackout", name.text);
            Assert.Equal(1, Field<TMP_Dropdown>(lightPanel, "m_selectedLight").value);
            name.text = "Blackout in hall";
            lightPanel.CreateOrEditAlea();
            var edited = Assert.IsType<RvAleaLightItem>(Assert.Single(m_unit.GetAleasItems()));
            // The edit replaces the hazard under the same uuid, and the formation still holds a
            // single hazard.
            Assert.Equal(("Blackout in hall", created.Uuid, (long)RvAleaLightItem.ALEA_ON_GLOBAL_LIGHT_ID), (edited.Name, edited.Uuid, edited.LightId));
        }

        [Fact]
        public void AHazardCreatedFromAnEpisodeGoesIntoItsFormationTooAndIsOnlyShownThere()
        {
            OpenNewFormation();
            AleaEditorBehaviour editor = LightHazardEditor(out CreateOrEditLightAleaBehaviour lightPanel, out Button lightTab, out _);
            m_menu.CreateNewEpisode();
            FormationStep episode = m_unit.m_steps.Single();
            m_menu.OpenEpisode(episode);
            // The editor is initialized after the episode opens, so it works in the episode's
            // context.
            editor.Initialize(m_menu);

            editor.OpenCreateOrEditMainPanel();
            lightTab.onClick.Invoke();
            Field<TMP_InputField>(lightPanel, "m_nameInputField").text = "Blackout";
            Field<TMP_Dropdown>(lightPanel, "m_selectedLight").value = 1;
            lightPanel.CreateOrEditAlea();
            IRvAleaItem created = Assert.Single(m_unit.GetAleasItems());
            // The hazard is the same instance in the episode and in its formation.
            Assert.Same(created, Assert.Single(episode.GetAleasItems()));
            Assert.True(editor.IsAleaInEpisode(created));

            // Opened from the episode, it can be neither edited nor created again.
            editor.OpenCreateOrEditMainPanel(created);
            // Opened from the episode, the edit and create buttons are hidden and the name cannot
            // be typed.
            Assert.False(Field<GameObject>(lightPanel, "m_editAleaButton").activeSelf);
            Assert.False(Field<GameObject>(lightPanel, "m_createNewAleaButton").activeSelf);
            Assert.False(Field<TMP_InputField>(lightPanel, "m_nameInputField").interactable);
        }

        [Fact]
        public void AFireHazardStartsWhereItsTypedCoordinatesPointAndAnUnreadableOneChangesNothing()
        {
            OpenNewFormation();
            // The flag prefab sits under an inactive parent, so it is never active in the scene
            // itself.
            var flags = new GameObject("Prefabs");
            flags.SetActive(false);
            var flag = new GameObject("Fire flag", typeof(BoxCollider), typeof(Valve.VR.InteractionSystem.Throwable));
            flag.transform.SetParent(flags.transform, false);
            AleaEditorBehaviour editor = HazardEditor("m_createOrEditFireAleaBehaviour", "m_openCreateOrEditFireAlea",
                out CreateOrEditFireAleaBehaviour firePanel, out Button fireTab, out _, ("m_flagPrefab", flag));
            // The editor is bound to the new formation before the first fire hazard is made.
            editor.Initialize(m_menu);
            // Each call opens a fresh panel, goes through the fire tab, fills the four fields and
            // creates one hazard.
            void Create(string name, string x, string y, string z)
            {
                editor.OpenCreateOrEditMainPanel();
                fireTab.onClick.Invoke();
                Field<TMP_InputField>(firePanel, "m_nameInputField").text = name;
                Field<TMP_InputField>(firePanel, "m_xFireStartPos").text = x;
                Field<TMP_InputField>(firePanel, "m_yFireStartPos").text = y;
                Field<TMP_InputField>(firePanel, "m_zFireStartPos").text = z;
                firePanel.CreateOrEditAlea();
            }

            // The fields read X, Y (across) and Z (up): the scene's up is their Z.
            Create("Pump fire", "2", "5", "1");
            var fire = Assert.IsType<RvAleaFireItem>(Assert.Single(m_unit.GetAleasItems()));
            // The fields "2", "5", "1" give (2, 1, 5): the Y field becomes the scene's z and the Z
            // field its y.
            Assert.Equal(("Pump fire", new Vector3(2f, 1f, 5f)), (fire.Name, fire.StartPoint));

            // "two" cannot be read, so the hazard keeps CreateNew's default name and a start x of
            // negative infinity. It is still added, as the second hazard.
            Create("Tank fire", "two", "5", "1");
            var unread = Assert.IsType<RvAleaFireItem>(m_unit.GetAleasItems()[1]);
            Assert.Equal(RvAleaFireItem.CreateNew().Name, unread.Name);
            Assert.True(float.IsNegativeInfinity(unread.StartPoint.x));

            Create("Valve fire", "2.5", "5", "0.5"); // decimals typed with a dot
            // "2.5", "5", "0.5" give (2.5, 0.5, 5) by the same swap of y and z.
            Assert.Equal(new Vector3(2.5f, 0.5f, 5f), Assert.IsType<RvAleaFireItem>(m_unit.GetAleasItems()[2]).StartPoint);
        }

        [Fact]
        public void AFireHazardTeleportsTheUserInTheViewModeItWasPlacedIn()
        {
            OpenNewFormation();
            var fire = new RvAleaFireItem("Fire", "", new Vector3(3f, 0f, 4f)); // placed in the white room, where the user starts
            // Teleporting to the fire's start switches the application to WHITE_ROOM, the mode the
            // hazard was placed in.
            fire.TeleportToStart();
            Assert.Equal(AppState.PossibleStates.WHITE_ROOM, AppState.GetApplicationMode());
        }

        [Fact]
        public void ASignalHazardTakesTheApiSignalsChosenInItsListsAndShowsThemAgainWhenEdited()
        {
            OpenNewFormation();
            // The signal lists show "N/A" at index 0, then these two signals in order. So value 2
            // picks "Pump stop" (S2) and value 1 picks "Pump start" (S1).
            m_global.APIManager.Signals.Add(new Signal("Pump start", "S1", ""));
            m_global.APIManager.Signals.Add(new Signal("Pump stop", "S2", ""));
            AleaEditorBehaviour editor = HazardEditor("m_createOrEditSignalAleaBehaviour", "m_openCreateOrEditSignalAlea",
                out CreateOrEditSignalAleaBehaviour signalPanel, out Button signalTab, out _);
            editor.Initialize(m_menu);
            TMP_Dropdown onActivation = Field<TMP_Dropdown>(signalPanel, "m_signalOnActivationDropdown");
            TMP_Dropdown onDeactivation = Field<TMP_Dropdown>(signalPanel, "m_signalOnDeactivationDropdown");

            editor.OpenCreateOrEditMainPanel();
            signalTab.onClick.Invoke();
            Assert.Equal(new[] { "N/A", "Pump start", "Pump stop" }, onActivation.options.Select(o => o.text));
            onActivation.value = 2;
            onDeactivation.value = 1;
            signalPanel.CreateOrEditAlea();
            var hazard = Assert.IsType<RvAleaSignalItem>(Assert.Single(m_unit.GetAleasItems()));
            Assert.Equal(("S2", "S1"), (hazard.SignalActivationId, hazard.SignalDeactivationId));

            editor.OpenCreateOrEditMainPanel(hazard);
            // Reopened on the hazard, the lists show the same indices, 2 and 1.
            Assert.Equal((2, 1), (onActivation.value, onDeactivation.value));

            // Seen in an episode, where it is read-only, then edited again in its formation: its lists can be changed there.
            signalPanel.Cancel();
            // An episode is made and opened so the same hazard can be seen from it.
            m_menu.CreateNewEpisode();
            m_menu.OpenEpisode(m_unit.m_steps.Single());
            editor.Initialize(m_menu);
            editor.OpenCreateOrEditMainPanel(hazard);
            // From the episode the activation list cannot be changed.
            Assert.False(onActivation.interactable);
            signalPanel.Cancel();
            // Back on the formation, the editor is initialized again, and the lists can be changed
            // there.
            m_menu.OpenFormation(m_unit);
            editor.Initialize(m_menu);
            editor.OpenCreateOrEditMainPanel(hazard);
            Assert.True(onActivation.interactable);
        }

        [Fact]
        public void AFormationIsCopiedIntoASharedFolderUnderANewIdentityThenCutThere()
        {
            OpenNewFormation();
            // The episode makes an "Episode 1" folder inside the formation, which the copy is
            // checked for.
            m_unit.CreateFormationStep("Episode 1");
            // The export writes the formation's msz file, which the copy must carry.
            m_unit.ExportAsMsz();
            string sourceUuid = m_unit.InternalResourceFile.GetUuid();
            // The shared folder is a new temporary directory, deleted in finally with everything
            // copied or cut into it.
            DirectoryInfo shared = Directory.CreateTempSubdirectory("shared-formations");
            try
            {
                var sharedFolder = new Script.IHM.SharedFolders.SharedFoldersAdapter(new Script._3DModelDisplay.VsImportItem.VsResourcesFile(shared.FullName, true), true, "Shared", true);
                var copying = m_global.FormationManager.CopyFormation(m_unit, sharedFolder);
                // The frames run until the copy's task ends. GetResult then rethrows any exception
                // the task ended with.
                ScenarioTests.RunFramesUntil(() => copying.IsCompleted);
                copying.GetAwaiter().GetResult();

                // The copy lands under the shared folder's "Formations" directory, with the
                // source's folder name.
                var copy = new DirectoryInfo(Path.Combine(shared.FullName, "Formations", m_unit.DirPath.Name));
                Assert.True(File.Exists(Path.Combine(copy.FullName, FormationUnit.FORMATION_MSZ_NAME)));
                Assert.True(Directory.Exists(Path.Combine(copy.FullName, "Episode 1")));
                Assert.NotEqual(sourceUuid, new Script._3DModelDisplay.VsImportItem.VsResourcesFile(copy.FullName).GetUuid());
                // The source stays as it was.
                Assert.Equal((sourceUuid, m_unit.DirPath.FullName), (m_unit.InternalResourceFile.GetUuid(), m_unit.InternalResourceFile.GetDirectory().FullName));

                // A formation of the same name is there now: nothing is copied over it.
                Directory.Delete(Path.Combine(copy.FullName, "Episode 1"), true);
                // The copy's episode folder was removed first, so its absence afterwards shows
                // that the second copy wrote nothing over the existing one.
                var again = m_global.FormationManager.CopyFormation(m_unit, sharedFolder);
                ScenarioTests.RunFramesUntil(() => again.IsCompleted);
                Assert.False(Directory.Exists(Path.Combine(copy.FullName, "Episode 1")));

                // Cut into another folder, it is there and no more here.
                DirectoryInfo other = shared.CreateSubdirectory("Other");
                var otherFolder = new Script.IHM.SharedFolders.SharedFoldersAdapter(new Script._3DModelDisplay.VsImportItem.VsResourcesFile(other.FullName, true), true, "Other", true);
                // The source path is kept before the cut, to check afterwards that nothing is left
                // at it.
                string source = m_unit.DirPath.FullName;
                var cutting = m_global.FormationManager.CutFormation(m_unit, otherFolder);
                ScenarioTests.RunFramesUntil(() => cutting.IsCompleted);
                cutting.GetAwaiter().GetResult();
                // One more frame runs after the cut ends, before the folders are checked.
                EngineLoop.RunFrame();
                Assert.True(Directory.Exists(Path.Combine(other.FullName, "Formations", m_unit.DirPath.Name, "Episode 1")));
                Assert.False(Directory.Exists(source));
                // The formation now lives under the shared folder, which finally deletes, so
                // Dispose must not delete it too.
                m_unit = null;
            }
            finally
            {
                shared.Delete(true);
            }
        }

        [Fact]
        public void ElementsTickedAmongThoseOfferedUnderTheChosenTabAreCopiedIntoTheFormation()
        {
            OpenNewFormation();
            // The elements offered for adding, each on its tile under the tablet's menu.
            FormationAjouterElementVignette Offered(RvDEItemAPI item, FormationMenu.GestionElementsSubTypes subType)
            {
                // Each tile is a child of the menu, where LoadAjouterElements is then seen to show
                // or hide it by its sub-type.
                FormationAjouterElementVignette tile = SceneObject<FormationAjouterElementVignette>(item.Name, m_menu.transform);
                tile.TargetObject = item;
                tile.SetCurrentTypeOfElement(FormationMenu.GestionElements.API);
                tile.SetCurrentGestionElementSubType(subType);
                return tile;
            }
            var light = new RvDELightItem { Name = "Hall light" };
            var camera = new RvDECameraItem { Name = "Hall camera" };
            light.CreateNewUuid();
            camera.CreateNewUuid();
            FormationAjouterElementVignette lightTile = Offered(light, FormationMenu.GestionElementsSubTypes.API_Lumieres);
            FormationAjouterElementVignette cameraTile = Offered(camera, FormationMenu.GestionElementsSubTypes.API_Cameras);

            // With the lights' sub-type chosen, only the light's tile is left shown.
            m_menu.SetCurrentGestionElementsSubTypes(FormationMenu.GestionElementsSubTypes.API_Lumieres);
            m_menu.LoadAjouterElements();
            Assert.True(lightTile.gameObject.activeSelf);
            Assert.False(cameraTile.gameObject.activeSelf);

            lightTile.BtnAjouter();
            Assert.True(lightTile.IsSelectedForAjouter);
            // Only tiles selected with BtnAjouter are added. The light comes in as a new instance,
            // not the offered one, and the camera is not added at all.
            m_menu.AddSelectedElementsToFormation();
            var added = Assert.IsType<RvDELightItem>(m_menu.GetItemInCurrentlyLoadedData(light));
            Assert.NotSame(light, added);
            Assert.Single(m_unit.ApiWorkspace.ApiItems);
            Assert.Null(m_menu.GetItemInCurrentlyLoadedData(camera));
            // Adding clears the tile's selection.
            Assert.False(lightTile.IsSelectedForAjouter);
        }

        /// <summary>
        /// GetField with NonPublic finds only private fields declared on the target's own runtime
        /// type. An unknown name gives null, and the call then throws a NullReferenceException.
        /// </summary>
        private static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }
}
