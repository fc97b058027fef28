/*
 * Checks two links between the DisplayManager's visibility flags and the scene. One is a menu
 * toggle that both sets the point cloud flag and follows it. The other is a camera whose culling
 * mask CameraViewLayerBehaviour rebuilds from the application mode and the flags. Both tests build
 * the main scene and run a frame before checking anything.
 */
using Script.General;
using Script.General.Managers;
using Script.IHM;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The visibility menu as the scene holds it: toggles wired to the GlobalManager's DisplayManager.</summary>
    public class VisibilityTests
    {
        [Fact]
        public void ThePointCloudToggleHidesTheCloudAndFollowsChangesMadeElsewhere()
        {
            EngineLoop.Reset();
            GlobalManager global = MainScene.Build();
            // EquipmentTests.Set gives the new toggle a Button in m_button, and the menu is then
            // given that toggle as its point cloud toggle.
            var toggle = EquipmentTests.Make<CustomButtonBoolean>("point clouds", t =>
                EquipmentTests.Set(t, "m_button", t.gameObject.AddComponent<Button>()));
            EquipmentTests.Make<DisplayLinkerMenu>("visibility menu", m =>
                EquipmentTests.Set(m, "m_pointCloudButtonBoolean", toggle));
            // One frame lets the newly made components start, after which the toggle shows the
            // cloud as visible.
            EngineLoop.RunFrame();
            var display = global.DisplayManager;
            Assert.True(toggle.State);

            // Clicking hides the cloud only, while the models' flag stays true.
            toggle.ReferencedButton.onClick.Invoke();
            Assert.False(display.PointCloudVisibility);
            Assert.False(toggle.State);
            Assert.True(display.ModelsVisibility);

            // Changing the flag on the DisplayManager directly also updates the toggle, so the
            // link runs both ways.
            display.SetPointCloudVisibility(true);
            Assert.True(toggle.State);
        }

        [Fact]
        public void EachCamerasCullingMaskFollowsTheAppStateAndTheDisplayFlags()
        {
            EngineLoop.Reset();
            DisplayManager display = MainScene.Build().DisplayManager;
            EngineLoop.RunFrame();
            var camera = new GameObject("Overlay camera", typeof(Camera)).GetComponent<Camera>();
            // The mask starts empty, so every bit found set later was set by
            // CameraViewLayerBehaviour.
            camera.cullingMask = 0;
            camera.gameObject.AddComponent<CameraViewLayerBehaviour>();
            // A layer with index n is seen when bit n, the value 1 << n, is set in the mask.
            bool Sees(string layer) => (camera.cullingMask & (1 << LayerMask.NameToLayer(layer))) != 0;
            try
            {
                AppState.SetApplicationMode(AppState.PossibleStates.POINT_CLOUD_MODE, changeSkyboxMaterial: false);
                EngineLoop.RunFrame();
                Assert.True(Sees("Octree Displayed") && Sees("3D_Models_World") && Sees("3D_Models_Keyplan") && Sees("Measures"));

                display.SetPointCloudVisibility(false);
                display.Set3dVisibility(false);
                // Clearing the two flags removes their layers at once, with no frame run, while
                // layers such as Annotations stay.
                Assert.False(Sees("Octree Displayed") || Sees("3D_Models_World"));
                Assert.True(Sees("Annotations"));

                // The white room shows the cloud's layer whatever the cloud's flag; the models keep theirs.
                AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
                EngineLoop.RunFrame();
                Assert.True(Sees("Octree Displayed"));
                Assert.False(Sees("3D_Models_World"));
            }
            finally
            {
                // AppState is static, so the mode is set back to white room even when an assertion
                // fails. This keeps later tests from starting in point cloud mode.
                AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
            }
        }
    }
}
