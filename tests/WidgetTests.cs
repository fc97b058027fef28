/*
 * Checks how the VR widgets answer a hand. Each test puts the standing VR player in the scene,
 * builds one widget with a collider and an Interactable, and moves the right hand onto it. It then
 * presses and releases the Grab action through SetStatePowerwall while running engine frames. A
 * short pinch is two frames down and two up; a long one holds for sixty frames. Linear drives are
 * laid between two points on the x axis, so hand movement maps to a fraction of the drive's
 * length.
 */
using Script;
using Script.General.Managers;
using Script.Interaction.VrUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;

namespace Tests
{
    /// <summary>The VR widgets pressed by a hand, behind the licence gate: GlobalManager and the VR player as the program creates them.</summary>
    public class WidgetTests
    {
        /// <summary>
        /// Every test needs the VR player and its hands first, because HandAt and Pinching reach
        /// them through VSPlayer and InputManager.
        /// </summary>
        private static void InVr() => AvatarTests.StandingPlayer();

        /// <summary>The main scene's right hand, put at the widget.</summary>
        private static Hand HandAt(Vector3 position)
        {
            // This is always the right hand, so a test that calls HandAt again keeps working with
            // the same Hand object.
            Hand hand = VSPlayer.Instance.rightHand;
            hand.transform.position = position;
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second
            return hand;
        }

        private static SteamVR_Action_Boolean Pinching => InputManager.Instance.Grab;

