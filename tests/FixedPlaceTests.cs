using Script;
using Script.General.Managers;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;

namespace Tests
{
    /// <summary>An object with a fixed place in space, behind the licence gate: held by a hand, then let go, it eases back to its place on its parent.</summary>
    public class FixedPlaceTests
    {
        [Fact]
        public void AThrowableWithAFixedPlaceEasesBackToItsPlaceOnItsParentWhenLetGo()
        {
            VSPlayer player = AvatarTests.StandingPlayer();
            var table = new GameObject("table");
            table.transform.position = new Vector3(0f, 1f, 0f);
            var toolbar = EquipmentTests.Make<ThrowableWithFixPlaceInSpaceBehaviour>("toolbar", t =>
            {
                t.gameObject.AddComponent<BoxCollider>();
                t.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                t.gameObject.AddComponent<Interactable>();
                t.attachmentFlags = Hand.AttachmentFlags.ParentToHand;
            }, table.transform);
            toolbar.transform.localPosition = new Vector3(0f, 0.2f, 0f);
            SteamVR_Action_Boolean grip = InputManager.Instance.GrabGrip;
            // The main scene's right hand, on the toolbar.
            Hand hand = player.rightHand;
            hand.transform.position = toolbar.transform.position;
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second

            grip.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.True(hand.ObjectIsAttached(toolbar.gameObject));
            // Held, it goes with the hand and stays there.
            hand.transform.position += new Vector3(0.5f, 0f, 0f);
            hand.transform.rotation = Quaternion.Euler(0f, 40f, 0f);
            EngineLoop.RunFrames(3);
            Assert.Equal(new Vector3(0.5f, 1.2f, 0f), toolbar.transform.position);

            grip.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
            Assert.False(hand.ObjectIsAttached(toolbar.gameObject));
            Assert.True(toolbar.GetComponent<Rigidbody>().isKinematic);

            // Each frame it covers a tenth of what is left (eased), and turns back by 2 degrees at most.
            Vector3 place = new Vector3(0f, 1.2f, 0f);
            float before = Vector3.Distance(place, toolbar.transform.position);
            float yawBefore = toolbar.transform.eulerAngles.y;
            EngineLoop.RunFrame();
            Assert.Equal(before * 0.9f, Vector3.Distance(place, toolbar.transform.position), 4);
            Assert.Equal(yawBefore - 2f, toolbar.transform.eulerAngles.y, 2);

            // Its place goes with its parent.
            table.transform.position = new Vector3(0f, 1f, 2f);
            EngineLoop.RunFrames(150);
            Assert.True(Vector3.Distance(new Vector3(0f, 1.2f, 2f), toolbar.transform.position) < 0.001f);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, toolbar.transform.rotation), 2);
        }

        [Fact]
        public void AHandWithoutAnAvatarCarriesAPosedObjectThatFollowsItsMoves()
        {
            VSPlayer player = AvatarTests.StandingPlayer();
            Hand hand = player.rightHand;
            // A toolbar with a hand pose, which the hand moves by its speed.
            var toolbar = EquipmentTests.Make<ThrowableWithFixPlaceInSpaceBehaviour>("toolbar", t =>
            {
                t.gameObject.AddComponent<BoxCollider>();
                t.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                t.gameObject.AddComponent<SteamVR_Skeleton_Poser>();
                t.gameObject.AddComponent<Interactable>();
                t.attachmentFlags = Hand.AttachmentFlags.VelocityMovement;
            }, new GameObject("table").transform);
            SteamVR_Action_Boolean grip = InputManager.Instance.GrabGrip;
            hand.transform.position = toolbar.transform.position;
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second
            // The hand's model, a skeleton, spawned as its controller connects.
            hand.renderModelPrefab.GetComponent<RenderModel>().handPrefab.AddComponent<SteamVR_Behaviour_Skeleton>();
            hand.trackedObject.poseAction[hand.handType].deviceIsConnected = true;
            EngineLoop.RunFrame();
            Assert.True(hand.HasSkeleton());

            grip.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.True(hand.ObjectIsAttached(toolbar.gameObject));
            hand.transform.position += new Vector3(0.5f, 0f, 0f);
            hand.transform.rotation = Quaternion.Euler(0f, 40f, 0f);
            EngineLoop.RunFrames(3);
            Assert.True(Vector3.Distance(hand.transform.position, toolbar.transform.position) < 1e-4f);
            Assert.Equal(0f, Quaternion.Angle(hand.transform.rotation, toolbar.transform.rotation), 2);
        }

        [Fact]
        public void WithAttachOnClickAGripClickTakesTheObjectAndTheNextClickLetsItGo()
        {
            VSPlayer player = AvatarTests.StandingPlayer();
            // As the configuration menu's automatic grab toggle sets it.
            GlobalManager.Instance.UserManager.IsUsingAttachOnClick = true;
            var toolbar = EquipmentTests.Make<ThrowableWithFixPlaceInSpaceBehaviour>("toolbar", t =>
            {
                t.gameObject.AddComponent<BoxCollider>();
                t.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                t.gameObject.AddComponent<Interactable>();
                t.attachmentFlags = Hand.AttachmentFlags.ParentToHand;
            }, new GameObject("table").transform);
            SteamVR_Action_Boolean grip = InputManager.Instance.GrabGrip;
            // The main scene's right hand, on the toolbar.
            Hand hand = player.rightHand;
            hand.transform.position = toolbar.transform.position;
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second
            void Click()
            {
                grip.SetStatePowerwall(hand.handType, true);
                EngineLoop.RunFrames(2);
                grip.SetStatePowerwall(hand.handType, false);
                EngineLoop.RunFrames(2);
            }

            // A click takes it, and it stays held once the grip is let go; the next click lets it go.
            Click();
            Assert.True(hand.ObjectIsAttached(toolbar.gameObject));
            Click();
            Assert.False(hand.ObjectIsAttached(toolbar.gameObject));
        }
    }
}
