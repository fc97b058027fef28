using Script;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;

namespace Tests
{
    /// <summary>Throwing behind the licence gate: an object held by a hand flies off with the hand's speed when the grip lets go.</summary>
    public class ThrowTests
    {
        [Fact]
        public void AThrowableWithForceLeavesTheHandWithTheVelocityOfTheThrow()
        {
            // The main scene's right hand, on the ball at the origin.
            Hand hand = AvatarTests.StandingPlayer().rightHand;
            hand.transform.position = Vector3.zero;
            var ball = EquipmentTests.Make<ThrowableWithForce>("ball", t =>
            {
                t.gameObject.AddComponent<SphereCollider>();
                t.gameObject.AddComponent<Rigidbody>();
                t.gameObject.AddComponent<Interactable>();
                t.gameObject.AddComponent<VelocityEstimator>();
            });
            SteamVR_Action_Boolean grip = InputManager.Instance.GrabGrip;
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second

            grip.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.True(hand.ObjectIsAttached(ball.gameObject));
            Assert.True(ball.GetComponent<Rigidbody>().isKinematic);

            // The hand sweeps along x at 3 m/s (5 cm a frame at 60 frames a second), then lets go.
            for (int i = 0; i < 10; i++)
            {
                hand.transform.position += new Vector3(0.05f, 0f, 0f);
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
