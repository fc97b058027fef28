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
    public class MeasureTests
    {
        [Fact]
        public void AThirdConstraintIsRefusedAndItsToggleStaysOff()
        {
            InfoBubbleTests.Scene();
            var measure = ToolBoxTests.OpenTool<MeasureCreationBehaviour>("Mesureur");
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
        /// <summary>The host's measuring tool, held in the right hand at the origin, looking ahead, by the player standing there (a
        /// tool farther than 5 m from the user's head is put away).</summary>
        private static MeasureCreationBehaviour HeldTool()
        {
            VSPlayer.Instance.transform.position = Vector3.zero;
            var hand = VSPlayer.Instance.rightHand;
            hand.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            return PaletteTests.TakeTool("MeasureToolPrefab", hand).GetComponent<MeasureCreationBehaviour>();
        }

        [Fact]
        public void TheTelemeterSensorShowsTheDistanceToTheModelItsLaserPicksAndTheTapeItsLength()
        {
            InfoBubbleTests.Scene(vr: true);
            var measure = HeldTool();
            var text = measure.transform.Find("Screen/text").GetComponent<TMPro.TextMeshProUGUI>();
            Transform sensor = measure.transform.Find("Sensor");
            InfoBubbleTests.Model("Wall", new Vector3(0, 0, 3));
            EngineLoop.RunFrames(2);

            Assert.Equal(MeasureCreationBehaviour.MeasureMode.Telemeter, measure.m_measureMode);
            Assert.Equal("2.5", text.text);

            // Nothing in front: the screen says so.
            sensor.rotation = Quaternion.Euler(0, 180, 0);
            EngineLoop.RunFrame();
            Assert.Equal("Aucun point trouvé.", text.text);

            // The tape measure reads its own length, whatever is in front.
            var modes = Dropdown(measure, "m_measureDropdown");
            modes.value = 0;
            measure.ToggleMeasureMode();
            sensor.rotation = Quaternion.identity;
            EngineLoop.RunFrame();
            Assert.Equal(MeasureCreationBehaviour.MeasureMode.TapeMeasure, measure.m_measureMode);
            Assert.Equal("0.25", text.text);
            modes.value = 1;
            measure.ToggleMeasureMode(); // the next tool starts as a telemeter again
        }

        [Fact]
        public void TheMetersAxisButtonsSetTheConstraintsAndLockTheThirdAxis()
        {
            InfoBubbleTests.Scene(vr: true);
            var measure = HeldTool();
            List<MesureButtonMeter> buttons = measure.GetComponentsInChildren<MesureButtonMeter>().ToList();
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
            PlayerTests.ForgetSingletons();
            global::MainScene.Build();
        }

        /// <summary>The host's measuring tool held in the right hand, its tape (whose end, 0.25 m before the hand, finds the points it touches) measuring lines of the given style.</summary>
        private static Valve.VR.InteractionSystem.Hand TapeInHand(MeasureCreationBehaviour.LineStyle style, out MeasureCreationBehaviour measure)
        {
            MainScene();
            var tool = measure = HeldTool();
            EngineLoop.RunFrame();
            Dropdown(tool, "m_measureDropdown").value = 0;
            tool.ToggleMeasureMode();
            Dropdown(tool, "m_lineStyleDropdown").value = (int)style;
            tool.ToggleLineStyle();
            return VSPlayer.Instance.rightHand;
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
                // The new line's lone point, picked with the tape end, is moved where the tape is next pressed.
                PressAt(hand, new Vector3(2, 1, 2));
                Click("Modification du point");
                PressAt(hand, new Vector3(3, 1, 2));
                EngineLoop.RunFrame();
                Assert.Equal(new[] { new Vector3(3, 1, 2) }, lines[0].m_line.GetPoints().Select(p => p.GetUsedPoint()));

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
        public void AMeasuredLineIsBackAtTheNextStartNotOneDeletedWholeAndItsDesktopMenusMoveAPointOrDeleteIt()
        {
            string project = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "measures " + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(project);
            KeyPlanTests.WriteFloors(project);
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
                ScenarioTests.RunFramesUntil(() => (line = Object.FindObjectsOfType<LineDrawer>().SingleOrDefault()) &&
                    line.GetComponentsInChildren<TMPro.TextMeshPro>(true).Any(t => t.text == "1.50m"));
                Assert.Equal(new[] { new Vector3(0, 1, 1), new Vector3(0, 1, 2.5f) }, line.m_line.GetPoints().Select(p => p.GetUsedPoint()));
                Assert.Equal(new[] { new Vector3(0, 1, 1), new Vector3(0, 1, 2.5f) }, line.GetComponentsInChildren<VSPointBehaviour>().Select(p => p.transform.position));
                Assert.Single(line.GetComponentsInChildren<LineCollider>());
                // The key plan shows the middle floor, from altitude 3 up: the line lies below it, and its points are not shown there.
                Assert.All(line.GetComponentsInChildren<VSPointBehaviour>(), p => Assert.False(p.transform.Find("Key plan point").gameObject.activeSelf));

                // On the desktop, the tool bar's measuring tool open as a tape: the second point's menu, which its generator makes,
                // moves it where the mouse clicks next (the tape's end, 25 cm before the camera under the mouse).
                measure = ToolBoxTests.OpenTool<MeasureCreationBehaviour>("Mesureur");
                Dropdown(measure, "m_measureDropdown").value = 0;
                measure.ToggleMeasureMode();
                line.GetComponentsInChildren<VSPointBehaviour>()[1].GetComponent<ActionMenuGenerator>().GetContextualMenu();
                Click("Modification du point");
                Input.mousePosition = new Vector3(400, 300, 0);
                Vector3 end = VSPlayer.Instance.GetCurrentDesktopCamera().ScreenPointToRay(Input.mousePosition).GetPoint(0.25f);
                Input.SetKey(KeyCode.Mouse0, true);
                EngineLoop.RunFrame();
                Input.SetKey(KeyCode.Mouse0, false);
                EngineLoop.RunFrames(2);
                Assert.Equal(end, line.m_line.GetPoints()[1].GetUsedPoint());
                Assert.Equal(end, line.GetComponentsInChildren<VSPointBehaviour>()[1].transform.position);

                // The segment's menu deletes the whole line, once confirmed.
                line.GetComponentInChildren<LineCollider>().GetComponent<ActionMenuGenerator>().GetContextualMenu();
                Click("Supprimer la polyligne");
                Click("Accept");
                EngineLoop.RunFrame();
                Assert.False(line);
            }
            finally
            {
                if (measure) PutTheToolBack(measure);
                SessionLibraryTests.DeleteSessionFolder(program, new System.IO.DirectoryInfo(projectData.FullName)); // as it is now
                System.IO.Directory.Delete(project, true);
            }
        }
    }
}