        private static void Pinch(Hand hand)
        {
            // Two frames held and two released make the short pinch that the widgets below treat
            // as a click.
            Pinching.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Pinching.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void AVrToggleFlipsAndRaisesItsEventWhenAHandPinchesOnIt()
        {
            InVr();
            var toggle = EquipmentTests.Make<VrToggle>("toggle", t => t.m_desiredGrabType = GrabTypes.Pinch);
            // The value stays null until the event fires, so Assert.True fails if the toggle never
            // raised it.
            bool? raised = null;
            toggle.GetComponent<Toggle>().onValueChanged.AddListener(on => raised = on);
            var hand = HandAt(toggle.transform.position);
            // A pinch reaches only the widget that the hand hovers, so the hover is checked first.
            Assert.Same(toggle.GetComponent<Interactable>(), hand.hoveringInteractable);

            Pinch(hand);
            Assert.True(toggle.GetComponent<Toggle>().isOn);
            Assert.True(raised);
        }
    
        [Fact]
        public void AVsHoverButtonIsPressedHeldAndReleasedByAPinch()
        {
            InVr();
            var button = EquipmentTests.Make<Script.Interaction.VsHoverButton>("hover button", b =>
            {
                b.gameObject.AddComponent<BoxCollider>();
                b.gameObject.AddComponent<Interactable>();
                // With physical pushing turned off, the pinch alone presses the button.
                EquipmentTests.Set(b, "m_isUsingPhysicPush", false);
            });
            string events = "";
            button.onButtonDown.AddListener(h => events += "down ");
            button.onButtonIsPressed.AddListener(h => events += "held ");
            button.onButtonUp.AddListener(h => events += "up");
            var hand = HandAt(button.transform.position);
            Assert.Same(button.GetComponent<Interactable>(), hand.hoveringInteractable);

            Pinch(hand);
            // The press raises down, then held once in each of the two frames the pinch is held,
            // then up on release.
            Assert.Equal("down held held up", events);
            Assert.EndsWith("up", events);
        }

        [Fact]
        public void AVrButtonClicksOnAShortPinchButNotOnALongOne()
        {
            InVr();
            var button = EquipmentTests.Make<VRButton>("button", b =>
            {
                b.gameObject.AddComponent<BoxCollider>();
                b.gameObject.AddComponent<Interactable>();
            });
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            var hand = HandAt(button.transform.position);

            Pinch(hand);
            // The two-frame pinch counts as one click.
            Assert.Equal(1, clicks);

            Pinching.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(60);
            Pinching.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
            // After a 60-frame hold, the release gives no click.
            Assert.Equal(1, clicks);

            // A pinch begun beside the button and released on it, then a long pinch on it: no click either.
            HandAt(button.transform.position + new Vector3(0f, 0f, 5f));
            Pinching.SetStatePowerwall(hand.handType, true);
            HandAt(button.transform.position);
            Pinching.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
            Pinching.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(60);
            Pinching.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
            // The count stays at the first click.
            Assert.Equal(1, clicks);
        }

        /// <summary>
        /// Builds a linear drive that is grabbed by pinch and runs from start to end. Its attach,
        /// update and release events are created before fields runs, so the callback can add
        /// listeners to them.
        /// </summary>
        private static T Drive<T>(string name, Transform start, Transform end, System.Action<T> fields) where T : VSLinearDrive =>
            EquipmentTests.Make<T>(name, d =>
            {
                d.gameObject.AddComponent<BoxCollider>();
                d.gameObject.AddComponent<Interactable>();
                EquipmentTests.Set(d, "m_desiredGrabType", GrabTypes.Pinch);
                d.startPosition = start;
                d.endPosition = end;
                d.OnLinearDriveAttached = new UnityEvent<float, Hand>();
                d.OnLinearDriveUpdate = new UnityEvent<float, Hand>();
                d.OnLinearDriveReleased = new UnityEvent<float, Hand>();
                fields(d);
            });

        /// <summary>
        /// Places a new transform at x on the x axis. With ends at -0.5 and 0.5 the drive is 1 m
        /// long, so a fraction of the drive equals metres from its start.
        /// </summary>
        private static Transform At(string name, float x)
        {
            var t = new GameObject(name).transform;
            t.position = new Vector3(x, 0f, 0f);
            return t;
        }

        [Fact]
        public void AVrSliderFollowsTheHandThatPinchesItsHandleAndSetsTheSlidersValue()
        {
            InVr();
            var ui = new GameObject("Slider").AddComponent<Slider>();
            ui.maxValue = 10;
            ui.value = 2;
            ui.targetGraphic = new GameObject("Background").AddComponent<Image>();
            var values = new System.Collections.Generic.List<float>();
            ui.onValueChanged.AddListener(values.Add);
            float released = -1;
            var slider = Drive<VrSlider>("slider handle", At("start", -0.5f), At("end", 0.5f), s =>
            {
                EquipmentTests.Set(s, "m_slider", ui);
                s.OnLinearDriveReleased.AddListener((value, h) => released = value);
            });
            EngineLoop.RunFrame();
            // The handle stands where the slider's value puts it.
            slider.ForceGameObjectRepositioning();
            // A value of 2 on a 0 to 10 slider is 0.2 of the way, so the handle sits at -0.5 + 0.2
            // × 1 m = -0.3.
            Assert.Equal(-0.3f, slider.transform.position.x, 4);
            var hand = HandAt(slider.transform.position);
            Assert.Same(slider.GetComponent<Interactable>(), hand.hoveringInteractable);
            // Hovering the handle highlights the slider's graphic.
            Assert.Equal(ui.colors.highlightedColor, ui.targetGraphic.color);

            Pinching.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.True(hand.ObjectIsAttached(slider.gameObject));
            // Moving the hand 0.5 m takes the handle from -0.3 to 0.2, which is 0.7 of the way, so
            // the slider reads 7.
            hand.transform.position += new Vector3(0.5f, 0f, 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(7f, ui.value, 3);
            Assert.Equal(0.2f, slider.transform.position.x, 4);
            Pinching.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
            Assert.False(hand.ObjectIsAttached(slider.gameObject));
            // The release event carries the fraction 0.7, not the slider's value.
            Assert.Equal(0.7f, released, 3);
            Assert.Equal(7f, values[^1], 3);
        }

        [Fact]
        public void AVrScrollBarsHandleJumpsToThePinchAndScrollsWithTheHand()
        {
            InVr();
            var bar = new GameObject("Scrollbar", typeof(RectTransform)).AddComponent<Scrollbar>();
            bar.targetGraphic = new GameObject("Background").AddComponent<Image>();
            float scrolled = -1;
            bar.onValueChanged.AddListener(v => scrolled = v);
            var scroll = Drive<VrScrollBar>("scrollbar handle", At("bottom", -0.5f), At("top", 0.5f), s =>
            {
                s.gameObject.AddComponent<RectTransform>();
                s.gameObject.AddComponent<LinearMapping>();
                EquipmentTests.Set(s, "m_scrollbar", bar);
                EquipmentTests.Set(s, "m_slider", s.gameObject.AddComponent<Slider>());
            });
            EngineLoop.RunFrame();
            // A vertical bar starts at its top.
            Assert.Equal(1f, scroll.linearMapping.value);
            scroll.transform.position = new Vector3(0.1f, 0f, 0f);
            var hand = HandAt(scroll.transform.position);

            // Pinched, the handle's mapping is where the handle is (0.1 m past the middle), then follows the hand.
            Pinching.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.True(hand.ObjectIsAttached(scroll.gameObject));
            // A handle at 0.1 gives (0.1 + 0.5) / 1 m = 0.6, replacing the starting mapping of 1.
            Assert.Equal(0.6f, scroll.linearMapping.value, 3);
            hand.transform.position = new Vector3(-0.3f, 0f, 0f);
            EngineLoop.RunFrames(2);
            // A hand at -0.3 gives (-0.3 + 0.5) / 1 m = 0.2, which becomes the scrollbar's value
            // and reaches its change event.
            Assert.Equal(0.2f, bar.value, 3);
            Assert.Equal(0.2f, scrolled, 3);
            Pinching.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void AVrDropDownOpensAndClosesOnAShortPinchButNotOnALongOne()
        {
            InVr();
            var dropdown = EquipmentTests.Make<VrDropDown>("dropdown", d =>
            {
                d.gameObject.AddComponent<RectTransform>();
                d.gameObject.AddComponent<BoxCollider>();
                d.gameObject.AddComponent<Interactable>();
            });
            dropdown.AddOptions(new System.Collections.Generic.List<string> { "Nuage", "Maquette" });
            var hand = HandAt(dropdown.transform.position);
            // The other hand, away: one hand does not hover what the other hovers.
            hand.otherHand.transform.position = new Vector3(0f, 0f, 5f);
            EngineLoop.RunFrames(2);
            Assert.Same(dropdown.GetComponent<Interactable>(), hand.hoveringInteractable);

            Pinch(hand);
            // A short pinch opens the list, and the next short pinch closes it.
            Assert.True(dropdown.IsExpanded);
            Pinch(hand);
            Assert.False(dropdown.IsExpanded);

            Pinching.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(60);
            Pinching.SetStatePowerwall(hand.handType, false);
            EngineLoop.RunFrames(2);
            // A pinch held for 60 frames does not open the list again.
            Assert.False(dropdown.IsExpanded);
        }

        [Fact]
        public void AWorldTooltipUnderTheHandShowsItsTextOnTheHandUntilTheHandLeaves()
        {
            InVr();
            var tooltip = EquipmentTests.Make<Script.IHM.Vr.WorldTooltip>("Watch button", t =>
            {
                t.gameObject.AddComponent<BoxCollider>();
                t.gameObject.AddComponent<Interactable>();
                // The tooltip's text is looked up in the table named here, under this key.
                EquipmentTests.Set(t, "m_tableName", "Tooltips");
                EquipmentTests.Set(t, "m_tableKey", "OpenMenu");
            });
            // The cast reaches the tooltip displayer that VSHand carries. The frames run by HandAt
            // are what make the tooltip appear.
            var hand = (VS.Interaction.VSHand)HandAt(tooltip.transform.position);
            // The string tables are not here: the text is the key.
            GameObject text = hand.TooltipDisplayer.transform.Find("Tooltip").gameObject;
            Assert.True(text.activeSelf);
            Assert.Equal("OpenMenu", text.GetComponent<TMPro.TextMeshPro>().text);

            hand.transform.position = new Vector3(0f, 0f, 5f);
            // Ten frames let the hand find that it hovers nothing, which hides the text.
            EngineLoop.RunFrames(10);
            Assert.False(text.activeSelf);
        }
    }
}
