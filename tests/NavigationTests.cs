using System;
using System.Reflection;
using Script;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using Script.UserMovement;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using Xunit;
using static Script.UserMovement.MoveManager;

namespace Tests
{
    /// <summary>
    /// Navigation behind the licence gate: the main scene's player in VR with its left hand's navigation holder, moved by
    /// GlobalManager's move manager; the desktop camera controller; the areas the player stands in.
    /// </summary>
    public class NavigationTests : IDisposable
    {
        private readonly GlobalManager m_global;
        private readonly VSPlayer m_player;
        private readonly InputManager m_input;

        public NavigationTests()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            PlayerTests.ForgetPlayerEvents();
            m_global = MainScene.Build();
            m_player = VSPlayer.Instance;
            m_input = InputManager.Instance;
        }

        public void Dispose()
        {
            PlayerTests.ForgetPlayerEvents();
            InputManager.ActivateAllDesktopInput(true);
        }

        /// <summary>The player started in VR (as with a headset): its VR rig and its left hand holding its navigation.</summary>
        private NavigationHolder VrHand(MovementMode mode)
        {
            EquipmentTests.Set(m_player, "m_currentCameraMode", 0);
            EquipmentTests.Set(m_player, "m_initializationState", 3);
            m_player.GetMainVrCamera().transform.localPosition = new Vector3(0f, 1.7f, 0f);
            var hand = (VSHand)m_player.leftHand;
            hand.NavigationHolder.SelectedNavMode = mode;
            m_input.ChooseMoveDirection.activeBinding = true;
            EngineLoop.RunFrame();
            m_player.transform.position = Vector3.zero;
            return hand.NavigationHolder;
        }

