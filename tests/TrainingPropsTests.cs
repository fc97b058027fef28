/*
 * Drives small training-room props through the engine loop: a door whose animator follows an area
 * trigger, a hook that hangs and releases an exchanger, and a pushing button driven by a hand. The
 * door's controller is built by hand: each state carries a state-machine behaviour holding a
 * UnityEvent, so the test counts entries into each state by counting event calls. The hook and
 * button tests send trigger and hover messages directly with SendMessage, then run frames to let
 * the components react.
 */
using System;
using System.Reflection;
using Script;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The scripted props of the training rooms: the doors and the pushing button.</summary>
    public class TrainingPropsTests
    {
        /// <summary>
        /// Makes a behaviour instance of type T and stores the given event under the named field,
        /// so entering the state raises that event.
        /// </summary>
        private static T StateScript<T>(string eventField, UnityEvent onEvent) where T : StateMachineBehaviour
        {
            var script = ScriptableObject.CreateInstance<T>();
            Set(script, eventField, onEvent);
            return script;
        }

        /// <summary>The door's controller: closed, opened while "IsOn" holds, each state telling its entry.</summary>
        private static RuntimeAnimatorController DoorController(UnityEvent onOpening, UnityEvent onClosed)
        {
            // Closed is added first; the first frame shows the door starting there, with its
            // closed event fired once (closings 1).
            var controller = new RuntimeAnimatorController();
            var closed = new RuntimeAnimatorController.State { name = "Closed" };
            closed.behaviours.Add(StateScript<EventsOnClosed>("OnClosed", onClosed));
            // The two transitions only read the "IsOn" parameter: true leads from Closed to
            // Opened, false leads back.
            closed.transitions.Add(new RuntimeAnimatorController.Transition { destination = "Opened", parameter = "IsOn", value = true });
            var opened = new RuntimeAnimatorController.State { name = "Opened" };
            opened.behaviours.Add(StateScript<EventsOnOpened>("OnOpening", onOpening));
            opened.transitions.Add(new RuntimeAnimatorController.Transition { destination = "Closed", parameter = "IsOn", value = false });
            controller.states.Add(closed);
            controller.states.Add(opened);
            return controller;
        }

        [Fact]
        public void TheDoorOpensAsThePlayerEntersItsAreaAndClosesAsSheLeaves()
        {
            EngineLoop.Reset();
            int openings = 0, closings = 0;
            var onOpening = new UnityEvent();
            onOpening.AddListener(() => openings++);
            var onClosed = new UnityEvent();
            onClosed.AddListener(() => closings++);
            var door = new GameObject("Door").AddComponent<Animator>();
            door.runtimeAnimatorController = DoorController(onOpening, onClosed);
            var area = Make<AreaTrigger>("Door area", a => Set(a, "target", door));
            // The player collider sits on layer 6; the glove in the next step, left on the default
            // layer, does not open the door.
            var player = new GameObject("Player") { layer = 6 }.AddComponent<CapsuleCollider>();
            EngineLoop.RunFrame();
            Assert.True(door.GetCurrentAnimatorStateInfo(0).IsName("Closed"));
            Assert.Equal((0, 1), (openings, closings));

            // The door moves in the animation update after the trigger: once, however long she stays.
            area.SendMessage("OnTriggerEnter", new GameObject("Glove").AddComponent<BoxCollider>());
            EngineLoop.RunFrame();
            Assert.Equal(0, openings);
            area.SendMessage("OnTriggerEnter", player);
            // Still no opening right after the player's enter: the state changes only in a later
            // frame's animation update.
            Assert.Equal(0, openings);
            // Three frames in the Opened state still give one opening, as the event fires on entry
            // only.
            EngineLoop.RunFrames(3);
            Assert.True(door.GetCurrentAnimatorStateInfo(0).IsName("Opened"));
            Assert.Equal((1, 1), (openings, closings));

            // Leaving the area drops the door back to Closed within one frame, raising the closed
            // event a second time.
            area.SendMessage("OnTriggerExit", player);
            EngineLoop.RunFrame();
            Assert.True(door.GetCurrentAnimatorStateInfo(0).IsName("Closed"));
            Assert.Equal((1, 2), (openings, closings));
        }

        [Fact]
        public void TheHookLetsGoOfItsExchangerEvenAfterAnotherColliderEnteredIt()
        {
            EngineLoop.Reset();
            new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var hook = new GameObject("Hook").AddComponent<CustomCrochetage>();
            var exchanger = new GameObject("Echangeur").AddComponent<BoxCollider>();
            exchanger.gameObject.AddComponent<VSRemoteControlObjBehaviour>();
            new GameObject("Body").AddComponent<MeshRenderer>().transform.SetParent(exchanger.transform);
            EngineLoop.RunFrame();

            // On entering, the exchanger is parented to the hook, which is how it hangs.
            hook.SendMessage("OnTriggerEnter", exchanger);
            Assert.Same(hook.transform, exchanger.transform.parent);
            // A second collider enters before the release, so the release must still find the
            // exchanger.
            hook.SendMessage("OnTriggerEnter", new GameObject("Glove").AddComponent<BoxCollider>());
            // With canHang off, the next frame unparents the exchanger.
            hook.canHang = false;
            EngineLoop.RunFrame();
            Assert.Null(exchanger.transform.parent);
        }

        [Fact]
        public void ThePushingButtonLightsUnderTheHandAndADesktopClickPushesIt()
        {
            VSPlayer player = AvatarTests.StandingPlayer(vr: false);
            GlobalManager global = GlobalManager.Instance;
            var pushes = 0;
            var button = Make<PushingButtonBehaviour>("Screenshot button", b =>
            {
                Renderer(b.gameObject, Color.white);
                // After the first frame the material shows _color, not the renderer's white.
                Set(b, "_color", Color.gray);
                Set(b, "m_hoveredColor", Color.cyan);
                b._push.AddListener(() => pushes++);
            });
            var material = button.GetComponent<MeshRenderer>().materials[0];
            Hand hand = player.leftHand; // the desktop hand
            try
            {
                EngineLoop.RunFrame();
                Assert.Equal(Color.gray, material.color);
                button.SendMessage("HandHoverUpdate", hand);
                Assert.Equal(Color.cyan, material.color);

                // Taken and let go at once, it is a click; held longer than 0.2 s, it is not.
                hand.AttachObject(button.gameObject, GrabTypes.Trigger);
                hand.DetachObject(button.gameObject);
                Assert.Equal(1, pushes);
                hand.AttachObject(button.gameObject, GrabTypes.Trigger);
                // 250 ms exceeds the 0.2 s limit, so this detach adds no push and the count stays
                // 1.
                System.Threading.Thread.Sleep(250);
                hand.DetachObject(button.gameObject);
                Assert.Equal(1, pushes);

                // Hover end puts the idle _color back.
                button.SendMessage("OnHandHoverEnd", hand);
                Assert.Equal(Color.gray, material.color);
            }
            finally
            {
                // The global manager is destroyed even when an assertion above fails.
                UnityEngine.Object.DestroyImmediate(global.gameObject);
            }
        }
    }
}
