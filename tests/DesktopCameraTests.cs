using System;
using System.Reflection;
using Script;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using Script.UserMovement;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    /// <summary>The desktop camera controller of the main scene's player, in first and third person, behind the licence gate.</summary>
    public class DesktopCameraTests : IDisposable
    {
        private readonly VSPlayer m_player;
        private readonly VSFallBackCameraController m_camera;

        public DesktopCameraTests()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            PlayerTests.ForgetPlayerEvents();
            MainScene.Build();
            m_player = VSPlayer.Instance;
            // The player started on desktop: the fallback rig is on, the VR rig off.
            EquipmentTests.Set(m_player, "m_currentCameraMode", 1);
            m_player.rigSteamVR.SetActive(false);
            m_player.rig2DFallback.SetActive(true);
            m_camera = m_player.GetFallBackController();
            m_camera.transform.localPosition = new Vector3(0f, 1.7f, 0f);
            EngineLoop.RunFrame();
            m_player.transform.position = Vector3.zero;
        }

        public void Dispose()
        {
            foreach (KeyCode key in new[] { KeyCode.Z, KeyCode.Q, KeyCode.LeftShift, KeyCode.Mouse1 }) Input.SetKey(key, false);
            Input.mousePosition = Vector3.zero;
            PlayerTests.ForgetPlayerEvents();
        }

        [Fact]
        public void InFirstPersonTheKeysMoveThePlayerWhereTheCameraLooksAndTheRightDragTurnsTheCamera()
        {
            // A right drag of a quarter of the screen's width turns the camera by 90° to the right.
            Input.mousePosition = new Vector3(100f, 500f, 0f);
            Input.SetKey(KeyCode.Mouse1, true);
            EngineLoop.RunFrames(2);
            Input.mousePosition = new Vector3(100f + Screen.width / 4f, 500f, 0f);
            EngineLoop.RunFrame();
            Input.SetKey(KeyCode.Mouse1, false);
            EngineLoop.RunFrame();
            Assert.Equal(90f, m_camera.transform.localEulerAngles.y, 3);

            // The desktop hand's navigation holder hands the walk to the move manager: forward now walks the player along +x,
            // left along +z.
            Assert.True(m_camera.IsMovementControlledByMoveManager);
            EquipmentTests.Set(m_player, "m_initializationState", 3); // the player started
            void Walk(Vector2 input, int frames)
            {
                InputManager.Instance.SetPlanarMovement(new InputAction.CallbackContext(InputActionPhase.Performed, input));
                for (int i = 0; i < frames; i++) { GlobalManager.Instance.MovementsManager.Update(); EngineLoop.RunFrame(); }
            }
            Walk(new Vector2(0f, 1f), 3);
            Vector3 walked = m_player.transform.position;
            Assert.True(walked.x > 0f);
            Assert.Equal(0f, walked.z, 4);

            Walk(new Vector2(-1f, 0f), 2);
            Assert.True(m_player.transform.position.z > 0f);
            Assert.Equal(walked.x, m_player.transform.position.x, 4);
        }

        [Fact]
        public void WhenTheMoveManagerLeadsTheKeysLeaveThePlayerWhereItIs()
        {
            m_camera.IsMovementControlledByMoveManager = true;
            Input.SetKey(KeyCode.Z, true);
            EngineLoop.RunFrames(3);
            Assert.Equal(Vector3.zero, m_player.transform.position);
        }

        [Fact]
        public void TheThirdPersonViewTakesOverFromTheFirstPersonCameraAndZoomsWithinItsRange()
        {
            // The scene's third-person camera, 2 m behind the head, and the desktop underworld camera.
            GameObject third = m_camera.ThirdPersonCam.gameObject;
            Camera underworld = m_player.GetUnderworldCamera();
            int switched = 0;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += () => switched++;

            m_camera.SwitchThirdView((int)VSFallBackCameraController.DesktopPlayerMode.ThirdPersonCamFrame);
            Assert.True(m_camera.ThirdPersonEnabled && third.activeSelf);
            Assert.False(m_camera.GetComponent<Camera>().enabled);
            Assert.Same(third.GetComponent<Camera>(), m_player.GetCurrentCamera());
            Assert.Same(third.transform, m_player.GetDesktopOverlayCamera().transform.parent);
            Assert.Same(third.transform, underworld.transform.parent);

            // The zoom brings the camera nearer in steps proportional to its distance, never nearer than 1 cm.
            m_camera.ThirdPersonCamMove(0.1f);
            Assert.Equal(1.2f, Vector3.Distance(third.transform.position, m_camera.transform.position), 4);
            m_camera.ThirdPersonCamMove(5f);
            Assert.Equal(0.01f, Vector3.Distance(third.transform.position, m_camera.transform.position), 4);

            // Between the two third-person views, nothing is raised; back to first person, the camera is the desktop one again.
            m_camera.SwitchThirdView((int)VSFallBackCameraController.DesktopPlayerMode.ThirdPersonAvatarFrame);
            m_camera.SwitchThirdView((int)VSFallBackCameraController.DesktopPlayerMode.FirstPerson);
            Assert.Equal(2, switched);
            Assert.False(third.activeSelf);
            Assert.Same(m_camera.GetComponent<Camera>(), m_player.GetCurrentCamera());
            Assert.Same(m_camera.transform, m_player.GetDesktopOverlayCamera().transform.parent);
        }
    }
}