        /// <summary>One frame of GlobalManager's loop as it runs after the gate: the move manager's update, then the frame.</summary>
        private void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                m_global.MovementsManager.Update();
                EngineLoop.RunFrame();
            }
        }

        /// <summary>The VR player in the realistic mode inside the host's white room, its head turned by the yaw, pushing its stick forward for one fixed step.</summary>
        private void RealisticWalk(float headYaw)
        {
            VrHand(MovementMode.HorizontalNavigation);
            MoveManager moves = m_global.MovementsManager;
            LocationArea area = GameObject.Find("White room/White room area").GetComponent<LocationArea>();
            EngineLoop.RunFrame();
            area.SendMessage("OnTriggerEnter", m_player.BodyCollider);
            EngineLoop.RunFrames(40);
            moves.PhysicalMode = PhysicalType.Realistic;
            m_player.GetMainVrCamera().transform.localRotation = Quaternion.Euler(0f, headYaw, 0f);
            m_input.ChooseMoveDirection.SetAxisByPowerWall(SteamVR_Input_Sources.LeftHand, new Vector2(0f, 1f));
            moves.FixedUpdate();
        }

        /// <summary>After a realistic walk with the head turned by the yaw, the player's stair climber with its feet at (100, 0, 100) and a 0.4 high step of that size and centre.</summary>
        private Script.Interaction.Nav.StairClimb StairClimber(float headYaw, Vector3 stepCentre, Vector3 stepSize)
        {
            RealisticWalk(headYaw);
            m_player.transform.SetPositionAndRotation(new Vector3(100f, 0f, 100f), Quaternion.identity);
            var step = new GameObject("Step").AddComponent<BoxCollider>();
            step.transform.position = stepCentre;
            step.size = stepSize;
            return m_player.GetComponent<Script.Interaction.Nav.StairClimb>();
        }

        [Fact]
        public void TheStickMovesTheVrPlayerOnTheFloorWhereItLooksAtTheConfiguredSpeedAndFasterWhilePinching()
        {
            NavigationHolder holder = VrHand(MovementMode.HorizontalNavigation);
            // Looking 30° down: horizontal navigation keeps the player on the floor.
            m_player.GetMainVrCamera().transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
            m_input.ChooseMoveDirection.SetAxisByPowerWall(SteamVR_Input_Sources.LeftHand, new Vector2(0f, 1f));
            float speed = m_global.ConfigManager.ExportedSpeed;

            Frames(1);
            // From rest, the speed starts at the VR initial speed and gains the configured speed over two seconds.
            float first = Mathf.Min(speed, 0.25f + speed / 2f * Time.deltaTime) * Time.deltaTime;
            Assert.Equal(0f, m_player.transform.position.y);
            Assert.Equal(0f, m_player.transform.position.x, 5);
            Assert.Equal(first, m_player.transform.position.z, 5);

            Frames(180);
            Assert.Equal(speed, holder.CurrentSpeed, 4);
            Assert.True(m_global.MovementsManager.IsMoving);

            // Pinching sprints: the speed climbs past the configured one towards its sprint multiple.
            m_input.Grab.SetStatePowerwall(SteamVR_Input_Sources.LeftHand, true);
            Frames(300);
            Assert.Equal(speed * m_global.ConfigManager.SprintMultiplier, holder.CurrentSpeed, 3);

            // Released, the stick stops the player at once.
            m_input.ChooseMoveDirection.SetAxisByPowerWall(SteamVR_Input_Sources.LeftHand, Vector2.zero);
            Frames(1);
            Vector3 stopped = m_player.transform.position;
            Frames(2);
            Assert.Equal(stopped, m_player.transform.position);
            Assert.Equal(0f, holder.CurrentSpeed);
        }

        [Fact]
        public void VerticalNavigationGoesStraightUpOnlyForAForwardStickAndFreesTheSnapTurn()
        {
            NavigationHolder holder = VrHand(MovementMode.VerticalNavigation);
            SnapTurn snapTurn = m_player.GetComponentInChildren<SnapTurn>(true);
            // The vertical mode leaves the stick free for the snap turn.
            Assert.True(snapTurn.canUseLeftHand && snapTurn.gameObject.activeSelf);

            m_player.GetMainVrCamera().transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            m_input.ChooseMoveDirection.SetAxisByPowerWall(SteamVR_Input_Sources.LeftHand, new Vector2(0.8f, 0.5f));
            Frames(5);
            Assert.Equal(Vector3.zero, m_player.transform.position);

            m_input.ChooseMoveDirection.SetAxisByPowerWall(SteamVR_Input_Sources.LeftHand, new Vector2(0.3f, 1f));
            Frames(5);
            Assert.True(m_player.transform.position.y > 0f);
            Assert.Equal(0f, m_player.transform.position.x);
            Assert.Equal(0f, m_player.transform.position.z);

            // In horizontal navigation the left stick moves the player: the snap turn no longer uses it.
            m_global.MovementsManager.RemoveHolder(holder);
            holder.SelectedNavMode = MovementMode.HorizontalNavigation;
            m_global.MovementsManager.RegisterHolder(holder);
            Assert.False(snapTurn.canUseLeftHand);
        }

        [Fact]
        public void WithoutAModeOrABoundStickTheVrPlayerStays()
        {
            VrHand(MovementMode.None);
            m_input.ChooseMoveDirection.SetAxisByPowerWall(SteamVR_Input_Sources.LeftHand, new Vector2(0f, 1f));
            Frames(3);
            Assert.Equal(Vector3.zero, m_player.transform.position);

            m_player.GetComponentInChildren<NavigationHolder>().SelectedNavMode = MovementMode.Free;
            m_input.ChooseMoveDirection.activeBinding = false;
            Frames(3);
            Assert.Equal(Vector3.zero, m_player.transform.position);
        }

        [Fact]
        public void ThePlayersStairClimberClimbsAStepUpToTheConfiguredStepHeight()
        {
            // A 0.4 step just ahead of the walking player's feet, higher than the climber's former fixed 0.3.
            var climber = StairClimber(0f, new Vector3(100f, 0.2f, 100.4f), new Vector3(1f, 0.4f, 0.4f));

            // Set as the configuration menu applies its slider (ConfigurationMenu.cs:1096).
            m_global.MovementsManager.MaxStepHeight = 0.5f;
            EngineLoop.RunFrames(2); // a fixed step (0.02 s) at least
            Assert.True(climber.m_isClimbing);
            m_global.MovementsManager.MaxStepHeight = 0.2f;
            EngineLoop.RunFrames(2);
            Assert.False(climber.m_isClimbing);
        }

        [Fact]
        public void RealisticWalkingIsAllowedOnlyWhileTheBodyIsInsideAnAreaAndLeavingItDropsIt()
        {
            EquipmentTests.Set(m_player, "m_currentCameraMode", 1);
            MoveManager moves = m_global.MovementsManager;
            LocationArea area = GameObject.Find("White room/White room area").GetComponent<LocationArea>();
            EngineLoop.RunFrame();
            int changes = 0;
            moves.OnPlayerLocationChange += () => changes++;

            moves.PhysicalMode = PhysicalType.Realistic;
            Assert.Equal(PhysicalType.None, moves.PhysicalMode);

            // The physics engine reports the colliders entering the area's trigger: only the player's body counts.
            area.SendMessage("OnTriggerEnter", new GameObject("Crate").AddComponent<BoxCollider>());
            Assert.False(area.IsInside);
            area.SendMessage("OnTriggerEnter", m_player.BodyCollider);
            Assert.True(area.IsInside);
            // The area is read once the last switch of the physical mode has settled (half a second).
            EngineLoop.RunFrames(40);
            Assert.Equal(1, changes);
            moves.PhysicalMode = PhysicalType.Realistic;
            Assert.Equal(PhysicalType.Realistic, moves.PhysicalMode);

            area.SendMessage("OnTriggerExit", m_player.BodyCollider);
            EngineLoop.RunFrames(40);
            Assert.Equal(2, changes);
            Assert.Equal(PhysicalType.None, moves.PhysicalMode);
        }

        [Fact]
        public void AStepAheadOfATurnedUsersWalkIsClimbedAndOneBesideItIsNot()
        {
            // The head turned 90° walks along +x while the player's root still faces +z.
            var climber = StairClimber(90f, new Vector3(100.4f, 0.2f, 100f), new Vector3(0.4f, 0.4f, 0.4f));
            m_global.MovementsManager.MaxStepHeight = 0.5f;
            EngineLoop.RunFrames(2);
            Assert.True(climber.m_isClimbing);
            // The same step along the root's forward is beside the walk.
            GameObject.Find("Step").transform.position = new Vector3(100f, 0.2f, 100.4f);
            EngineLoop.RunFrames(2);
            Assert.False(climber.m_isClimbing);
        }

        [Fact]
        public void InRealisticModeInsideTheWhiteRoomTheStickPushesThePlayersRigidBodyForward()
        {
            // The physical walk changes the body's velocity (which the engine integrates) where the head looks, on the floor.
            RealisticWalk(0f);
            Vector3 velocity = m_player.GetComponent<Rigidbody>().velocity;
            Assert.True(velocity.z > 0f);
            Assert.Equal(0f, velocity.x);
            Assert.Equal(0f, velocity.y);
        }

        [Fact]
        public void AnAreaOfTheShareableNamespaceTellsTheMoveManagerTheLevelDesignTheBodyIsIn()
        {
            EquipmentTests.Set(m_player, "m_currentCameraMode", 1);
            MoveManager moves = m_global.MovementsManager;
            var area = EquipmentTests.Make<Script.Shareable.LocationArea>("Level design", a => a.Id = Script.Shareable.PlayerLocationArea.LevelDesign);
            EngineLoop.RunFrame();

            area.SendMessage("OnTriggerEnter", m_player.BodyCollider);
            EngineLoop.RunFrames(40);
            moves.PhysicalMode = PhysicalType.Realistic;
            Assert.Equal(PhysicalType.Realistic, moves.PhysicalMode);

            // Disabled, the area counts as left.
            area.enabled = false;
            EngineLoop.RunFrames(40);
            Assert.Equal(PhysicalType.None, moves.PhysicalMode);
        }
    }
}