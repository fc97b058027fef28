using Script;
using Script.General.Managers;
using Script.Interaction.VrUI;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;

namespace Tests
{
    /// <summary>The VR widgets pressed by a hand, behind the licence gate: GlobalManager and the VR player as the program creates them.</summary>
    public class P10WidgetTests
    {
        // A new action per test: the frame count starts again at each reset of the loop.
        private readonly SteamVR_Action_Boolean s_pinch = new SteamVR_Action_Boolean("/actions/default/in/GrabPinch");

        private static void InVr()
        {
            EngineLoop.Reset();
            new GameObject("GlobalManager").AddComponent<GlobalManager>();
            var player = P03EquipmentTests.Make<VSPlayer>("Player");
            P03EquipmentTests.Set(player, "m_currentCameraMode", 0);
            EngineLoop.RunFrame();
        }

        private Hand HandAt(Vector3 position)
        {
            var go = new GameObject("right hand");
            go.transform.position = position;
            go.AddComponent<SteamVR_Behaviour_Pose>();
            var hand = go.AddComponent<Hand>();
            hand.handType = SteamVR_Input_Sources.RightHand;
            hand.grabPinchAction = s_pinch;
            hand.otherHand = hand;
            EngineLoop.RunFrames(3);
            return hand;
        }

        private void Pinch(Hand hand)
        {
            s_pinch.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            s_pinch.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void AVrToggleFlipsAndRaisesItsEventWhenAHandPinchesOnIt()
        {
            InVr();
            var toggle = P03EquipmentTests.Make<VrToggle>("toggle", t => t.m_desiredGrabType = GrabTypes.Pinch);
            bool? raised = null;
            toggle.GetComponent<Toggle>().onValueChanged.AddListener(on => raised = on);
            var hand = HandAt(toggle.transform.position);
            Assert.Same(toggle.GetComponent<Interactable>(), hand.hoveringInteractable);

            Pinch(hand);
            Assert.True(toggle.GetComponent<Toggle>().isOn);
            Assert.True(raised);
        }
    
        [Fact]
        public void AVsHoverButtonIsPressedHeldAndReleasedByAPinch()
        {
            InVr();
            var button = P03EquipmentTests.Make<Script.Interaction.VsHoverButton>("hover button", b =>
            {
                b.gameObject.AddComponent<BoxCollider>();
                b.gameObject.AddComponent<Interactable>();
                P03EquipmentTests.Set(b, "m_isUsingPhysicPush", false);
            });
            string events = "";
            button.onButtonDown.AddListener(h => events += "down ");
            button.onButtonIsPressed.AddListener(h => events += "held ");
            button.onButtonUp.AddListener(h => events += "up");
            var hand = HandAt(button.transform.position);
            Assert.Same(button.GetComponent<Interactable>(), hand.hoveringInteractable);

            Pinch(hand);
            Assert.Equal("down held held up", events);
            Assert.EndsWith("up", events);
        }

        [Fact]
        public void AVrButtonClicksOnAShortPinchButNotOnALongOne()
        {
            InVr();
            var button = P03EquipmentTests.Make<VRButton>("button", b =>
            {
                b.gameObject.AddComponent<BoxCollider>();
                b.gameObject.AddComponent<Interactable>();
            });
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            var hand = HandAt(button.transform.position);

            Pinch(hand);
            Assert.Equal(1, clicks);

            s_pinch.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(60);
            s_pinch.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
            Assert.Equal(1, clicks);
        }
    }
}
