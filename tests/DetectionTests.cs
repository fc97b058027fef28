/*
 * Each test builds the main scene afresh, places small models whose box collider is on and mesh
 * collider off, sets the player's detection radius, tranches and frequency, then raises the
 * switch-to-VR event to start it. Frames then run, with short sleeps, until a model's colliders
 * flip or the frame limit is reached, and the asserts that follow read the final collider state.
 * The left hand is the only hand near the models: the constructor parks the right one ten metres
 * below the origin. Dispose clears the player events so one test's handlers do not reach the next.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Script;
using Script.Detection;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Licensing.Cryptlex;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using Xunit;

namespace Tests
{
    /// <summary>The player's detection behind the licence gate: the small models near a VR hand, or along the desktop pointer, get their mesh collider.</summary>
    public class DetectionTests : IDisposable
    {
        private readonly VSPlayer m_player;
        private readonly VSHand m_hand;

        public DetectionTests()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            PlayerTests.ForgetPlayerEvents();
            MainScene.Build();
            m_player = VSPlayer.Instance;
            m_player.transform.position = Vector3.zero;
            m_hand = (VSHand)m_player.leftHand;
            // Parked well below every model placed here, so the right hand cannot be what detects
            // them.
            m_player.rightHand.transform.position = new Vector3(0f, -10f, 0f);
        }

        public void Dispose() => PlayerTests.ForgetPlayerEvents();

        /// <summary>A small model whose collider setup switches between its box and its mesh as it is seen.</summary>
        private static Model3DInfo Model(Vector3 position)
        {
            var go = new GameObject("Valve") { tag = "DynamicMeshType", layer = LayerMask.NameToLayer("3D_Models_World") };
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider>();
            // A 0.2 m cube of box collider; the mesh collider starts off, so OnMesh is false until
            // the detection switches the model.
            box.size = Vector3.one * 0.2f;
            var mesh = go.AddComponent<MeshCollider>();
            mesh.enabled = false;
            var model = go.AddComponent<Model3DInfo>();
            // Wires the model's collider pair explicitly, so the switch acts on exactly these two
            // colliders.
            EquipmentTests.Set(model, "m_meshCollider", mesh);
            EquipmentTests.Set(model, "m_defaultCollider", box);
            return model;
        }

        /// <summary>The scene's detection on the player, started as the player's start does it.</summary>
        private void Detection()
        {
            // One tranche from 0 to 1 m, wider than the 0.5 m radius set below.
            var tranches = new List<DetectionSphere.Tranche> { new DetectionSphere.Tranche { Min = 0f, Max = 1f, Name = "Near" } };
            PlayerDetection detection = m_player.PlayerDetection;
            EquipmentTests.Set(detection, "m_mesh3dDetectionRadius", 0.5f);
            EquipmentTests.Set(detection, "m_mesh3dTranches", tranches);
            EquipmentTests.Set(detection, "m_mesh3dFrequency", 0.02f);
            // The event starts the detection, so the radius, tranches and frequency must be set
            // before it is raised.
            VSPlayer.OnAfterSwitchingToVr?.Invoke();
        }

        private static void RunUntil(Func<bool> done)
        {
            // At most 200 frames with a 2 ms sleep after each, so wall-clock time passes between
            // frames; it stops early once done holds, and a timeout shows up as the caller's
            // assert failing.
            for (int i = 0; i < 200 && !done(); i++)
            {
                EngineLoop.RunFrame();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// True only when the mesh is on and the box is off, so a half-switched model does not
        /// count as detected.
        /// </summary>
        private static bool OnMesh(Model3DInfo model) => model.GetComponent<MeshCollider>().enabled && !model.GetComponent<BoxCollider>().enabled;

        [Fact]
        public void AModelNearTheVrHandGetsItsMeshColliderAndLosesItOnceTheHandIsGone()
        {
            // Camera mode 0, the VR case, where detection runs around the hand.
            EquipmentTests.Set(m_player, "m_currentCameraMode", 0);
            m_hand.transform.position = new Vector3(0f, 1f, 0.5f);
            // The near model is 0.3 m from the hand, inside the 0.5 m radius; the far one is about
            // 3.04 m away (3 on x, 0.5 on z).
            Model3DInfo near = Model(new Vector3(0f, 1f, 0.8f)), far = Model(new Vector3(3f, 1f, 0f));
            Detection();

            RunUntil(() => OnMesh(near));
            Assert.True(OnMesh(near));
            Assert.False(OnMesh(far));

            // The hand moves 3.8 m from the near model, out of range, so its collider must go back
            // to the box.
            m_hand.transform.position = new Vector3(0f, 1f, -3f);
            RunUntil(() => !OnMesh(near));
            Assert.False(OnMesh(near));
        }

        [Fact]
        public void OnceTheLeftHandLetsGoItsObjectTheDetectionStartsAgainFromTheHand()
        {
            EquipmentTests.Set(m_player, "m_currentCameraMode", 0);
            m_hand.transform.position = new Vector3(0f, 1f, 0.5f);
            // byHand is 0.3 m from the hand; byObject is 0.3 m from the held box at (5, 1, 0),
            // about 5 m from the hand, so only detection around the held object reaches it.
            Model3DInfo byHand = Model(new Vector3(0f, 1f, 0.8f)), byObject = Model(new Vector3(5f, 1f, 0.3f));
            var held = new GameObject("Held box").AddComponent<MeshRenderer>();
            held.transform.position = new Vector3(5f, 1f, 0f);
            held.localBounds = new Bounds(Vector3.zero, Vector3.one * 0.2f);
            Detection();
            // From here the detection runs from the held object's bounds rather than from the
            // hand.
            m_player.PlayerDetection.StartAttachedObjectInHandDetection(held.gameObject, m_hand);
            RunUntil(() => OnMesh(byObject));
            Assert.True(OnMesh(byObject));

            // Once the object is let go, detection returns to the hand: byHand is found and
            // byObject loses its mesh.
            m_player.PlayerDetection.StopAttachedObjectInHandDetection(m_hand);
            RunUntil(() => OnMesh(byHand));
            Assert.True(OnMesh(byHand));
            Assert.False(OnMesh(byObject));
        }

        [Fact]
        public void OnDesktopTheModelsAlongThePointerFromTheCameraAreDetected()
        {
            AvatarTests.PlayerRig(m_player, vr: false);
            // The desktop hand, the pointer, a metre ahead of the camera: the models on its line, however far, are found.
            m_player.leftHand.transform.position = new Vector3(0f, 1.7f, 1f);
            // Both models are 20 m out, far past the 0.5 m radius; only the one on the pointer's
            // line is expected to switch.
            Model3DInfo ahead = Model(new Vector3(0f, 1.7f, 20f)), aside = Model(new Vector3(5f, 1.7f, 20f));
            Detection();

            RunUntil(() => OnMesh(ahead));
            Assert.True(OnMesh(ahead));
            Assert.False(OnMesh(aside));
        }
    }
}
