using Script;
using Script.General.Managers;
using Script.Network.Voice;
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
            EngineLoop.Reset();
            new GameObject("GlobalManager").AddComponent<GlobalManager>();
            P03EquipmentTests.Set(P03EquipmentTests.Make<VSPlayer>("Player"), "m_currentCameraMode", 1);
            Toggle x = new GameObject("X").AddComponent<Toggle>(), y = new GameObject("Y").AddComponent<Toggle>(), z = new GameObject("Z").AddComponent<Toggle>();
            var measure = P03EquipmentTests.Make<MeasureCreationBehaviour>("Measure", m =>
            {
                P03EquipmentTests.Set(m, "m_toggleX", x);
                P03EquipmentTests.Set(m, "m_toggleY", y);
                P03EquipmentTests.Set(m, "m_toggleZ", z);
            });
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
    }
}
