/*
 * Checks the player's periodic 3D detection of models tagged to show only when hovered. Each
 * instance rebuilds the main scene, stands the player at the origin, and gives the detection two
 * bands by reflection: near 0–2 at alpha 0.8 and far 2–5 at alpha 0.3. The tests place hidden
 * tagged models, run frames until the detection reacts, then read each one's outline alpha.
 */
using System;
using System.Collections.Generic;
using Script;
using Script.Detection;
using Script.General.Managers;
using Script.General.Project;
using Script.Interaction.UI;
using UnityEngine;
using Xunit;
using static Tests.EquipmentTests;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The main scene's player's 3D detection loop: hover-only models shown near the headset, in the transparency of their distance band.</summary>
    public class HoverDetectionTests : IDisposable
    {
        /// <summary>
        /// The property ID is looked up once and used for both the property block and the material.
        /// </summary>
        private static readonly int s_outline = Shader.PropertyToID("_OverrideColor");
        private readonly Camera m_camera;
        private readonly PlayerDetection m_detection;

        public HoverDetectionTests()
        {
            // Clears the engine loop, singletons and player events left by earlier tests before
            // the scene is built again.
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            PlayerTests.ForgetPlayerEvents();
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            // Camera mode 1 is set by reflection. The desktop camera is the one later moved to
            // carry the detection with it.
            Set(player, "m_currentCameraMode", 1);
            m_camera = player.GetMainDesktopCamera();
            // The start parks the player away until a project is loaded: it stands at the origin here.
            EngineLoop.RunFrame();
            player.transform.position = Vector3.zero;
            var tranches = new List<DetectionSphere.Tranche>
            {
                new DetectionSphere.Tranche { Min = 0f, Max = 2f, Name = "near", TransparencyAlpha = 0.8f },
                new DetectionSphere.Tranche { Min = 2f, Max = 5f, Name = "far", TransparencyAlpha = 0.3f },
            };
            // The scene's distance bands of the player's detection.
            m_detection = player.PlayerDetection;
            // The radius matches the far band's top, 5, so a model 9 away is out of range.
            Set(m_detection, "m_3dDetectionRadius", 5f);
            Set(m_detection, "m_3dTranches", tranches);
            // A short detection period, so only a few frames pass before models change.
            Set(m_detection, "m_3dFrequency", 0.02f);
        }

        public void Dispose()
        {
            PlayerTests.ForgetPlayerEvents();
        }

        /// <summary>A model of the project tagged to show only when hovered: hidden, on the models' layer.</summary>
        private static Renderer HoveredOnly(string name, Vector3 position)
        {
            // The model gets a box collider and the models' layer, and its renderer starts
            // disabled; the tag on its item is what marks it hover-only.
            var go = new GameObject(name, typeof(MeshRenderer), typeof(BoxCollider));
            go.layer = LayerMask.NameToLayer("3D_Models_World");
            go.transform.position = position;
            var renderer = go.GetComponent<Renderer>();
            // Each model gets its own new material unless a test makes two share one.
            renderer.sharedMaterial = new Material(Shader.Find("Standard"));
            renderer.enabled = false;
            var item = new RvGenericBoxItem(1, 1, 1);
            item.SetTags(new List<ProjectReader.ProjectFileTags> { ProjectReader.ProjectFileTags.BehaviorHoveredOnly });
            go.AddComponent<Model3DInfo>().ItemAsRvDeItem = item;
            return renderer;
        }

        /// <summary>The outline's alpha a model is drawn with: its renderer's property block's over its material's.</summary>
        private static float Alpha(Renderer renderer)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            // An empty block means nothing was set per renderer, so the material's colour is read.
            // In the shared-material test, the per-renderer block is what lets one material show
            // both 0.8 and 0.3.
            return (block.isEmpty ? renderer.sharedMaterial.GetColor(s_outline) : block.GetColor(s_outline)).a;
        }

        [Fact]
        public void HoveredOnlyModelsNearTheHeadsetAreShownInTheirBandsTransparencyAndHiddenWhenItLeaves()
        {
            Renderer near = HoveredOnly("Pipe", new Vector3(1f, 0f, 0f));
            Renderer far = HoveredOnly("Valve", new Vector3(0f, 0f, 3.5f));
            Renderer outside = HoveredOnly("Tank", new Vector3(9f, 0f, 0f));
            // Pipe at 1 lies in the near band, Valve at 3.5 in the far band, and Tank at 9 beyond
            // the radius of 5.
            ScenarioTests.RunFramesUntil(() => near.enabled && far.enabled);

            Assert.True(near.enabled && far.enabled);
            Assert.False(outside.enabled);
            Assert.Equal(0.8f, Alpha(near));
            Assert.Equal(0.3f, Alpha(far));

            // With the camera at (9, 0, 0), Tank is 0 away and near, Pipe is 8 away and Valve √(81
            // + 12.25) ≈ 9.66, both out.
            m_camera.transform.position = new Vector3(9f, 0f, 0f);
            ScenarioTests.RunFramesUntil(() => outside.enabled && !near.enabled);
            Assert.False(near.enabled || far.enabled);
            Assert.True(outside.enabled);
            Assert.Equal(0.8f, Alpha(outside));
        }

        [Fact]
        public void AModelStayingInRangeTakesTheTransparencyOfTheBandItMovesTo()
        {
            Renderer pipe = HoveredOnly("Pipe", new Vector3(1f, 0f, 0f));
            ScenarioTests.RunFramesUntil(() => pipe.enabled);
            Assert.Equal(0.8f, Alpha(pipe));

            // Moving from 1 to 4 keeps the pipe within the radius but puts it in the 2–5 band.
            pipe.transform.position = new Vector3(4f, 0f, 0f);
            ScenarioTests.RunFramesUntil(() => Alpha(pipe) != 0.8f);
            Assert.True(pipe.enabled);
            Assert.Equal(0.3f, Alpha(pipe));
        }

        [Fact]
        public void HoveredOnlyModelsSharingAMaterialEachTakeTheTransparencyOfTheirOwnBand()
        {
            Renderer near = HoveredOnly("Pipe", new Vector3(1f, 0f, 0f));
            Renderer far = HoveredOnly("Valve", new Vector3(0f, 0f, 3.5f));
            // Both models now use one material, so only per-renderer values can give them
            // different alphas.
            far.sharedMaterial = near.sharedMaterial;
            ScenarioTests.RunFramesUntil(() => near.enabled && far.enabled);

            Assert.Equal(0.8f, Alpha(near));
            Assert.Equal(0.3f, Alpha(far));
        }
    }
}
