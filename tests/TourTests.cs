using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Script.General;
using Script.General.Managers;
using Script.General.Project;
using Script.POI;
using Script.Pov.IO;
using VS.Interaction;
using Script.Pov;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The panoramic tour: built from the project's structure, its user POIs, and entering a station.</summary>
    public class TourTests : IDisposable
    {
        private readonly string m_project = Path.Combine(Path.GetTempPath(), "tour-" + Guid.NewGuid());
        private GlobalManager m_global;

        public void Dispose()
        {
            if (m_global) UnityEngine.Object.DestroyImmediate(m_global.gameObject);
            Directory.Delete(m_project, true);
        }

        private TourManager StartTour()
        {
            m_global = StartTour(m_project);
            return m_global.TourManager;
        }

        /// <summary>The main scene on a project of one floor and one station, its tour initialised as the light pass does.</summary>
        internal static GlobalManager StartTour(string project)
        {
            EngineLoop.Reset();
            Directory.CreateDirectory(Path.Combine(project, "DATA"));
            File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), "");
            File.WriteAllText(Path.Combine(project, "DATA", "Site_Structure.xml"),
                "<SiteStructure><origin>0 0 0</origin><path>STRUCTURE</path>" +
                "<SiteNode><name>Level 1</name><path>N1</path><locator>ST01/ST01.loc</locator>" +
                "<Map><planImageFile>plan.png</planImageFile><realCoordOne>1 1 0</realCoordOne><pixelCoordOne>10 10 0</pixelCoordOne>" +
                "<realCoordTwo>20 10 0</realCoordTwo><pixelCoordTwo>200 100 0</pixelCoordTwo></Map></SiteNode></SiteStructure>");
            string station = Directory.CreateDirectory(Path.Combine(project, "DATA", "STRUCTURE", "N1", "ST01")).FullName;
            File.WriteAllText(Path.Combine(station, "ST01.loc"), "NAME::ST01\nSCANNER POSITION::4 5 1.5\nEND\n");
            File.WriteAllBytes(Path.Combine(project, "DATA", "STRUCTURE", "N1", "plan.png"), new Texture2D(256, 128).EncodeToPNG());
            // The station's panorama: the six faces of its cube, and its thumbnail.
            string cube = Directory.CreateDirectory(Path.Combine(station, "CUB")).FullName;
            File.WriteAllBytes(Path.Combine(cube, "ST01_z.png"), new Texture2D(256, 128).EncodeToPNG());
            foreach (var face in new[] { "FRONT", "RIGHT", "BACK", "LEFT", "UP", "DOWN" })
                File.WriteAllBytes(Path.Combine(cube, "ST01_" + face + ".png"), new Texture2D(8, 8).EncodeToPNG());
            // The main scene (the sky, the key plan's floors, the data roots, the player, the resources asset and
            // the station orb the tour reads), and the data roots that Awake finds past the licence gate.
            PlayerTests.ForgetSingletons();
            var global = MainScene.Build();
            foreach (var (root, property) in new[] { ("Stations", "PanoMainGo"), ("Stations On Keyplan", "PanoOnKeyPlanMainGo"), ("Planchers", "FloorMainGo"), ("Locaux", "RoomMainGo") })
                typeof(GlobalManager).GetProperty(property).SetValue(global, GameObject.Find("Data/" + root));
            global.DisplayManager.Initialize();
            // The window-title hook calls Windows (user32/Kernel32) when a project is read: no such window here.
            typeof(ProjectRoot).GetField(nameof(ProjectRoot.OnProjectRootCreated), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            global.ProjectReader = new ProjectReader(new DirectoryInfo(project));
            TourManager tour = global.TourManager;
            tour.EnableLocatorLoading(false); // the stations' images are read when a station is entered
            Assert.True(tour.IsReadyForInitialization());
            tour.Initialize();
            return global;
        }

        [Fact]
        public void TheTourIsBuiltFromTheProjectStructureWithOneStationPerLocator()
        {
            TourManager tour = StartTour();
            ScenarioTests.RunFramesUntil(() => GameObject.Find("ST01") != null);

            Assert.True(tour.InitProcess.Result);
            Assert.Equal("Level 1", Assert.Single(tour.ProjectPovRoot.GetAllPlanchers()).Name);
            var station = Assert.IsType<PanoramicPOV>(Assert.Single(tour.AllPointsOfInterest));
            Assert.Equal(new Vector3(4, 1.5f, 5), station.Position);
            var orb = GameObject.Find("ST01").GetComponent<EatablePovBehaviour>();
            Assert.Same(station, orb.Panoramic);
            Assert.Equal(station.Position, orb.transform.position);

            // Deleted (as the key plan's menu does), the station leaves the tour with its orb.
            tour.DeletePOI(station);
            Assert.Empty(tour.AllPointsOfInterest);
            ScenarioTests.RunFramesUntil(() => GameObject.Find("ST01") == null);
        }

        [Fact]
        public void AUserPoiIsShownWhenAddedAndGoesWhenDeleted()
        {
            TourManager tour = StartTour();
            var changes = new System.Collections.Generic.List<SessionManager.ActionType>();
            tour.OnPOIUpdate += (poi, action) => changes.Add(action);
            var poi = new UserDefinedPOI(new Vector3(1, 2, 3), Vector3.forward, 60);

            tour.AddPOI(poi);
            ScenarioTests.RunFramesUntil(() => poi.WorldRepresentation != null);
            Assert.Contains(poi, tour.AllPointsOfInterest);
            Assert.NotNull(poi.WorldRepresentation);
            Assert.Equal(new Vector3(1, 2, 3), poi.WorldRepresentation.transform.position);

            tour.DeletePOI(poi);
            EngineLoop.RunFrame();
            Assert.DoesNotContain(poi, tour.AllPointsOfInterest);
            Assert.Equal(new[] { SessionManager.ActionType.ADD, SessionManager.ActionType.REMOVE }, changes);
            Assert.True(poi.WorldRepresentation == null);
        }

        [Fact]
        public void PinchingAStationOrbEntersItsPanoramaAndWalkingAwayLeavesIt()
        {
            TourManager tour = StartTour();
            ScenarioTests.RunFramesUntil(() => GameObject.Find("ST01") != null);
            var orb = GameObject.Find("ST01").GetComponent<EatablePovBehaviour>();
            var changes = 0;
            tour.OnPOVChanged.AddListener(() => changes++);
            var hand = (VSHand)Script.VSPlayer.Instance.rightHand;
            hand.enabled = false; // its own tracking and rays are not the tour's
            hand.grabPinchAction.SetStatePowerwall(Valve.VR.SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrame();

            orb.SendMessage("HandHoverUpdate", hand);
            ScenarioTests.RunFramesUntil(() => RenderSettings.skybox.GetTexture("_FrontTex") != null);
            Assert.Equal(AppState.PossibleStates.PANORAMIC_VIEW_MODE, AppState.GetApplicationMode());
            Assert.Equal(1, changes);
            Assert.Equal(new Vector3(4, 1.5f, 5), Script.VSPlayer.Instance.hmdTransform.position);
            Assert.Equal("FRONT", RenderSettings.skybox.GetTexture("_FrontTex").name);

            // A step aside fades the panorama by how far it goes past 0.2; past 0.75, the tour leaves it for the point cloud.
            var fade = m_global.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.GetSetting<PovRenderPass>().alphaControl;
            Script.VSPlayer.Instance.Translate(new Vector3(0.475f, 0, 0), Space.World);
            tour.Update();
            Assert.Equal(0.5f, fade.value, 3);
            Assert.Equal(AppState.PossibleStates.PANORAMIC_VIEW_MODE, AppState.GetApplicationMode());
            Script.VSPlayer.Instance.Translate(new Vector3(0.5f, 0, 0), Space.World);
            tour.Update();
            Assert.Equal(AppState.PossibleStates.POINT_CLOUD_MODE, AppState.GetApplicationMode());
            Assert.Equal(2, changes);
            Assert.Equal(1f, fade.value);
        }

        [Fact]
        public void EnteringAStationAgainReleasesTheFacesItsLastEntryPutOnThePanoramasSky()
        {
            TourManager tour = StartTour();
            ScenarioTests.RunFramesUntil(() => GameObject.Find("ST01") != null);
            var orb = GameObject.Find("ST01").GetComponent<EatablePovBehaviour>();
            var hand = (VSHand)Script.VSPlayer.Instance.rightHand;
            hand.enabled = false;
            Texture front = null;
            // Each pinch enters the station; a step of 0.975 past it leaves it for the point cloud, which clears the sky.
            Texture EnterAndLeave()
            {
                hand.grabPinchAction.SetStatePowerwall(Valve.VR.SteamVR_Input_Sources.RightHand, false);
                EngineLoop.RunFrame();
                hand.grabPinchAction.SetStatePowerwall(Valve.VR.SteamVR_Input_Sources.RightHand, true);
                EngineLoop.RunFrame();
                orb.SendMessage("HandHoverUpdate", hand);
                ScenarioTests.RunFramesUntil(() => RenderSettings.skybox && RenderSettings.skybox.GetTexture("_FrontTex") != front);
                front = RenderSettings.skybox.GetTexture("_FrontTex");
                Script.VSPlayer.Instance.Translate(new Vector3(0.975f, 0, 0), Space.World);
                tour.Update();
                Assert.Equal(AppState.PossibleStates.POINT_CLOUD_MODE, AppState.GetApplicationMode());
                return front;
            }

            EnterAndLeave();
            Texture second = EnterAndLeave(); // on the shared panorama sky, as no sky is set any more
            EnterAndLeave();
            EngineLoop.RunFrame();
            Assert.True(second == null);
            Assert.True(front != null);
        }
    }
}
