using Script;
using Script.General.Managers;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;

namespace Tests
{
    /// <summary>An object with a fixed place in space, behind the licence gate: held by a hand, then let go, it eases back to its place on its parent.</summary>
    public class P10FixedPlaceTests
    {
        [Fact]
        public void AThrowableWithAFixedPlaceEasesBackToItsPlaceOnItsParentWhenLetGo()
        {
            EngineLoop.Reset();
            new GameObject("GlobalManager").AddComponent<GlobalManager>();
            var player = P03EquipmentTests.Make<VSPlayer>("Player");
            P03EquipmentTests.Set(player, "m_currentCameraMode", 0);
            var table = new GameObject("table");
            table.transform.position = new Vector3(0f, 1f, 0f);
            var toolbar = P03EquipmentTests.Make<ThrowableWithFixPlaceInSpaceBehaviour>("toolbar", t =>
            {
                t.gameObject.AddComponent<BoxCollider>();
                t.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                t.gameObject.AddComponent<Interactable>();
                t.attachmentFlags = Hand.AttachmentFlags.ParentToHand;
            }, table.transform);
            toolbar.transform.localPosition = new Vector3(0f, 0.2f, 0f);
            var grip = new SteamVR_Action_Boolean("/actions/default/in/GrabGrip");
            var handGo = new GameObject("right hand");
            handGo.transform.position = toolbar.transform.position;
            handGo.AddComponent<SteamVR_Behaviour_Pose>();
            var hand = handGo.AddComponent<Hand>();
            hand.handType = SteamVR_Input_Sources.RightHand;
            hand.grabGripAction = grip;
            hand.otherHand = hand;
            EngineLoop.RunFrames(3);

            grip.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.True(hand.ObjectIsAttached(toolbar.gameObject));
            // Held, it goes with the hand and stays there.
            handGo.transform.position += new Vector3(0.5f, 0f, 0f);
            handGo.transform.rotation = Quaternion.Euler(0f, 40f, 0f);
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
        public void WithAttachOnClickAGripClickTakesTheObjectAndTheNextClickLetsItGo()
        {
            EngineLoop.Reset();
            var global = new GameObject("GlobalManager").AddComponent<GlobalManager>();
            // As the configuration menu's automatic grab toggle sets it.
            global.UserManager.IsUsingAttachOnClick = true;
            var player = P03EquipmentTests.Make<VSPlayer>("Player");
            P03EquipmentTests.Set(player, "m_currentCameraMode", 0);
            var toolbar = P03EquipmentTests.Make<ThrowableWithFixPlaceInSpaceBehaviour>("toolbar", t =>
            {
                t.gameObject.AddComponent<BoxCollider>();
                t.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                t.gameObject.AddComponent<Interactable>();
                t.attachmentFlags = Hand.AttachmentFlags.ParentToHand;
            }, new GameObject("table").transform);
            var grip = new SteamVR_Action_Boolean("/actions/default/in/GrabGrip");
            var handGo = new GameObject("right hand");
            handGo.AddComponent<SteamVR_Behaviour_Pose>();
            var hand = handGo.AddComponent<Hand>();
            hand.handType = SteamVR_Input_Sources.RightHand;
            hand.grabGripAction = grip;
            hand.otherHand = hand;
            EngineLoop.RunFrames(3);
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
