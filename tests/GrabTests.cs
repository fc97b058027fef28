using System.Reflection;
using Script;
using Script.General.Managers;
using Script.Interaction.PhysicsScripts;
using Script.Interaction.UI;
using Script.Segmentation;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class GrabTests : System.IDisposable
    {
        private GlobalManager m_program;

        // The envelope is kept in today's session of the program's project: the session goes with the test.
        public void Dispose()
        {
            if (m_program != null) SessionLibraryTests.DeleteSessionFolder(m_program, m_program.SessionManager.GetCurrentDE());
        }

        // A serialized field, set as the scene's prefab would have it.
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        /// <summary>A hand of the main scene's player, started in VR at the origin, put where the test holds it.</summary>
        private static Hand PlaceHand(Hand hand, Vector3 position)
        {
            hand.transform.position = position;
            return hand;
        }

        internal static void Grip(Hand hand, bool pressed)
        {
            InputManager.Instance.GrabGrip.SetStatePowerwall(hand.handType, pressed);
            EngineLoop.RunFrames(2);
        }

        private static (GameObject parent, RotableWithFixPlaceInSpaceBehaviour rotable) CreateRotable(bool resizable)
        {
            AvatarTests.StandingPlayer();
            var parent = new GameObject("table");
            var go = new GameObject("rotable");
            go.transform.SetParent(parent.transform, false);
            go.AddComponent<BoxCollider>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<Interactable>();
            go.AddComponent<Rescalable>();
            var rotable = go.AddComponent<RotableWithFixPlaceInSpaceBehaviour>();
            rotable.attachmentFlags = Hand.AttachmentFlags.TurnOnKinematic;
            SetField(rotable, "m_isResizable", resizable);
            EngineLoop.RunFrame();
            return (parent, rotable);
        }

        [Fact]
        public void AGrippedRotableTurnsAroundItsCentreAndStaysInPlace()
        {
            var (_, rotable) = CreateRotable(false);
            var right = PlaceHand(VSPlayer.Instance.rightHand, new Vector3(0.4f, 0f, 0f));
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second
            Assert.Same(rotable.interactable, right.hoveringInteractable);

            Grip(right, true);
            Assert.True(right.ObjectIsAttached(rotable.gameObject));
            Assert.True(rotable.attached);

            // The hand goes round the vertical axis by 90 degrees: the object turns with it, in place.
            right.transform.position = new Vector3(0f, 0f, -0.4f);
            EngineLoop.RunFrames(2);
            Assert.Equal(Vector3.zero, rotable.transform.position);
            Assert.Equal(90f, rotable.transform.eulerAngles.y, 1);

            Grip(right, false);
            Assert.False(rotable.attached);
        }

        [Fact]
        public void ASecondHandGripRescalesByTheChangeOfDistanceBetweenTheHands()
        {
            var (_, rotable) = CreateRotable(true);
            var right = PlaceHand(VSPlayer.Instance.rightHand, new Vector3(0.2f, 0.1f, 0f));
            EngineLoop.RunFrames(10);
            Grip(right, true);
            Assert.True(right.ObjectIsAttached(rotable.gameObject));

            var left = PlaceHand(VSPlayer.Instance.leftHand, new Vector3(-0.2f, 0.1f, 0f));
            EngineLoop.RunFrames(10);
            Assert.Same(rotable.interactable, left.hoveringInteractable);
            Grip(left, true);

            // 0.4 m apart at the start, 0.6 m now: 1 + 0.2 / 0.8 = 1.25 on every axis.
            left.transform.position = new Vector3(-0.4f, 0.1f, 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(1.25f, rotable.transform.localScale.x, 3);
            Assert.Equal(1.25f, rotable.transform.localScale.z, 3);
        }

        [Fact]
        public void ACutEnvelopeGrippedWithBothHandsShowsItsSizeWhileResized()
        {
            AvatarTests.StandingPlayer();
            m_program = GlobalManager.Instance;
            // A segmentation envelope from the host's prefab, made grabbable and resizable as its cut completes.
            var envelope = Object.Instantiate(m_program.GetResources().SegmentationItemPrefab).GetComponent<SegmentationItemBehaviour>();
            envelope.Initialize(new VsDeSegmentationItem { Name = "envelope", EnvelopeType = SegmentationItemBehaviour.SegmentationEnvelopeType.Cube });
            envelope.Interactable = true;
            var right = PlaceHand(VSPlayer.Instance.rightHand, new Vector3(0.2f, 0.1f, 0f));
            EngineLoop.RunFrames(10);
            Grip(right, true);
            var left = PlaceHand(VSPlayer.Instance.leftHand, new Vector3(-0.2f, 0.1f, 0f));
            EngineLoop.RunFrames(10);
            Grip(left, true);

            // 0.4 m apart at the start, 0.8 m now: the envelope is 1.5 times its size, and its readout says so.
            left.transform.position = new Vector3(-0.6f, 0.1f, 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(1.5f, envelope.CurrentEnvelope.transform.localScale.x, 3);
            GameObject readout = GameObject.Find("ResizeUI (envelope)");
            Assert.True(readout.activeSelf);
            Assert.Equal("x1.5", readout.GetComponentInChildren<TMPro.TextMeshPro>().text);

            // Released, the readout goes.
            Grip(left, false);
            Grip(right, false);
            Assert.False(readout.activeSelf);
        }

        /// <summary>
        /// The main scene, its player in VR or on desktop, and a model that shows its collisions without markers, with the
        /// highlight material of the resources asset.
        /// </summary>
        private static (Model3DInfo model, Material highlight) ModelShowingCollisions(bool vr)
        {
            AvatarTests.StandingPlayer(vr);
            Material highlight = GlobalManager.Instance.GetResources().HoverCollisionMaterial = new Material(Shader.Find("Standard"));
            Model3DInfo model = InfoBubbleTests.Model("pump", Vector3.zero);
            model.gameObject.AddComponent<ModelCollisionVisualisation>().m_showSphere = false;
            EngineLoop.RunFrame();
            return (model, highlight);
        }

        [Fact]
        public void AModelTouchingAnotherStaysHighlightedWhileTheTouchLastsWithItsMarkersOff()
        {
            var (model, highlight) = ModelShowingCollisions(vr: true);
            Collider wall = InfoBubbleTests.Model("wall", Vector3.right).GetComponent<Collider>();

            // The engine reports the touch each frame for 2 s: the contact is kept through the sweeps of stale ones.
            for (int frame = 0; frame < 20; frame++)
            {
                model.SendMessage("OnTriggerStay", wall);
                System.Threading.Thread.Sleep(100);
                EngineLoop.RunFrame(0.1f);
                Assert.Same(highlight, model.GetComponent<Renderer>().sharedMaterial);
            }
        }

        [Fact]
        public void AModelLetGoByTheDesktopHandIsHighlightedAgainWhenThePlayerTouchesIt()
        {
            var (model, highlight) = ModelShowingCollisions(vr: false);
            Hand desktopHand = VSPlayer.Instance.rig2DFallback.GetComponentInChildren<Hand>(true);
            desktopHand.AttachObject(model.gameObject, GrabTypes.Grip);
            desktopHand.DetachObject(model.gameObject);

            // Let go, the model no longer ignores the player's own colliders.
            model.SendMessage("OnTriggerStay", VSPlayer.Instance.headCollider);
            Assert.Same(highlight, model.GetComponent<Renderer>().sharedMaterial);
        }
    }
}
