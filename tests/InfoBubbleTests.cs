using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Script.IHM;
using Script.Network.Voice;
using Nova;
using Script;
using Script.General.Managers;
using Script.IHM.Desktop.Toolbar;
using Script.Licensing.Cryptlex;
using Script.Interaction.UI;
using Script.Tools.InfobulleNova;
using Script._3DModelDisplay.VsImportItem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Valve.VR;
using Xunit;
using static Tests.EquipmentTests;
using static Tests.ModelExchangeTests;

namespace Tests
{
    /// <summary>The info bubble of a 3D model, on the desktop: a click on the model that the desktop hand hovers under the mouse
    /// opens it (in VR, a grip of the hand at it), behind the licence gate.</summary>
    public class InfoBubbleTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "bubble-" + Guid.NewGuid());
        private GlobalManager m_program;

        public InfoBubbleTests() => Directory.CreateDirectory(m_folder);

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
            if (m_program != null) SessionLibraryTests.DeleteSessionFolder(m_program, m_program.SessionManager.GetCurrentDE());
            SessionLibraryTests.LeaveNoManagers();
        }

        /// <summary>The prefabs, under an inactive holder as assets that never wake.</summary>
        internal static Transform Assets
        {
            get
            {
                if (s_assets) return s_assets;
                var assets = new GameObject("Assets");
                assets.SetActive(false);
                return s_assets = assets.transform;
            }
        }

        private static Transform s_assets;

        /// <summary>The main scene, its player started on desktop (or in VR) and standing at the origin.</summary>
        internal static void Scene(bool vr = false)
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            MainScene.Build();
            AvatarTests.PlayerRig(VSPlayer.Instance, vr);
        }

        /// <summary>A model as the import places it: a box on the models' layer.</summary>
        internal static Model3DInfo Model(string name, Vector3 position)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(BoxCollider));
            Renderer(go, Color.grey);
            go.layer = LayerMask.NameToLayer("3D_Models_World");
            go.transform.position = position;
            return go.AddComponent<Model3DInfo>();
        }

        private static readonly FieldInfo s_notifications = typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>The notification manager, as the start makes it, and the queue of its temporary (or lasting) notices.</summary>
        internal static Queue<NotificationBehaviour.NotificationStruct> Notifications(bool temporary = true)
        {
            var manager = new NotificationManager(false, null);
            s_notifications.SetValue(null, manager);
            return (Queue<NotificationBehaviour.NotificationStruct>)typeof(NotificationManager)
                .GetField(temporary ? "m_pileOfTemporaryNotification" : "m_pileOfNotification", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        }

        internal static void NotificationsOff() => s_notifications.SetValue(null, null);

        /// <summary>A model imported into the session from the library, the player started on desktop (or in VR) 5 m before it.</summary>
        private Model3DInfo AnImportedModel(bool vr = false)
        {
            GlobalManager program = m_program = StartWithTablet();
            AvatarTests.PlayerRig(VSPlayer.Instance, vr);
            program.Library3dManager.AddToGestionImportedModels(BoxModel(m_folder, "pump", "Material|=Steel"), "Pump", TypeImportTo.Scene, null);
            VsImportItem pump = program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(program, () => pump.IsModelCreated());
            VSPlayer.Instance.transform.position = new Vector3(0, 0, -5); // the start parks the player away until a project is loaded
            return pump.Holder.GetComponentInChildren<Model3DInfo>();
        }

        /// <summary>A model imported, and the mouse moved over it: the desktop hand follows the mouse onto it and hovers it.</summary>
        private Model3DInfo MouseOnAnImportedModel()
        {
            Model3DInfo box = AnImportedModel();
            Input.mousePosition = VSPlayer.Instance.GetCurrentDesktopCamera().WorldToScreenPoint(box.transform.position);
            EngineLoop.RunFrames(10); // the hover is looked for every tenth of a second
            return box;
        }

        /// <summary>The left button pressed, held the given time while the mouse moves, and released.</summary>
        private static void Click(float held = 1f / 60f, float moved = 0f)
        {
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.RunFrame();
            Input.mousePosition += new Vector3(moved, 0, 0);
            Input.SetKey(KeyCode.Mouse0, false);
            EngineLoop.RunFrame(held);
            EngineLoop.RunFrames(2);
        }

        /// <summary>The texts of the rows in one of the bubble's lists.</summary>
        private static string[] Rows(Tooltip3D bubble, string content) =>
            ((Transform)typeof(Tooltip3D).GetField(content, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bubble))
            .GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

        [Fact]
        public void AClickOnTheModelUnderTheMouseOpensItsBubbleWithItsNameAndRows()
        {
            var box = MouseOnAnImportedModel();
            Click();

            var bubble = Object.FindObjectOfType<Tooltip3D>();
            Assert.NotNull(bubble);
            Assert.EndsWith(">\npump box", bubble.GetName());
            // Its body lists the model's information and its attribute (once the selection's list is made).
            Frames(m_program, () => Rows(bubble, "m_standardAttributeContent").Contains("<color=\"grey\"><i>Steel</i></color>"));
            Assert.Contains("<color=\"grey\"><b>Material</b></color>", Rows(bubble, "m_standardAttributeContent"));
            Assert.Contains("<color=\"grey\"><b>API ID</b></color>", Rows(bubble, "m_standardInformationContent"));

            // The stand-in licence has no Gestion3DModels flag: hiding the model is refused with its notification.
            var pile = Notifications();
            typeof(LaunchingBehaviour).GetProperty("InitialLoadingEnded").SetValue(null, true);
            var hide = bubble.GetComponentsInChildren<CustomButtonBoolean>().Single(b => b.name == "m_hideOrShowButton");
            hide.SetState(true); // the click flips the button before its handler runs
            bubble.SwitchVisibilityMode();
            Assert.False(hide.State);
            Assert.True(box.Renderer.enabled);
            Assert.Equal(LocalizationUtil.GetLocalizedString("Infobulle Nova", "NoGestion3DModelsLicense"), pile.Single().Text);
            typeof(LaunchingBehaviour).GetProperty("InitialLoadingEnded").SetValue(null, false);

            // Its info-actions button opens the tool bar's info-action tiles, which the licence leaves closed.
            pile.Clear();
            bubble.OpenInfoActionsTablet();
            Assert.Equal(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), pile.Single().Text);
            Assert.False(VSPlayer.Instance.GetDesktopToolbar().GetToolbarElementByName("InfoActions").m_toolGameObject.GetComponent<DesktopToolBarCell>().m_instanceOfCell.activeSelf);
        }

        [Fact]
        public void TheBubblesInfoActionsButtonShowsItsPreviewOnTheVrTabletAndLeavesTheRefusedDesktopTabletWithoutAnError()
        {
            MouseOnAnImportedModel();
            Click();
            var bubble = Object.FindObjectOfType<Tooltip3D>();
            // On the desktop the licence refuses the tool bar's tablet; the bubble's coroutine hands the closed tablet its
            // bubble all the same, through its camera.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { bubble.OpenInfoActionsTablet(); EngineLoop.RunFrames(2); }
            finally { Console.SetOut(console); }
            Assert.DoesNotContain("ForceVignetteVisualizationAfterOneFrame", log.ToString());

            // In VR the button spawns the bubble's tablet, open on its actions page with the preview that its camera films
            // over the bubble.
            AvatarTests.PlayerRig(VSPlayer.Instance, true);
            bubble.OpenInfoActionsTablet();
            EngineLoop.RunFrames(2);
            var menu = VSPlayer.Instance.GetComponentInChildren<Script.InfoActions.InfoActionsMenu>();
            Assert.True(menu.GetMenuPanel(Script.InfoActions.InfoActionsMenu.Sublets.Actions).activeSelf);
            Assert.False(menu.GetMenuPanel(Script.InfoActions.InfoActionsMenu.Sublets.Gestion).activeSelf);
            Texture preview = menu.GetComponentInChildren<RawImage>().texture;
            Assert.NotNull(preview);
            Assert.Contains(bubble.GetComponentsInChildren<Camera>(), camera => camera.targetTexture == preview);
        }

        [Fact]
        public void InTheHoverModeTheModelUnderTheMouseShowsItsNamedLabelWhichAClickTurnsIntoItsBubble()
        {
            MouseOnAnImportedModel();
            m_program.UserManager.CurrentInteractionMode = UserManager.InteractionMode.Hover; // as the tool bar's mode button sets it
            EngineLoop.RunFrame();
            var label = Object.FindObjectOfType<Tooltip3DSurvol>();
            Assert.EndsWith(">\npump box", label.GetName());

            Click();
            Assert.False(label);
            Assert.Single(Object.FindObjectsOfType<Tooltip3D>());
        }

        [Fact]
        public void AClickOnAModelImportedOnTheKeyPlansFloorWhileStandingOnThatFloorOpensItsBubble()
        {
            // A project whose premises put the floor Level 1 (shown on the key plan) round the user, in its box.
            GlobalManager program = m_program = PremisesRoomTests.StartWithAnOffice(m_folder);
            program.EventAppInitialized.Invoke();
            program.Manager3D.Initialize();
            program.PhotonNetworkManager.Initialize();
            program.VignetteGestionManager.Initialize();
            AvatarTests.PlayerRig(VSPlayer.Instance, false);
            VSPlayer.Instance.transform.position = new Vector3(0, 0, -5);
            Assert.True(program.RoomManager.RealFloorList.Single().Box.bounds.Contains(VSPlayer.Instance.GetCurrentDesktopCamera().transform.position));

            // A model imported on it goes on the key plan with its floor.
            program.Library3dManager.AddToGestionImportedModels(BoxModel(m_folder, "valve"), "Valve", TypeImportTo.Scene, null);
            VsImportItem valve = program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(program, () => valve.IsModelCreated());
            Model3DInfo box = valve.Holder.GetComponentInChildren<Model3DInfo>();
            Assert.Equal(LayerMask.NameToLayer("3D_Models_Keyplan"), box.gameObject.layer);
            Input.mousePosition = VSPlayer.Instance.GetCurrentDesktopCamera().WorldToScreenPoint(box.transform.position);
            EngineLoop.RunFrames(10);
            Click();
            Assert.EndsWith(">\nvalve box", Object.FindObjectOfType<Tooltip3D>()?.GetName());
        }

        [Fact]
        public void InVrAHandWhoseControllerConnectedShowsTheLabelOfTheModelAtItsFingerTipAndAGripOpensItsBubbleAsTheLeftHandsDoesWhileTheRightHoversNothing()
        {
            Model3DInfo box = AnImportedModel(vr: true);
            m_program.UserManager.CurrentInteractionMode = UserManager.InteractionMode.Hover; // the label shows in the hover mode
            var hand = VSPlayer.Instance.rightHand;
            hand.trackedObject.poseAction[hand.handType].deviceIsConnected = true; // its controller connects
            hand.transform.position = box.transform.position;
            EngineLoop.RunFrames(10); // the hover is looked for every tenth of a second
            Assert.EndsWith(">\npump box", Object.FindObjectOfType<Tooltip3DSurvol>()?.GetName());

            foreach (bool pressed in new[] { true, false })
            {
                InputManager.Instance.GrabGrip.SetStatePowerwall(hand.handType, pressed);
                EngineLoop.RunFrames(2);
            }
            var first = Object.FindObjectOfType<Tooltip3D>();
            Assert.EndsWith(">\npump box", first?.GetName());

            // The right hand moves off the model and hovers nothing; the left hand, at the model, opens a new bubble with its grip.
            hand.transform.position = box.transform.position + new Vector3(0, 5, 0);
            hand = VSPlayer.Instance.leftHand;
            hand.trackedObject.poseAction[hand.handType].deviceIsConnected = true;
            hand.transform.position = box.transform.position;
            EngineLoop.RunFrames(10);
            foreach (bool pressed in new[] { true, false })
            {
                InputManager.Instance.GrabGrip.SetStatePowerwall(hand.handType, pressed);
                EngineLoop.RunFrames(2);
            }
            Assert.NotSame(first, Assert.Single(Object.FindObjectsOfType<Tooltip3D>()));
        }

        [Fact]
        public void AClickOnAnEnvelopeUnderTheMouseOpensItsSegmentationBubble()
        {
            m_program = StartWithTablet();
            AvatarTests.PlayerRig(VSPlayer.Instance, false);
            EngineLoop.RunFrame();
            // A cube made on the host's segmentation tablet, 3 m before the desktop camera; the tablet closed and the mouse moved over the cube.
            var envelope = SegmentationTests.CreateOnTheTablet("cube");
            VSPlayer.Instance.GetDesktopToolbar().GetToolbarElementByName("Segmentation").m_toolGameObject.GetComponent<DesktopToolBarCell>().DeactivateToolInstance();
            Input.mousePosition = VSPlayer.Instance.GetCurrentDesktopCamera().WorldToScreenPoint(envelope.transform.position);
            EngineLoop.RunFrames(10);
            Click();

            var bubble = Object.FindObjectOfType<SegmentationTooltip3D>();
            Assert.NotNull(bubble);
            Assert.Same(envelope, bubble.SegmentationItem);
            Assert.EndsWith("Cube0", bubble.GetName());
        }

        [Fact]
        public void AClickOnAModelInsideTheDisplayedPointCloudOpensItsBubble()
        {
            Model3DInfo box = AnImportedModel();
            // The project's point cloud (a root and eight parts), loaded and shown as behind the gate, seen by the desktop camera.
            string project = Path.Combine(m_folder, "project");
            OctreeFolder.WriteEightChildren(Path.Combine(project, "DATA", "Nuage de points"));
            File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), "");
            m_program.ProjectReader = new Script.General.Project.ProjectReader(new DirectoryInfo(project));
            Script.General.AppState.SetApplicationMode(Script.General.AppState.PossibleStates.POINT_CLOUD_MODE);
            PointCloudManager cloud = m_program.PointcloudManager;
            cloud.Run();
            try
            {
                cloud.Initialize();
                Camera camera = VSPlayer.Instance.GetCurrentDesktopCamera();
                BoxCollider node = null;
                for (int frame = 0; frame < 1000 && !node; frame++, System.Threading.Thread.Sleep(5))
                {
                    cloud.Update();
                    EngineLoop.RunFrame();
                    node = Object.FindObjectsOfType<Script.PointCloudDisplay.VSOctreeNodeBehaviour>().Where(shown => shown.gameObject.layer == LayerMask.NameToLayer("Octree Displayed"))
                        .Select(shown => shown.Collider).FirstOrDefault(collider => !collider.bounds.Contains(camera.transform.position));
                }
                // The model stands inside a displayed node's box: the mouse over it, the desktop hand hovers it through the box.
                box.transform.position = node.bounds.center;
                Input.mousePosition = camera.WorldToScreenPoint(box.transform.position);
                EngineLoop.RunFrames(10);
                Click();
                Assert.EndsWith(">\npump box", Object.FindObjectOfType<Tooltip3D>()?.GetName());
            }
            finally
            {
                cloud.Quit();
            }
        }

        [Fact]
        public void ADesktopClickAcrossTheWhiteRoomsAreaOpensTheModelsBubble()
        {
            Model3DInfo box = AnImportedModel();
            // The user in the white room (where the start puts them), a step back from its area, looks down at the model beyond it, across it.
            Camera camera = VSPlayer.Instance.GetCurrentDesktopCamera();
            Vector3 area = GameObject.Find("White room area").transform.position;
            VSPlayer.Instance.transform.position = area + new Vector3(0, 0, -2);
            box.transform.position = area + new Vector3(0, -1, 2.5f);
            camera.transform.LookAt(box.transform.position);
            Input.mousePosition = camera.WorldToScreenPoint(box.transform.position);
            EngineLoop.RunFrames(10);
            Click();
            Assert.EndsWith(">\npump box", Object.FindObjectOfType<Tooltip3D>()?.GetName());
        }

        [Fact]
        public void ALongPressADragOrTheToolbarUnderTheMouseOpenNoBubbleAndASecondClickReplacesTheFirst()
        {
            MouseOnAnImportedModel();
            Click(held: 0.3f);
            Click(moved: 20f);
            VSPlayer.Instance.GetDesktopToolbar().IsHovering = true;
            EngineLoop.RunFrames(10);
            Click();
            Assert.Null(Object.FindObjectOfType<Tooltip3D>());

            VSPlayer.Instance.GetDesktopToolbar().IsHovering = false;
            EngineLoop.RunFrames(10);
            Click();
            var first = Object.FindObjectOfType<Tooltip3D>();
            Assert.NotNull(first);
            Click();
            Tooltip3D second = Assert.Single(Object.FindObjectsOfType<Tooltip3D>());
            Assert.NotSame(first, second);
        }
    }
}
