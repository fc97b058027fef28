using System;
using System.IO;
using System.Reflection;
using Script.Pov.IO;
using Script;
using Script.General;
using Script.General.Managers;
using Script.POI;
using Script.IHM;
using Script.Interaction.SelectionSystem.Raycast;
using Valve.VR;
using Script.General.Project;
using Script.IHM.Plan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The key plan behind the licence gate: the project's floors drawn from their plan images and calibration pairs.</summary>
    public class KeyPlanTests : IDisposable
    {
        private readonly string m_project = Directory.CreateTempSubdirectory("keyplan-").FullName;

        public void Dispose() => Directory.Delete(m_project, true);

        /// <summary>
        /// A project of three floors, each with a 40x20 plan image whose calibration pairs put pixels
        /// (10, 10) and (30, 10) on the world points (2, 4) and (12, 4): half a unit a pixel; floor i
        /// stands at altitude 3 i.
        /// </summary>
        internal static void WriteFloors(string project)
        {
            string floors = "";
            for (int i = 0; i < 3; i++)
            {
                string folder = Directory.CreateDirectory(Path.Combine(project, "DATA", "STRUCTURE", "N" + i)).FullName;
                File.WriteAllBytes(Path.Combine(folder, "plan.png"), new Texture2D(40, 20).EncodeToPNG());
                floors += $"<SiteNode><name>Level {i}</name><path>N{i}</path><Map><planImageFile>plan.png</planImageFile><mapAltitudeRef>{3 * i}</mapAltitudeRef>" +
                          "<realCoordOne>2 4 0</realCoordOne><pixelCoordOne>10 10 0</pixelCoordOne>" +
                          "<realCoordTwo>12 4 0</realCoordTwo><pixelCoordTwo>30 10 0</pixelCoordTwo></Map></SiteNode>";
            }
            File.WriteAllText(Path.Combine(project, "DATA", "Site_Structure.xml"),
                $"<SiteStructure><origin>0 0 0</origin><path>STRUCTURE</path>{floors}</SiteStructure>");
            File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), "FileVersion::1\nROOMPATH::relative\n");
            File.WriteAllText(Path.Combine(project, "ViSu.vyp"), "<NorbeLor VYPversion=\"5\"><Project><name>Plans</name></Project></NorbeLor>");
        }

        /// <summary>The main scene with the project read: the tour manager builds the plans, the room manager finds them.</summary>
        internal static GlobalManager Start(string project)
        {
            EngineLoop.Reset();
            WriteFloors(project);
            GlobalManager global = MainScene.Build();
            EngineLoop.RunFrame();
            // The window-title hook calls Windows (user32/Kernel32) when a project is read: no such window here.
            typeof(ProjectRoot).GetField(nameof(ProjectRoot.OnProjectRootCreated), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            global.ProjectReader = new ProjectReader(new DirectoryInfo(project));
            global.TourManager.Initialize();
            global.RoomManager.Initialize();
            return global;
        }

        [Fact]
        public void TheFloorsAreDrawnFromTheirImagesAndCalibrationAndTheMiddleOneIsShown()
        {
            AnchorPlan plans = Start(m_project).RoomManager.m_anchorPlan;
            Assert.Equal(3, plans.NumberOfPlans);
            EngineLoop.RunFrame();

            GameObject shown = plans.DisplayedPlan;
            Assert.Equal("Level 1", shown.name);
            Assert.Equal(1, Array.FindAll(plans.GetComponentsInChildren<SpriteRenderer>(), r => r.gameObject.activeSelf).Length);
            Assert.Equal(new Vector3(2, -10, 4), shown.transform.position);
            Assert.Equal(Vector3.one * 0.5f, shown.transform.localScale);
            Assert.Equal(LayerMask.NameToLayer("Keyplan"), shown.layer);
            Sprite sprite = shown.GetComponent<SpriteRenderer>().sprite;
            Assert.Equal(new Vector2(40, 20), sprite.rect.size);
            // The pivot is the first calibration pixel, counted from the bottom of the image.
            Assert.Equal(new Vector2(0.25f, 0.5f), sprite.pivot / sprite.rect.size);
            Assert.Equal("Level 1", shown.GetComponent<PlanMetadata>().Floor.Name);
        }

        [Fact]
        public void ACalibrationTurnedInTheImageTurnsAndScalesThePlan()
        {
            // The second pixel lies 20 pixels up the image from the first, the world points 10 units along x.
            Vector4 result = AnchorPlan.TransformPlan(new Vector2(40, 20), new Vector4(0, 0, 0.5f, 1f), new Vector4(10, 0, 0.5f, 0f));
            Assert.Equal(0.5f, result.z, 4);
            Assert.Equal(90f, result.w, 3);
        }

        [Fact]
        public void NextAndPreviousPlanWrapAroundAndTheZoomButtonsMoveTheSliderAndCamera()
        {
            GlobalManager global = Start(m_project);
            KeyPlanCameraBehaviour camera = global.UserManager.KeyPlanCameraBehaviour;
            global.UserManager.OnKeyPlanCameraEnableOrDisable(true); // as a key plan screen does when it opens
            TextMeshPro Label(string name) => new GameObject(name).AddComponent<TextMeshPro>();
            TextMeshPro name = Label("name"), next = Label("next"), previous = Label("previous");
            var slider = new GameObject("zoom").AddComponent<Slider>();
            var keyPlan = Make<KeyPlanBehaviour>("Key plan", k =>
            {
                Set(k, "m_planName", name); Set(k, "m_nextPlanName", next); Set(k, "m_previousPlanName", previous);
                Set(k, "m_slider", slider); Set(k, "m_linearMapping", k.gameObject.AddComponent<LinearMapping>());
            });
            EngineLoop.RunFrames(2);
            Assert.Equal(("Level 1", "Level 0", "Level 2"), (name.text, previous.text, next.text));

            keyPlan.NextPlan();
            Assert.Equal(("Level 2", "Level 1", "Level 0"), (name.text, previous.text, next.text));
            keyPlan.NextPlan();
            Assert.Equal("Level 0", name.text);
            keyPlan.PreviousPlan();
            Assert.Equal("Level 2", name.text);
            Assert.Equal("Level 2", keyPlan.AnchorPlan.DisplayedPlan.name);

            // One camera step of 10 over its 10..50 range is a quarter of the slider.
            keyPlan.ZoomIn();
            Assert.Equal(0.25f, slider.value, 4);
            Assert.Equal(40f, camera.m_keyPlanCamera.orthographicSize, 3);
            keyPlan.ZoomOut();
            keyPlan.ZoomOut();
            Assert.Equal(0f, slider.value);
            Assert.Equal(50f, camera.m_keyPlanCamera.orthographicSize, 3);
        }

        [Fact]
        public void TheZoomSliderOfTheKeyPlanPanelZoomsTheScenesKeyPlanCamera()
        {
            EngineLoop.Reset();
            MainScene.Build().UserManager.OnKeyPlanCameraEnableOrDisable(true); // as the key plan's screen does when it opens
            EngineLoop.RunFrame();
            // The panel's slider (the panel is not in the main scene): its drive between its two ends, and its mapping.
            var zoom = Make<CYLARIA.Interaction.KeyplanSlideCameraFov>("Zoom slider", z =>
            {
                var drive = z.gameObject.AddComponent<VSLinearDrive>();
                drive.linearMapping = z.gameObject.AddComponent<LinearMapping>();
                drive.startPosition = new GameObject("Start").transform;
                drive.endPosition = new GameObject("End").transform;
                drive.endPosition.position = new Vector3(0, 1, 0);
                Set(z, "linearDrive", drive);
            });
            Camera keyPlan = GameObject.Find("KeyplanCamera").GetComponent<Camera>();
            Assert.Equal(130f, keyPlan.orthographicSize); // its default size, with no plan to fit

            zoom.UpdateSliderValue(0.5f, null); // as the drive's update, which the panel ties to it
            Assert.Equal(67.5f, keyPlan.orthographicSize, 3);
            Assert.Equal(new Vector3(0, 0.5f, 0), zoom.transform.position);
        }

        [Fact]
        public void AStationsMiniatureOnThePlanTeleportsThePlayerThereWhenClicked()
        {
            EngineLoop.Reset();
            MainScene.Build();
            EngineLoop.RunFrame();
            VSPlayer player = VSPlayer.Instance;
            Transform head = player.GetMainVrCamera().transform;
            head.localPosition = new Vector3(0.2f, 1.7f, 0f);
            Set(player, "m_vrMainCamera", head.GetComponent<Camera>());
            var miniature = Make<MiniaturePlanPovBehaviour>("Station miniature", m => m.gameObject.AddComponent<MeshRenderer>());
            miniature.node = new UserDefinedPOI(new Vector3(5f, 1.7f, 5f), Vector3.forward, 60f);
            try
            {
                miniature.OnRaycastHoverClick(default);
                Assert.True(Vector3.Distance(new Vector3(4.8f, 0f, 5f), player.transform.position) < 1e-4f); // the head lands on the station
                Assert.Equal(AppState.PossibleStates.POINT_CLOUD_MODE, AppState.GetApplicationMode());
            }
            finally
            {
                AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
            }
        }

        [Fact]
        public void APointPickedOnTheKeyPlanScreenOffersATeleportToItOnTheShownFloor()
        {
            GlobalManager global = Start(m_project); // the middle floor, at altitude 3, is shown
            EngineLoop.RunFrame();
            VSPlayer player = VSPlayer.Instance;
            Transform head = player.GetMainVrCamera().transform;
            head.localPosition = new Vector3(0f, 1.7f, 0f);
            // The key plan camera, on as the screen opens, looks straight down on the plan, 20 units across.
            KeyPlanCameraBehaviour planCamera = global.UserManager.KeyPlanCameraBehaviour;
            global.UserManager.OnKeyPlanCameraEnableOrDisable(true);
            planCamera.m_keyPlanCamera.aspect = 1f;
            planCamera.transform.SetPositionAndRotation(new Vector3(10f, 50f, 5f), Quaternion.Euler(90f, 0f, 0f));
            planCamera.m_keyPlanCamera.orthographicSize = 10f;
            // The ray hits the screen at three quarters across and a quarter up: the plan camera's
            // view there is the floor point (15, 0).
            UIKeyplanBehaviour screen = PickOnKeyPlanScreen(new Vector2(0.25f, -0.25f));

            SelectionSubMenuBehaviour menu = screen.MenuBehaviour;
            Assert.Equal("x : 15.00; y : 0.00; z : 4.70", menu.transform.Find("header").GetComponent<TextMeshProUGUI>().text);
            Button teleport = menu.transform.Find("buttons").GetComponentInChildren<Button>();
            Assert.Equal("Se téléporter", teleport.GetComponentInChildren<TextMeshProUGUI>().text);
            try
            {
                teleport.onClick.Invoke();
                // The eyes land on the point, at the floor's altitude plus the user's eye height.
                Assert.True(Vector3.Distance(new Vector3(15f, 4.7f, 0f), head.position) < 1e-3f);
                EngineLoop.RunFrame();
                Assert.True(screen.MenuBehaviour == null);
            }
            finally
            {
                AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
            }
        }

        /// <summary>
        /// A key plan tablet's screen (in the world, 1 x 1, showing the whole plan camera's view) picked with the
        /// right hand's pinch at the given point of its face, as its ray does (after a pinch that the screen's
        /// hiding cut short, when asked); returns it with its menu open.
        /// </summary>
        private static UIKeyplanBehaviour PickOnKeyPlanScreen(Vector2 point, bool hiddenDuringAPress = false)
        {
            var assets = new GameObject("Prefabs").transform;
            assets.gameObject.SetActive(false);
            var screen = Make<UIKeyplanBehaviour>("Key plan Screen", s =>
            {
                s.gameObject.AddComponent<MeshFilter>().mesh = new Mesh
                {
                    vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f) },
                    uv = new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one },
                    triangles = new[] { 0, 2, 1, 1, 2, 3 },
                };
                s.gameObject.AddComponent<BoxCollider>();
                Set(s, "m_useType", UIKeyplanBehaviour.UseType.World);
                Set(s, "m_tooltipCanvas", new GameObject("Tooltips").AddComponent<Canvas>());
                Set(s, "m_menuTooltipPrefab", ContextualMenuTests.MenuPrefab(assets).gameObject);
            });
            SteamVR_Action_Boolean pinch = InputManager.Instance.Grab;
            Hand hand = VSPlayer.Instance.rightHand;
            EngineLoop.RunFrame();
            var ray = new HandRaycastForUI.RaycastStruct
            {
                hand = hand,
                e = new PointerEventArgs { target = screen.transform, hitPoint = screen.transform.TransformPoint(point) },
            };
            if (hiddenDuringAPress)
            {
                pinch.SetStatePowerwall(hand.handType, true);
                EngineLoop.RunFrame();
                screen.OnRaycastHoverUpdate(ray);
                screen.gameObject.SetActive(false);
                pinch.SetStatePowerwall(hand.handType, false);
                EngineLoop.RunFrames(2);
                screen.gameObject.SetActive(true);
            }
            pinch.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrame();
            screen.OnRaycastHoverUpdate(ray);
            pinch.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
            return screen;
        }

        [Fact]
        public void AKeyPlanScreenHiddenDuringAPressTakesTheNextPickOnceShownAgain()
        {
            Start(m_project);
            EngineLoop.RunFrame();
            UIKeyplanBehaviour screen = PickOnKeyPlanScreen(Vector2.zero, hiddenDuringAPress: true);
            Assert.True(screen.MenuBehaviour != null);
        }

        [Fact]
        public void AKeyPlanTabletPickOnAPlanPointPutsTheUserAtThatPointsXAndZ()
        {
            GlobalManager global = Start(m_project); // the middle floor is shown, its plan 10 below the key plan's origin
            EngineLoop.RunFrame();
            global.UserManager.OnKeyPlanCameraEnableOrDisable(true); // the host's key plan camera, as it is posed there
            Vector2 shown = global.UserManager.KeyPlanCameraBehaviour.m_keyPlanCamera.WorldToViewportPoint(new Vector3(10f, -10f, -3f));
            UIKeyplanBehaviour screen = PickOnKeyPlanScreen(shown - new Vector2(0.5f, 0.5f)); // where it shows the plan point (10, -3)
            try
            {
                screen.MenuBehaviour.transform.Find("buttons").GetComponentInChildren<Button>().onClick.Invoke();
                Vector3 head = VSPlayer.Instance.GetMainVrCamera().transform.position;
                Assert.True(Vector2.Distance(new Vector2(10f, -3f), new Vector2(head.x, head.z)) < 1e-3f);
            }
            finally
            {
                AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
            }
        }
    }
}
