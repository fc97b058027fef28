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
    }
}
