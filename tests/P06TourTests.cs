using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Script.General.Managers;
using Script.General.Project;
using Script.POI;
using Script.Pov.IO;
using Script.Pov;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The panoramic tour: built from the project's structure, its user POIs, and entering a station.</summary>
    public class P06TourTests : IDisposable
    {
        private readonly string m_project = Path.Combine(Path.GetTempPath(), "p06-tour-" + Guid.NewGuid());
        private GlobalManager m_global;

        public void Dispose()
        {
            if (m_global) UnityEngine.Object.DestroyImmediate(m_global.gameObject);
            Directory.Delete(m_project, true);
        }

        /// <summary>The main scene on a project of one floor and one station, its tour initialised as the light pass does.</summary>
        private TourManager StartTour()
        {
            EngineLoop.Reset();
            Directory.CreateDirectory(Path.Combine(m_project, "DATA"));
            File.WriteAllText(Path.Combine(m_project, "DATA", "project.conf"), "");
            File.WriteAllText(Path.Combine(m_project, "DATA", "Site_Structure.xml"),
                "<SiteStructure><origin>0 0 0</origin><path>STRUCTURE</path>" +
                "<SiteNode><name>Level 1</name><path>N1</path><locator>ST01/ST01.loc</locator>" +
                "<Map><planImageFile>plan.png</planImageFile><realCoordOne>1 1 0</realCoordOne><pixelCoordOne>10 10 0</pixelCoordOne>" +
                "<realCoordTwo>20 10 0</realCoordTwo><pixelCoordTwo>200 100 0</pixelCoordTwo></Map></SiteNode></SiteStructure>");
            string station = Directory.CreateDirectory(Path.Combine(m_project, "DATA", "STRUCTURE", "N1", "ST01")).FullName;
            File.WriteAllText(Path.Combine(station, "ST01.loc"), "NAME::ST01\nSCANNER POSITION::4 5 1.5\nEND\n");
            File.WriteAllBytes(Path.Combine(m_project, "DATA", "STRUCTURE", "N1", "plan.png"), new Texture2D(256, 128).EncodeToPNG());
            // The scene's parts the tour reads: the sky, the key plan's floors, the stations' root and the player.
            RenderSettings.skybox = new Material(Shader.Find("Skybox/Procedural"));
            var plans = new GameObject("Plans").AddComponent<Script.IHM.Plan.AnchorPlan>();
            plans.transform.SetParent(new GameObject("Environment").transform, false);
            plans.transform.parent.SetParent(new GameObject("PrefabsFromEltefenWithAvatarsNewHome").transform, false);
            var data = new GameObject("Data");
            m_global = new GameObject("GlobalManager").AddComponent<GlobalManager>();
            var head = new GameObject("Head").AddComponent<Camera>();
            P03EquipmentTests.Make<Script.VSPlayer>("Player", p => P03EquipmentTests.Set(p, "m_vrMainCamera", head));
            // The data roots that Awake finds past the licence gate.
            foreach (var (root, property) in new[] { ("Stations", "PanoMainGo"), ("Stations On Keyplan", "PanoOnKeyPlanMainGo"), ("Planchers", "FloorMainGo"), ("Locaux", "RoomMainGo") })
            {
                var go = new GameObject(root);
                go.transform.SetParent(data.transform, false);
                typeof(GlobalManager).GetProperty(property).SetValue(m_global, go);
            }
            var prefabs = new GameObject("Assets");
            prefabs.SetActive(false);
            // The scene's resources asset, its prefabs blank placeholders as the host lays them out.
            var resources = typeof(MainScene).GetMethod("WithPlaceholders", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(typeof(GlobalResources)).Invoke(null, new object[] { ScriptableObject.CreateInstance<GlobalResources>() });
            ((GlobalResources)resources).POISpherePrefab = P03EquipmentTests.Make<POIBehaviour>("POI sphere", p => p.gameObject.AddComponent<PoVSelectionWithHand>(), prefabs.transform);
            P03EquipmentTests.Set(m_global, "Resources", resources);
            m_global.DisplayManager.Initialize();
            m_global.ProjectReader = new ProjectReader(new DirectoryInfo(m_project));
            TourManager tour = m_global.TourManager;
            // The station orb the scene gives the tour: its sphere, its name label and its hand selection.
            tour.m_prefabTextureSphereUHD = P03EquipmentTests.Make<EatablePovBehaviour>("Station orb", orb =>
            {
                orb.gameObject.AddComponent<Rigidbody>();
                orb.gameObject.AddComponent<PoVSelectionWithHand>();
                P03EquipmentTests.Set(orb, "m_panoName", P03EquipmentTests.Make<TMPro.TextMeshProUGUI>("Name", null, orb.transform));
            }, prefabs.transform);
            tour.EnableLocatorLoading(false); // the stations' images are read when a station is entered
            Assert.True(tour.IsReadyForInitialization());
            tour.Initialize();
            return tour;
        }

        /// <summary>Frames, while the display manager loads on the thread pool what the frames then show.</summary>
        private static void RunFramesUntil(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                System.Threading.Thread.Sleep(5);
                EngineLoop.RunFrame();
            }
            Assert.True(done());
        }

        [Fact]
        public void TheTourIsBuiltFromTheProjectStructureWithOneStationPerLocator()
        {
            TourManager tour = StartTour();
            RunFramesUntil(() => GameObject.Find("ST01") != null);

            Assert.True(tour.Initialized);
            Assert.Equal("Level 1", Assert.Single(tour.ProjectPovRoot.GetAllPlanchers()).Name);
            var station = Assert.IsType<PanoramicPOV>(Assert.Single(tour.AllPointsOfInterest));
            Assert.Equal(new Vector3(4, 1.5f, 5), station.Position);
            var orb = GameObject.Find("ST01").GetComponent<EatablePovBehaviour>();
            Assert.Same(station, orb.Panoramic);
            Assert.Equal(station.Position, orb.transform.position);
        }

        [Fact]
        public void AUserPoiIsShownWhenAddedAndGoesWhenDeleted()
        {
            TourManager tour = StartTour();
            var changes = new System.Collections.Generic.List<SessionManager.ActionType>();
            tour.OnPOIUpdate += (poi, action) => changes.Add(action);
            var poi = new UserDefinedPOI(new Vector3(1, 2, 3), Vector3.forward, 60);

            tour.AddPOI(poi);
            RunFramesUntil(() => poi.WorldRepresentation != null);
            Assert.Contains(poi, tour.AllPointsOfInterest);
            Assert.NotNull(poi.WorldRepresentation);
            Assert.Equal(new Vector3(1, 2, 3), poi.WorldRepresentation.transform.position);

            tour.DeletePOI(poi);
            EngineLoop.RunFrame();
            Assert.DoesNotContain(poi, tour.AllPointsOfInterest);
            Assert.Equal(new[] { SessionManager.ActionType.ADD, SessionManager.ActionType.REMOVE }, changes);
            Assert.True(poi.WorldRepresentation == null);
        }
    }
}
