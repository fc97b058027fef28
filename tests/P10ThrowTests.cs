using Script;
using Script.General.Managers;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;

namespace Tests
{
    /// <summary>Throwing behind the licence gate: an object held by a hand flies off with the hand's speed when the grip lets go.</summary>
    public class P10ThrowTests
    {
        [Fact]
        public void AThrowableWithForceLeavesTheHandWithTheVelocityOfTheThrow()
        {
            EngineLoop.Reset();
            new GameObject("GlobalManager").AddComponent<GlobalManager>();
            var player = P03EquipmentTests.Make<VSPlayer>("Player");
            P03EquipmentTests.Set(player, "m_currentCameraMode", 0);
            var ball = P03EquipmentTests.Make<ThrowableWithForce>("ball", t =>
            {
                t.gameObject.AddComponent<SphereCollider>();
                t.gameObject.AddComponent<Rigidbody>();
                t.gameObject.AddComponent<Interactable>();
                t.gameObject.AddComponent<VelocityEstimator>();
            });
            var grip = new SteamVR_Action_Boolean("/actions/default/in/GrabGrip");
            var handGo = new GameObject("right hand");
            handGo.AddComponent<SteamVR_Behaviour_Pose>();
            var hand = handGo.AddComponent<Hand>();
            hand.handType = SteamVR_Input_Sources.RightHand;
            hand.grabGripAction = grip;
            EngineLoop.RunFrames(3);

            grip.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.True(hand.ObjectIsAttached(ball.gameObject));
            Assert.True(ball.GetComponent<Rigidbody>().isKinematic);

            // The hand sweeps along x at 3 m/s (5 cm a frame at 60 frames a second), then lets go.
            for (int i = 0; i < 10; i++)
            {
                handGo.transform.position += new Vector3(0.05f, 0f, 0f);
                EngineLoop.RunFrame();
            }
            grip.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);

            Rigidbody body = ball.GetComponent<Rigidbody>();
            Assert.False(hand.ObjectIsAttached(ball.gameObject));
            Assert.False(body.isKinematic);
            // The estimate, scaled by scaleReleaseVelocity (1.1).
            Assert.Equal(3f * 1.1f, body.velocity.x, 1);
        }
    }
}
