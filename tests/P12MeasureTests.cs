using Script;
using Script.General.Managers;
using Script.Network.Voice;
using Script.Tools.Measures;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using AXIS = MeasureCreationBehaviour.AXIS;

namespace Tests
{
    /// <summary>The measuring tool's X/Y/Z constraints, on the desktop: at most two axes at once, each shown on its toggle.</summary>
    public class P12MeasureTests
    {
        [Fact]
        public void AThirdConstraintIsRefusedAndItsToggleStaysOff()
        {
            P12InfoBubbleTests.Scene();
            var measure = P13ToolBoxTests.OpenTool<MeasureCreationBehaviour>("Mesureur");
            Toggle Toggle(string axis) => measure.transform.Find("toggle" + axis).GetComponent<Toggle>();
            Toggle x = Toggle("X"), y = Toggle("Y"), z = Toggle("Z");
            var notifications = typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic);
            var manager = new NotificationManager(false, null);
            notifications.SetValue(null, manager);
            var pile = (Queue<NotificationBehaviour.NotificationStruct>)typeof(NotificationManager).GetField("m_pileOfNotification", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            AXIS seen = AXIS.Default;
            measure.OnConstraintsChange += a => seen = a;

            measure.SetConstraintX();
            MeasureCreationBehaviour.SetConstraints(true, AXIS.Y, measure);
            Assert.Equal(AXIS.X | AXIS.Y, seen);
            Assert.True(x.isOn && y.isOn);

            measure.SetConstraints(true, AXIS.Z);
            Assert.False(z.isOn);
            Assert.Equal("La contrainte Z ne peut pas être activée.", pile.Single().Text);
            Assert.Equal(AXIS.X | AXIS.Y, seen);

            measure.SetConstraints(false, AXIS.X);
            measure.SetConstraints(true, AXIS.Z);
            Assert.Equal(AXIS.Y | AXIS.Z, seen);
            Assert.True(z.isOn && !x.isOn);
            notifications.SetValue(null, null);
        }
            /// <summary>The measuring tool held in VR, with its screen, as its prefab lays them out.</summary>
        private static MeasureCreationBehaviour HeldTool(ScreenPickingDisplay screen = null, Script.Tools.Measures.InteractionOptionsMeter options = null)
        {
            return P03EquipmentTests.Make<MeasureCreationBehaviour>("Measure", m =>
            {
                TMPro.TMP_Dropdown Dropdown(params string[] choices)
                {
                    var dropdown = new GameObject("Dropdown").AddComponent<TMPro.TMP_Dropdown>();
                    dropdown.AddOptions(choices.ToList());
                    return dropdown;
                }
                P03EquipmentTests.Set(m, "m_measureDropdown", Dropdown("Tape", "Telemeter", "Angle"));
                P03EquipmentTests.Set(m, "m_lineStyleDropdown", Dropdown("Simple", "Multiple"));
                P03EquipmentTests.Set(m, "m_screenDisplayer", screen);
                P03EquipmentTests.Set(m, "m_interactionOptions", options);
            });
        }

