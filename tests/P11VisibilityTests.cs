using Script.General.Managers;
using Script.IHM;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The visibility menu as the scene holds it: toggles wired to the GlobalManager's DisplayManager.</summary>
    public class P11VisibilityTests
    {
        [Fact]
        public void ThePointCloudToggleHidesTheCloudAndFollowsChangesMadeElsewhere()
        {
            EngineLoop.Reset();
            var global = new GameObject("GlobalManager").AddComponent<GlobalManager>();
            var toggle = P03EquipmentTests.Make<CustomButtonBoolean>("point clouds", t =>
                P03EquipmentTests.Set(t, "m_button", t.gameObject.AddComponent<Button>()));
            P03EquipmentTests.Make<DisplayLinkerMenu>("visibility menu", m =>
                P03EquipmentTests.Set(m, "m_pointCloudButtonBoolean", toggle));
            EngineLoop.RunFrame();
            var display = global.DisplayManager;
            Assert.True(toggle.State);

            toggle.ReferencedButton.onClick.Invoke();
            Assert.False(display.PointCloudVisibility);
            Assert.False(toggle.State);
            Assert.True(display.ModelsVisibility);

            display.SetPointCloudVisibility(true);
            Assert.True(toggle.State);
        }
    }
}
