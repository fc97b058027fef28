/*
 * Drives the API panels and checks what they make: objects under the session's holder, entries in
 * the session's items, and messages read by a client connected over TCP. Panel<T> builds a panel
 * component, gives it named child parts wired into its private fields, and hooks its Create button
 * to the panel's create method. Press then clicks that button as a user would. Each test gets a
 * freshly built main scene. Dispose closes the API connection before the managers go and the empty
 * project folder is deleted.
 */
using System;
using System.IO;
using Script;
using Script.GalmeNoAPI;
using Script.General.Managers;
using Script.ViSuAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ViSuSerializing;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// The API objects made from their panels behind the licence gate: the main scene, its session
    /// started, and a panel whose create button is pressed as the user would.
    /// </summary>
    public class ApiPanelTests : IDisposable
    {
        /// <summary>
        /// The main scene built for this test; every manager the assertions read is reached through
        /// it.
        /// </summary>
        private readonly GlobalManager m_global;

        // Without a project the session is saved in a new empty project: each test starts with none and leaves none.
        private static readonly string s_emptyProject = Path.Combine(SessionManager.MyDocuments, "Visu", SessionManager.NEW_EMPTY_PROJECT_NAME);

        public ApiPanelTests()
        {
            // The loop is reset and any leftover empty project is deleted before the scene is
            // built, so initializing the session starts from nothing; one frame then runs before
            // any test acts.
            EngineLoop.Reset();
            if (Directory.Exists(s_emptyProject))
                Directory.Delete(s_emptyProject, true);
            m_global = MainScene.Build();
            m_global.SessionManager.Initialize();
            EngineLoop.RunFrame();
        }

        public void Dispose()
        {
            // A listener a test may have started is closed first, while the managers still exist.
            m_global.APIManager.CloseConnection();
            SessionLibraryTests.LeaveNoManagers();
            EngineLoop.Reset();
            SessionLibraryTests.DeleteSessionFolder(m_global, new DirectoryInfo(s_emptyProject)); // a save still running on a worker finishes first
        }

        /// <summary> A panel as its prefab holds it: its fields, and the create button calling the creation. </summary>
        private static T Panel<T>(string nameField, Action<T> fields, Func<T, Action> create) where T : Component
        {
            // The callback receives the new panel: its name field comes first, as a TMP_InputField
            // child called Name, then the panel's own fields.
            T panel = Make<T>(typeof(T).Name, p =>
            {
                Set(p, nameField, Field<TMP_InputField>("Name", p.transform));
                fields(p);
            });
            // Every Button named Create among the children, inactive ones included, calls
            // create(panel) at click time, so the listener always targets this panel; a panel with
            // no such Button gets no listener, and Press then fails on a null.
            foreach (Button button in panel.GetComponentsInChildren<Button>(true))
                if (button.name == "Create")
                    button.onClick.AddListener(() => create(panel)());
            return panel;
        }

        private static T Field<T>(string name, Transform parent) where T : Component
        {
            // A RectTransform from the start, parented without keeping its world position, as a UI
            // child is.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // Reuses a T the object already has, such as its RectTransform, instead of adding a
            // second one.
            T field = go.GetComponent<T>() ?? go.AddComponent<T>();
            if (field is TMP_InputField)
                go.AddComponent<VrInputfield>();
            // A Unity Slider ranges from 0 to 1 by default, which would clamp the tests' values,
            // such as 74.6 for a field of view or 2.74 for an intensity, to 1; a maximum of 180
            // leaves room for them.
            if (field is Slider slider)
                slider.maxValue = 180;
            return field;
        }

        /// <summary>
        /// Adds the description, the field-of-view slider with its value text, and the Create, Save
        /// and Cancel buttons, wired as m_cameraCreateButton and so on; CreateCamera is the create
        /// method.
        /// </summary>
        private static APICameraPanelBehaviour CameraPanel() => Panel<APICameraPanelBehaviour>("m_cameraName", p =>
        {
            Set(p, "m_cameraDescription", Field<TMP_InputField>("Description", p.transform));
            Set(p, "m_cameraSlider", Field<Slider>("Fov", p.transform));
            Set(p, "m_cameraSliderValue", Field<TextMeshProUGUI>("Fov value", p.transform));
            foreach (string button in new[] { "Create", "Save", "Cancel" })
                Set(p, $"m_camera{button}Button", Field<VRButton>(button, p.transform));
        }, p => p.CreateCamera);

        [Fact]
        public void InVrANewCameraLooksTheUsersWayLevel()
        {
            Set(VSPlayer.Instance, "m_currentCameraMode", 0); // the VR rig's camera mode
            Transform head = VSPlayer.Instance.hmdTransform;
            // Pitched down 30° and turned 90°, the head looks along (0.866, -0.5, 0); in VR the
            // camera drops the pitch and keeps the heading, so it looks along (1, 0, 0), compared
            // with a small float tolerance.
            head.rotation = Quaternion.Euler(30, 90, 0);

            Press(CameraPanel());

            APICamera camera = Assert.Single(m_global.APIManager.GetAllAPICameras());
            Assert.True(Vector3.Distance(Vector3.right, camera.transform.forward) < 1e-5f);
        }

        private static void Press(Component panel) =>
            Array.Find(panel.GetComponentsInChildren<Button>(true), b => b.name == "Create").onClick.Invoke();

        [Fact]
        public void TheCameraAndLightPanelsCreateTheirObjectInFrontOfTheUserInTheSession()
        {
            // Read once: the new objects must end up under this workspace's holder and in its
            // items.
            ApiWorkspace session = m_global.SessionManager.SessionApiWorkspace;
            Set(VSPlayer.Instance, "m_currentCameraMode", 1); // the desktop rig's camera mode
            Transform head = VSPlayer.Instance.hmdTransform;

            // The outside program, connected, hears of each object made.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // A free port is found by letting the system pick one for a listener that is stopped
            // at once, and that port is then handed to the APIManager.
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The client connects to this address, and each of its reads waits at most 5 s.
            m_global.APIManager.StartListener("127.0.0.1", port);
            using var client = new System.Net.Sockets.TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
            var reader = new BinaryReaderFromJava(client.GetStream());
            // Waits at most 200 × 5 ms, about one second, for the manager to see the client, and
            // stops sooner once it does.
            for (int i = 0; i < 200 && !m_global.APIManager.IsConnected; i++)
                System.Threading.Thread.Sleep(5);
            // Reads the next message and asserts its type; messages come in the order they were
            // sent, so the camera's message is read before the light's.
            T Heard<T>() where T : Message
            {
                Assert.True(Message.ReadNext(reader, out Message message));
                return Assert.IsType<T>(message);
            }

            // On the desktop the user looks down a little, to the right: the camera looks just the same way.
            head.rotation = Quaternion.Euler(30, 90, 0);
            var cameraPanel = CameraPanel();
            // The slider's 74.6 comes out as a whole 75 in the camera; the Name field is left
            // empty, so the camera takes the name Camera followed by its ID.
            cameraPanel.transform.Find("Fov").GetComponent<Slider>().value = 74.6f;
            cameraPanel.transform.Find("Description").GetComponent<TMP_InputField>().text = "Over the door";
            Press(cameraPanel);
            EngineLoop.RunFrame();

            APICamera camera = Assert.Single(m_global.APIManager.GetAllAPICameras());
            Assert.Same(session.ApiObjectHolder.transform, camera.transform.parent);
            // The desktop keeps the full head direction, pitch included, and places the camera one
            // unit in front of the head.
            Assert.Equal(head.position + head.forward, camera.transform.position);
            Assert.True(Vector3.Distance(head.forward, camera.transform.forward) < 1e-5f);
            Assert.Equal(75f, camera.Fov);
            Assert.Equal("Over the door", camera.Description);
            Assert.Equal($"Camera {camera.ID}", camera.name);
            Assert.True(session.ApiItems.ContainsKey(camera.Item));
            CreateCameraMessage heardCamera = Heard<CreateCameraMessage>();
            Assert.Equal((camera.ID, camera.name), (heardCamera.CameraCreatedId, heardCamera.CameraName));
            // The panel is back to a new camera's values.
            Assert.Equal(60f, cameraPanel.transform.Find("Fov").GetComponent<Slider>().value);

            // Only the name and intensity are set below, so the light's type, distance, angle and
            // colour checked later are the panel's own values, with its Point/Spot dropdown left
            // untouched.
            var lightPanel = Panel<APILightPanelBehaviour>("m_lightName", p =>
            {
                Set(p, "m_lightDescription", Field<TMP_InputField>("Description", p.transform));
                var type = Field<VrDropDown>("Type", p.transform);
                type.AddOptions(new System.Collections.Generic.List<string> { "Point", "Spot" });
                Set(p, "m_lightType", type);
                Set(p, "m_lightColorButton", Field<VRButton>("Colour", p.transform));
                Set(p, "m_colorSelector", Field<ColourSelectorBehaviour>("Colour selector", p.transform));
                foreach (string slider in new[] { "Intensity", "MaxDistance", "Angle" })
                {
                    Set(p, $"m_light{slider}Slider", Field<Slider>(slider, p.transform));
                    Set(p, $"m_light{slider}SliderValue", Field<TextMeshProUGUI>(slider + " value", p.transform));
                }
                Set(p, "m_lightAngleSliderGroup", Field<CanvasGroup>("Angle group", p.transform));
                Set(p, "m_lightAngleSliderCollider", Field<BoxCollider>("Angle collider", p.transform));
                foreach (string button in new[] { "Create", "Save", "Cancel" })
                    Set(p, $"m_light{button}Button", Field<VRButton>(button, p.transform));
            }, p => p.CreateLight);
            lightPanel.transform.Find("Name").GetComponent<TMP_InputField>().text = "Lamp";
            // 2.74 comes out as 2.5 in the light, on a half step.
            lightPanel.transform.Find("Intensity").GetComponent<Slider>().value = 2.74f;
            Press(lightPanel);
            EngineLoop.RunFrame();

            APILight light = Assert.Single(m_global.APIManager.GetAllAPILights());
            Assert.Equal("Lamp", light.name);
            Assert.Equal(LightType.Spot, light.LightType);
            Assert.Equal(2.5f, light.Intensity);
            Assert.Equal(10f, light.MaxDistance);
            Assert.Equal(30f, light.Fov);
            Assert.Equal(Color.white, light.Color);
            Assert.Same(session.ApiObjectHolder.transform, light.transform.parent);
            Assert.True(session.ApiItems.ContainsKey(light.Item));
            Assert.Equal(light.ID, Heard<CreateLightMessage>().LightCreatedId);

            // The client destroys the light: the session no longer holds it.
            new DestroyObjectMessage(light.ID).Write(new RvBinaryWriterToJava(client.GetStream()));
            // Frames run until the client has reply bytes waiting to be read.
            ApiTests.RunFramesUntil(m_global.APIManager, () => client.Available > 0);
            // The reply reports success, and the light's item is gone from the session.
            Assert.True(Heard<AnswerGeneralMessage>().Result);
            Assert.False(session.ApiItems.ContainsKey(light.Item));
        }

        [Fact]
        public void ALightsGizmoShowsAndHidesFromItsButtonsAndFollowsTheLightAVrHandCarries()
        {
            AvatarTests.PlayerRig(VSPlayer.Instance, true);
            m_global.APIManager.CreateLight(LightType.Point, "Lamp", "", 1, 30, 10, Color.white);
            EngineLoop.RunFrame();
            APILight light = Assert.Single(m_global.APIManager.GetAllAPILights());
            var controller = light.GetComponent<APIObjectController>();
            // The light's own buttons sit under its Canvas child.
            GameObject Button(string name) => light.transform.Find("Canvas/" + name).gameObject;

            Button("btnShowGizmo").GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            // Showing makes a gizmo at the light's position and hides the show button.
            Assert.True(controller.Gizmo && controller.Gizmo.transform.position == light.transform.position);
            Assert.False(Button("btnShowGizmo").activeSelf);

            // Gripped by the right hand, the light goes with it, its gizmo too.
            Valve.VR.InteractionSystem.Hand hand = VSPlayer.Instance.rightHand;
            // The hand is put on the light, and ten frames run before the grip.
            hand.transform.position = light.transform.position;
            EngineLoop.RunFrames(10);
            GrabTests.Grip(hand, true);
            Assert.True(hand.ObjectIsAttached(light.gameObject));
            // Moved half a unit along x while gripped, with two frames run before the release.
            hand.transform.position += new Vector3(0.5f, 0, 0);
            EngineLoop.RunFrames(2);
            GrabTests.Grip(hand, false);
            // The light ends at the hand's position, and the gizmo follows the light.
            Assert.True(controller.Gizmo.transform.position == light.transform.position && light.transform.position == hand.transform.position);

            Button("btnHideGizmo").GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            // Once hidden, the gizmo tests false (null or destroyed), and the show button is back.
            Assert.False(controller.Gizmo);
            Assert.True(Button("btnShowGizmo").activeSelf);
        }

        [Fact]
        public void ALightSavedWithItsMiniatureIconIsShownWithItWhenItsSessionIsReadAgain()
        {
            // Read back with no frame run: the light exists as soon as CreateLight returns.
            m_global.APIManager.CreateLight(LightType.Point, "Lamp", "", 1, 30, 10, Color.white);
            APILight light = Assert.Single(m_global.APIManager.GetAllAPILights());
            light.SetMiniature(true);
            var saved = new MemoryStream();
            light.Item.writeBinary(new RvBinaryWriterToJava(saved), "v1.3", VSImportMSZ.FORMAT_COMPLETE); // as the session is saved
            // Destroy takes effect at the end of the frame, so one frame runs to remove the first
            // light before the read copy is shown.
            UnityEngine.Object.Destroy(light.gameObject);
            EngineLoop.RunFrame();

            // Read again as at the next start, and shown: the light, which the next save reads, has the icon.
            var read = (RvDELightItem)RvDEItemHelper.createItemInstanceBinary_rv3d(new BinaryReaderFromJava(saved.ToArray()), "v1.3", VSImportMSZ.FORMAT_COMPLETE);
            m_global.SessionManager.SessionApiWorkspace.Display(read);
            // The item's game object is awaited over frames after Display.
            ScenarioTests.RunFramesUntil(() => read.GetGameObject());
            Assert.True(read.GetGameObject().GetComponent<APILight>().IsMiniatureIcon);
        }

        [Fact]
        public void TheSoundPanelCreatesASourcePlayingACopyOfTheImportedSoundChosen()
        {
            // A sound imported into the session's documents, as the import menu lists it.
            string imported = Path.Combine(m_global.SessionManager.GetImportedDocumentsFolder(), "alarm.wav");
            // Only the file's existence and name are checked; its bytes are 44 zeros.
            File.WriteAllBytes(imported, new byte[44]);
            FileLoaderManager.Instance.ImportedSoundPath.Add(imported);

            var panel = Panel<SoundEditionMenu>("m_nameInput", p =>
            {
                Set(p, "m_descriptionInput", Field<TMP_InputField>("Description", p.transform));
                Set(p, "m_defaultSoundDropdown", Field<VrDropDown>("Sound", p.transform));
                // Fields are wired as m_importButton and so on, while the GameObjects get the name
                // capitalized, e.g. Create, the name Panel<T> and Press look for.
                foreach (string button in new[] { "import", "playSound", "stopSound", "create", "save", "cancel" })
                    Set(p, $"m_{button}Button", Field<VRButton>(char.ToUpper(button[0]) + button.Substring(1), p.transform));
                foreach (string slider in new[] { "volume", "maxDistance" })
                {
                    Set(p, $"m_{slider}Slider", Field<Slider>(slider, p.transform));
                    Set(p, $"m_{slider}Text", Field<TextMeshProUGUI>(slider + " value", p.transform));
                }
                foreach (string toggle in new[] { "loop", "spatial", "playOnStart" })
                    Set(p, $"m_{toggle}Toggle", Field<Toggle>(toggle, p.transform));
                Set(p, "m_audioSource", Field<AudioSource>("Preview", p.transform));
                // The form to hide is a bare GameObject outside the panel.
                Set(p, "m_uiToHide", new GameObject("Form"));
            }, p => p.CreateSource);
            var sound = panel.transform.Find("Sound").GetComponent<VrDropDown>();
            // A default entry comes first, then each imported sound by file name, so index 0
            // chooses no sound.
            Assert.Equal(new[] { "Default : N/A", "alarm.wav" }, sound.options.ConvertAll(o => o.text));
            // Without a sound chosen the source is refused.
            Press(panel);
            // Checked at once: the refused press makes nothing.
            Assert.Empty(m_global.APIManager.GetAllAPIAudioSources());

            // Only the sound and the loop are set; every other value stays the panel's own.
            sound.value = 1;
            panel.transform.Find("loop").GetComponent<Toggle>().isOn = true;
            Press(panel);
            EngineLoop.RunFrame();

            AudioSourceObjectBehaviour source = Assert.Single(m_global.APIManager.GetAllAPIAudioSources());
            Assert.Equal($"AudioSource {source.ID}", source.ObjectName);
            // Spatial on, play-on-start off, volume 100 and max distance 50 all come from the
            // panel, since the test sets only the loop.
            Assert.True(source.IsLooping && source.Is3D && !source.PlayOnStart);
            Assert.Equal(100f, source.Volume);
            Assert.Equal(50f, source.MaxDistance);
            // The source plays its own copy, kept with the session's internal documents.
            Assert.NotEqual(imported, source.DefaultAudioGlobalPath);
            Assert.Equal("alarm.wav", Path.GetFileName(source.DefaultAudioGlobalPath));
            Assert.True(File.Exists(source.DefaultAudioGlobalPath));
            Assert.True(m_global.SessionManager.SessionApiWorkspace.ApiItems.ContainsKey(source.Item));
            // Destroyed as the client's DestroyObject message does: its copy goes with it.
            string copy = source.DefaultAudioGlobalPath;
            // DestroyObject returns true here, and the copied file goes with the source.
            Assert.True(m_global.APIManager.DestroyObject(source.ID));
            Assert.False(File.Exists(copy));
        }
    }
}
