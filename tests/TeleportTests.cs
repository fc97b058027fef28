using Script;
using Script.General.Managers;
using Script.UserMovement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction.Nav;
using Xunit;

namespace Tests
{
    /// <summary>Teleporting behind the licence gate: the VR player, its input manager and the VS teleport as the scene holds them.</summary>
    public class TeleportTests
    {
        [Fact]
        public void PointingAtAMarkerAndReleasingTheTeleportMovesThePlayerThereAfterTheFade()
        {
            VSPlayer player = AvatarTests.StandingPlayer();
            SteamVR_Action_Boolean choose = InputManager.Instance.ChooseTeleport, teleport = InputManager.Instance.Teleport;
            player.GetMainVrCamera().transform.localPosition = new Vector3(0.3f, 1.7f, 0f);
            // The right hand points down at the marker.
            Hand hand = player.rightHand;
            hand.transform.position = new Vector3(0f, 1f, 0f);
            hand.transform.LookAt(new Vector3(0f, 0f, 4f));

            var marker = new GameObject("marker");
            marker.transform.position = new Vector3(0f, 0f, 4f);
            marker.AddComponent<BoxCollider>().size = new Vector3(2f, 0.1f, 2f);
            marker.AddComponent<TeleportPoint>();

            MoveManager.s_allowedTeleportSources = SteamVR_Input_Sources.Any;
            try
            {
                EngineLoop.RunFrames(2);
                choose.SetStatePowerwall(hand.handType, true);
                teleport.SetStatePowerwall(hand.handType, true);
                EngineLoop.RunFrames(2);
                teleport.SetStatePowerwall(hand.handType, false);
                EngineLoop.RunFrames(2);
                // The view fades first: the player has not moved yet.
                Assert.Equal(Vector3.zero, player.transform.position);

                EngineLoop.RunFrames(30);
                // The feet (under the head) land on the marker.
                Assert.Equal(new Vector3(-0.3f, 0f, 4f), player.transform.position);
            }
            finally
            {
                MoveManager.s_allowedTeleportSources = SteamVR_Input_Sources.Head;
            }
        }

        [Fact]
        public void TheTeleportPointSitsTheHeadsHeightBelowItsParent()
        {
            EngineLoop.Reset();
            var point = new GameObject("Teleport point").AddComponent<TeleportPointPositionning>();
            // The headset, as its device reports it, 1.7 m above the floor.
            InputTracking.SetLocalPose(XRNode.Head, new Vector3(0.2f, 1.7f, 0.1f), Quaternion.identity);
            try
            {
                EngineLoop.RunFrame();
                Assert.Equal(new Vector3(0f, -1.7f, 0f), point.transform.localPosition);
            }
            finally
            {
                InputTracking.SetLocalPose(XRNode.Head, Vector3.zero, Quaternion.identity);
            }
        }
    }
}