        [Fact]
        public void TheTelemeterSensorShowsTheDistanceToTheModelItsLaserPicksAndTheTapeItsLength()
        {
            P12InfoBubbleTests.Scene(vr: true);
            var sensorGo = new GameObject("Sensor");
            sensorGo.SetActive(false);
            var text = new GameObject("Screen text").AddComponent<TMPro.TextMeshProUGUI>();
            var screen = P03EquipmentTests.Make<ScreenPickingDisplay>("Screen", s => P03EquipmentTests.Set(s, "text", text));
            var measure = HeldTool(screen);
            var sensor = sensorGo.AddComponent<MeasureSensor>();
            P03EquipmentTests.Set(sensor, "m_measureCreationBehaviour", measure);
            P03EquipmentTests.Set(sensor, "m_endPickSphere", new GameObject("End sphere"));
            P03EquipmentTests.Set(sensor, "m_tapePickSphereBehaviour", new GameObject("Tape end").AddComponent<PickingSphereBehaviour>());
            P03EquipmentTests.Set(screen, "measureSensor", sensor);
            var captured = (UnityEngine.Events.UnityEvent<(Vector3?, Vector3?, Collider)>)typeof(MeasureSensor)
                .GetField("m_onMeasureCaptured", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sensor);
            captured.AddListener(measure.ReceiveMeasure);
            captured.AddListener(screen.OnMeasureCaptured);
            sensorGo.SetActive(true);
            P12InfoBubbleTests.Model("Wall", new Vector3(0, 0, 3));
            EngineLoop.RunFrames(2);

            Assert.Equal(MeasureCreationBehaviour.MeasureMode.Telemeter, measure.m_measureMode);
            Assert.Equal("2.5", text.text);

            // Nothing in front: the screen says so.
            sensorGo.transform.rotation = Quaternion.Euler(0, 180, 0);
            EngineLoop.RunFrame();
            Assert.Equal("Aucun point trouvé.", text.text);

            // The tape measure reads its own length, whatever is in front.
            var modes = (TMPro.TMP_Dropdown)typeof(MeasureCreationBehaviour).GetField("m_measureDropdown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(measure);
            modes.value = 0;
            measure.ToggleMeasureMode();
            sensorGo.transform.rotation = Quaternion.identity;
            EngineLoop.RunFrame();
            Assert.Equal(MeasureCreationBehaviour.MeasureMode.TapeMeasure, measure.m_measureMode);
            Assert.Equal("0.25", text.text);
            modes.value = 1;
            measure.ToggleMeasureMode(); // the next tool starts as a telemeter again
        }

        [Fact]
        public void TheMetersAxisButtonsSetTheConstraintsAndLockTheThirdAxis()
        {
            P12InfoBubbleTests.Scene(vr: true);
            var panel = new GameObject("Options");
            panel.SetActive(false);
            var buttons = new List<MesureButtonMeter>();
            foreach (AXIS axis in new[] { AXIS.X, AXIS.Y, AXIS.Z })
            {
                var button = new GameObject(axis.ToString(), typeof(Button), typeof(Image), typeof(AudioSource)).AddComponent<MesureButtonMeter>();
                button.transform.SetParent(panel.transform, false);
                button.axis = axis;
                button.m_OnActivation = new MesureButtonMeter.ButtonAction();
                buttons.Add(button);
            }
            var options = panel.AddComponent<Script.Tools.Measures.InteractionOptionsMeter>();
            P03EquipmentTests.Set(options, "m_buttonsList", buttons.Select(b => b.gameObject).ToList());
            buttons.ForEach(b => b.m_OnActivation.AddListener(options.SetAction));
            var measure = HeldTool(null, options);
            panel.transform.SetParent(measure.transform, false);
            panel.SetActive(true);
            AXIS seen = AXIS.Default;
            measure.OnConstraintsChange += a => seen = a;
            EngineLoop.RunFrame();

            buttons[0].ExecuteAction();
            buttons[1].ExecuteAction();
            Assert.Equal(AXIS.X | AXIS.Y, seen);
            Assert.False(buttons[2].Unlocked);
            Assert.False(buttons[2].GetComponent<Button>().enabled);
            buttons[2].ExecuteAction();
            Assert.False(buttons[2].m_activationState);

            buttons[0].ExecuteAction();
            Assert.Equal(AXIS.Y, seen);
            Assert.True(buttons[2].Unlocked);
            buttons[2].ExecuteAction();
            Assert.Equal(AXIS.Y | AXIS.Z, seen);
            Assert.False(buttons[0].Unlocked);
        }

        /// <summary>The main scene, whose resources hold the line and point prefabs; its player starts in VR.</summary>
        private static void MainScene()
        {
            EngineLoop.Reset();
            P13PlayerTests.ForgetSingletons();
            global::MainScene.Build();
        }

        /// <summary>The selection menu prefab: its header, button panel and button, and its confirmation panel.</summary>
        private static GameObject SelectionMenuPrefab()
        {
            var menu = new GameObject("Selection menu", typeof(RectTransform));
            menu.transform.SetParent(P12InfoBubbleTests.Assets, false);
            var button = new GameObject("Button", typeof(RectTransform), typeof(BoxCollider), typeof(Button));
            button.transform.SetParent(P12InfoBubbleTests.Assets, false);
            var panel = new GameObject("Buttons", typeof(RectTransform));
            panel.transform.SetParent(menu.transform, false);
            var confirmation = new GameObject("Confirmation");
            confirmation.transform.SetParent(menu.transform, false);
            var sub = menu.AddComponent<Script.IHM.SelectionSubMenuBehaviour>();
            P03EquipmentTests.Set(sub, "m_buttonPrefab", button);
            P03EquipmentTests.Set(sub, "m_buttonPanelRectTransform", panel.GetComponent<RectTransform>());
            P03EquipmentTests.Set(sub, "m_header", P03EquipmentTests.Make<TMPro.TextMeshProUGUI>("Header", null, menu.transform));
            P03EquipmentTests.Set(sub, "m_confirmationGameObject", confirmation);
            P03EquipmentTests.Set(sub, "m_acceptConfirmationButton", P03EquipmentTests.Make<Button>("Accept", null, confirmation.transform));
            return menu;
        }

        /// <summary>The measuring tool held in the right hand, its tape (whose end, 0.25 m before the hand, finds the points it touches) measuring lines of the given style.</summary>
        private static Valve.VR.InteractionSystem.Hand TapeInHand(MeasureCreationBehaviour.LineStyle style, out MeasureCreationBehaviour measure)
        {
            MainScene();
            var sensorGo = new GameObject("Sensor");
            sensorGo.SetActive(false);
            var tapeEnd = P03EquipmentTests.Make<PickingSphereBehaviour>("Tape end", t => P03EquipmentTests.Set(t, "m_measureDetectionLayerMask", (LayerMask)LayerMask.GetMask("Measures")));
            var tool = measure = HeldTool();
            P03EquipmentTests.Set(tool, "m_selectedLineMenuPrefab", SelectionMenuPrefab());
            P03EquipmentTests.Set(tool, "m_anchorForSelectionMenu", tool.transform);
            var sensor = sensorGo.AddComponent<MeasureSensor>();
            P03EquipmentTests.Set(sensor, "m_measureCreationBehaviour", tool);
            P03EquipmentTests.Set(sensor, "m_endPickSphere", new GameObject("End sphere"));
            P03EquipmentTests.Set(sensor, "m_tapePickSphereBehaviour", tapeEnd);
            var captured = (UnityEngine.Events.UnityEvent<(Vector3?, Vector3?, Collider)>)typeof(MeasureSensor)
                .GetField("m_onMeasureCaptured", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sensor);
            captured.AddListener(tool.ReceiveMeasure);
            sensorGo.transform.SetParent(tool.transform, false);
            tapeEnd.transform.SetParent(sensorGo.transform, false);
            tapeEnd.transform.localPosition = new Vector3(0, 0, 0.25f);
            sensorGo.SetActive(true);
            var hand = VSPlayer.Instance.rightHand;
            hand.AttachObject(tool.gameObject, Valve.VR.InteractionSystem.GrabTypes.Grip);
            EngineLoop.RunFrame();
            Dropdown(tool, "m_measureDropdown").value = 0;
            tool.ToggleMeasureMode();
            Dropdown(tool, "m_lineStyleDropdown").value = (int)style;
            tool.ToggleLineStyle();
            return hand;
        }

        private static TMPro.TMP_Dropdown Dropdown(MeasureCreationBehaviour measure, string field) =>
            (TMPro.TMP_Dropdown)typeof(MeasureCreationBehaviour).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(measure);

        /// <summary>The next tool starts as a simple telemeter again.</summary>
        private static void PutTheToolBack(MeasureCreationBehaviour measure)
        {
            Dropdown(measure, "m_measureDropdown").value = 1;
            measure.ToggleMeasureMode();
            Dropdown(measure, "m_lineStyleDropdown").value = 0;
            measure.ToggleLineStyle();
        }

        /// <summary>The hand brings the tape's end to a place, and its trigger is pressed there.</summary>
        private static void PressAt(Valve.VR.InteractionSystem.Hand hand, Vector3 tape)
        {
            hand.transform.position = tape - new Vector3(0, 0, 0.25f);
            EngineLoop.RunFrames(8); // the tape end's sphere looks for a point every 0.1 s
            InputManager.Instance.Action1.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrame();
            InputManager.Instance.Action1.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrame();
        }

        private static void Click(string button) => Object.FindObjectsOfType<Button>().Single(b => b.name.StartsWith(button)).onClick.Invoke();

        [Fact]
        public void TheHeldTapeMeasuresALineOfPointsAndAPointMovedOrDeletedUpdatesItsLengths()
        {
            var hand = TapeInHand(MeasureCreationBehaviour.LineStyle.Multiple, out var measure);
            try
            {
                PressAt(hand, new Vector3(0, 1, 1));
                PressAt(hand, new Vector3(1, 1, 1));
                PressAt(hand, new Vector3(1, 1, 3));
                measure.FinishMeasurement(true);
                EngineLoop.RunFrame();
                var line = Object.FindObjectsOfType<LineDrawer>().Single();
                string[] Lengths() => line.GetComponentsInChildren<TMPro.TextMeshPro>(true).Where(t => t.transform.parent.name.StartsWith("MeasureText")).Select(t => t.text).ToArray();
                Assert.Equal(new[] { new Vector3(0, 1, 1), new Vector3(1, 1, 1), new Vector3(1, 1, 3) }, line.m_line.GetPoints().Select(p => p.GetUsedPoint()));
                var renderer = line.GetComponent<LineRenderer>();
                Assert.Equal(3, renderer.positionCount);
                Assert.Equal(new Vector3(1, 1, 3), renderer.GetPosition(2));
                Assert.Equal(new[] { "1.00m", "2.00m" }, Lengths());
                Assert.Equal(2, line.GetComponentsInChildren<LineCollider>().Length);

                // The second point, picked with the tape end, is moved where the tape is next pressed.
                PressAt(hand, new Vector3(1, 1, 1));
                Click("Modification du point");
                PressAt(hand, new Vector3(0, 1, 4));
                EngineLoop.RunFrame();
                Assert.Equal(new Vector3(0, 1, 4), line.m_line.GetPoints()[1].GetUsedPoint());
                Assert.Equal(new Vector3(0, 1, 4), renderer.GetPosition(1));
                Assert.Equal(new[] { "3.00m", "1.41m" }, Lengths());

                // Deleted (once confirmed), the first point goes with its segment.
                PressAt(hand, new Vector3(0, 1, 1));
                Click("Supprimer le point");
                Click("Accept");
                EngineLoop.RunFrames(2);
                Assert.Equal(new[] { new Vector3(0, 1, 4), new Vector3(1, 1, 3) }, line.m_line.GetPoints().Select(p => p.GetUsedPoint()));
                Assert.Equal(new[] { "1.41m" }, Lengths());
                Assert.Single(line.GetComponentsInChildren<LineCollider>());
                Assert.Equal(2, line.GetComponentsInChildren<VSPointBehaviour>().Length);
            }
            finally
            {
                PutTheToolBack(measure);
            }
        }

        [Fact]
        public void ASimpleLineEndsOnItsSecondPointALonePointIsDroppedAndAPairLosingOneGoesWhole()
        {
            var hand = TapeInHand(MeasureCreationBehaviour.LineStyle.Simple, out var measure);
            var saved = (System.Collections.Generic.List<Script._RV.VSLine>)typeof(Model3DManager)
                .GetField("m_lines", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GlobalManager.Instance.Manager3D);
            try
            {
                PressAt(hand, new Vector3(0, 1, 1));
                PressAt(hand, new Vector3(0, 1, 2));
                PressAt(hand, new Vector3(2, 1, 2)); // a new line starts here
                EngineLoop.RunFrame();
                var lines = Object.FindObjectsOfType<LineDrawer>().OrderBy(l => l.m_line.GetNbPoints()).ToArray();
                Assert.Equal(new[] { 1, 2 }, lines.Select(l => l.m_line.GetNbPoints()));
                Assert.Equal(new[] { lines[1].m_line }, saved);

                // Given up with its one point, the new line is not kept.
                measure.FinishMeasurement();
                EngineLoop.RunFrame();
                Assert.False(lines[0]);
                Assert.Equal(0, Object.FindObjectsOfType<VSPointBehaviour>().Count(p => p.Point.m_parentLine == lines[0].m_line));

                // A point deleted from a line of two takes the whole line, and it is no longer saved.
                PressAt(hand, new Vector3(0, 1, 2));
                Click("Supprimer le point");
                Click("Accept");
                EngineLoop.RunFrame();
                Assert.False(lines[1]);
                Assert.Empty(saved);
                Assert.Empty(Object.FindObjectsOfType<LineDrawer>());
            }
            finally
            {
                PutTheToolBack(measure);
            }
        }

        /// <summary>Today's session of a project, started behind the gate in the main scene with its key plan, as the program starts its managers.</summary>
        private static GlobalManager SessionOn(string project)
        {
            var program = GlobalManager.Instance;
            // The window-title hook calls Windows (user32/Kernel32) when a project is read: no such window here.
            typeof(Script.Pov.IO.ProjectRoot).GetField(nameof(Script.Pov.IO.ProjectRoot.OnProjectRootCreated), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            program.ProjectReader = new Script.General.Project.ProjectReader(new System.IO.DirectoryInfo(project));
            program.DisplayManager.Initialize();
            program.TourManager.Initialize();
            program.SessionManager.Initialize();
            program.RoomManager.Initialize();
            Assert.True(program.SessionManager.InitProcess.Wait(20000));
            return program;
        }

        [Fact]
        public void AMeasuredLineIsBackWithItsLengthAtTheNextStartButNotOneDeletedWhole()
        {
            string project = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "P12 measures " + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(project);
            P11KeyPlanTests.WriteFloors(project);
            var hand = TapeInHand(MeasureCreationBehaviour.LineStyle.Simple, out var measure);
            var program = SessionOn(project);
            var projectData = program.SessionManager.GetCurrentDE();
            try
            {
                PressAt(hand, new Vector3(0, 1, 1));
                PressAt(hand, new Vector3(0, 1, 2.5f));
                // A second line, deleted whole from its segment's menu, leaves the session.
                PressAt(hand, new Vector3(2, 1, 1));
                PressAt(hand, new Vector3(3, 1, 1));
                PressAt(hand, new Vector3(2.5f, 1, 1));
                Click("Supprimer la polyligne");
                Click("Accept");
                EngineLoop.RunFrame();
                Assert.Single(Object.FindObjectsOfType<LineDrawer>());
                string saved = System.IO.Path.Combine(program.SessionManager.GetExternalObjectsFolderPath(),
                    string.Format(SessionManager.FILENAME_FORMAT, System.DateTime.Today.ToString(VSExportMSZ.DATE_FORMAT)));
                Assert.True(System.IO.File.Exists(saved));
                PutTheToolBack(measure);

                MainScene();
                program = SessionOn(project);
                LineDrawer line = null;
                P03ScenarioTests.RunFramesUntil(() => (line = Object.FindObjectsOfType<LineDrawer>().SingleOrDefault()) &&
                    line.GetComponentsInChildren<TMPro.TextMeshPro>(true).Any(t => t.text == "1.50m"));
                Assert.Equal(new[] { new Vector3(0, 1, 1), new Vector3(0, 1, 2.5f) }, line.m_line.GetPoints().Select(p => p.GetUsedPoint()));
                Assert.Equal(new[] { new Vector3(0, 1, 1), new Vector3(0, 1, 2.5f) }, line.GetComponentsInChildren<VSPointBehaviour>().Select(p => p.transform.position));
                Assert.Single(line.GetComponentsInChildren<LineCollider>());
                // The key plan shows the middle floor, from altitude 3 up: the line lies below it, and its points are not shown there.
                Assert.All(line.GetComponentsInChildren<VSPointBehaviour>(), p => Assert.False(p.transform.Find("Key plan point").gameObject.activeSelf));
            }
            finally
            {
                if (measure) PutTheToolBack(measure);
                P07SessionLibraryTests.DeleteSessionFolder(program, new System.IO.DirectoryInfo(projectData.FullName)); // as it is now
                System.IO.Directory.Delete(project, true);
            }
        }
    }
}
