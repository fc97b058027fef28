using System;
using System.Reflection;
using Script;
using Script.Interaction.SelectionSystem;
using Script.Interaction.Whiteboard;
using Script.Licensing.Cryptlex;
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The whiteboard pencils behind the licence gate, in the main scene: the engine's contacts of the
    /// pencil tip with the board ("Cube") are raised here as the physics engine would raise them.
    /// </summary>
    public class PencilTests
    {
        public PencilTests()
        {
            PlayerTests.ForgetSingletons(inputManager: false);
            EngineLoop.Reset();
        }

        /// <summary>A board: a plane of 10 units at 10 pixels a unit (local x = 5 is pixel 0, x = 0 pixel 50), whose surface is its "Cube".</summary>
        private static (WhiteBoardBehaviour board, Collider surface) Whiteboard()
        {
            var board = EquipmentTests.Make<WhiteBoardBehaviour>("Whiteboard", b =>
            {
                EquipmentTests.Renderer(b.gameObject, Color.white);
                EquipmentTests.Set(b, "m_lengthX", 100);
                EquipmentTests.Set(b, "m_lengthZ", 100);
            });
            // Standing at 1 m, its face towards -z.
            board.transform.SetPositionAndRotation(new Vector3(0f, 1f, 0f), Quaternion.Euler(-90f, 0f, 0f));
            var cube = new GameObject("Cube").AddComponent<BoxCollider>();
            cube.transform.SetParent(board.transform, false);
            cube.size = new Vector3(10f, 0.01f, 10f);
            return (board, cube);
        }

        [Fact]
        public void AnchoredAtTheBoardOnDesktopTheMouseDrawsWithTheHandsTipAlongTheBoard()
        {
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            AvatarTests.PlayerRig(player, vr: false);
            var hand = (VSHand)player.leftHand;
            var (board, surface) = Whiteboard();
            var anchor = new GameObject("Anchor").transform;
            anchor.position = new Vector3(0f, 1f, -1f);
            var controller = EquipmentTests.Make<WhiteboardDesktopController>("Whiteboard desktop", c =>
            {
                EquipmentTests.Set(c, "m_anchorForDesktopTransform", anchor);
                EquipmentTests.Set(c, "m_anchorForAnchorageNotification", anchor);
                var notification = new GameObject("Anchorage notification");
                notification.SetActive(false);
                EquipmentTests.Set(c, "m_prefabForAnchorageNotification", notification);
                var black = new GameObject("Black").AddComponent<Button>();
                black.image = black.gameObject.AddComponent<Image>();
                EquipmentTests.Set(c, "m_blackButton", black);
                EquipmentTests.Set(c, "m_minDistanceForInteraction", 3f);
            });
            EngineLoop.RunFrames(2);
            // The start parks the player away until a project is loaded: it stands at the board here.
            player.transform.position = Vector3.zero;
            EngineLoop.RunFrames(2);

            // Close to the board the player is offered the anchorage, and takes it with F.
            Assert.Equal(1, anchor.childCount);
            Input.SetKey(KeyCode.F, true);
            EngineLoop.RunFrames(2);
            Input.SetKey(KeyCode.F, false);
            var pencil = hand.GetComponent<DesktopPencilBehaviour>();
            Assert.NotNull(pencil);
            Assert.True(Vector3.Distance(new Vector3(0f, 1f, -1f), player.hmdTransform.position) < 1e-4f);

            // The hand follows the mouse over the board; the mouse pressed, then moved across it from x = 1 to x = -1.
            var collider = hand.GetComponent<SphereCollider>();
            Collision Contact() => new Collision(surface, new ContactPoint(hand.transform.position, Vector3.back, collider, surface));
            Camera camera = player.GetCurrentDesktopCamera();
            Input.mousePosition = camera.WorldToScreenPoint(new Vector3(1f, 1f, 0f));
            EngineLoop.RunFrame();
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.RunFrame();
            pencil.OnCollisionStay(Contact());
            for (int i = 1; i <= 6; i++)
            {
                Input.mousePosition = camera.WorldToScreenPoint(new Vector3(1f - i / 3f, 1f, 0f));
                EngineLoop.RunFrame();
                pencil.OnCollisionStay(Contact());
            }
            Input.SetKey(KeyCode.Mouse0, false);
            Input.mousePosition = Vector3.zero;

            // Black (the controller's colour) from x = 1 to x = -1: pixels 40 to 60 of the middle row.
            Assert.Equal(Color.black, board.m_texture.GetPixel(45, 50));
            Assert.Equal(Color.black, board.m_texture.GetPixel(58, 50));
            Assert.NotEqual(Color.black, board.m_texture.GetPixel(30, 50));
            Assert.NotEqual(Color.black, board.m_texture.GetPixel(50, 70));

            // Escape gives the hand back: its pencil goes.
            Input.SetKey(KeyCode.Escape, true);
            EngineLoop.RunFrames(2);
            Input.SetKey(KeyCode.Escape, false);
            EngineLoop.RunFrame();
            Assert.Null(hand.GetComponent<DesktopPencilBehaviour>());
        }

        [Fact]
        public void InVrThePencilHeldOnTheBoardStaysOnItsPlaneAndDrawsWhereItsTipGoes()
        {
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            AvatarTests.PlayerRig(player, vr: true);
            var hand = (VSHand)player.rightHand;
            var (board, surface) = Whiteboard();
            EquipmentTests.Set(board, "m_distanceForBeingFixedToPlane", 0.001f);
            EquipmentTests.Set(board, "m_distanceForBeingOutOfPlane", 0.3f);
            // A pencil: its body, and its tip 10 cm ahead of it, in red.
            var pencil = EquipmentTests.Make<PencilBehaviour>("Pencil", p =>
            {
                p.gameObject.AddComponent<DefaultSelectionnable>();
                var tip = new GameObject("pointe");
                tip.transform.SetParent(p.transform, false);
                tip.transform.localPosition = new Vector3(0f, 0f, 0.1f);
                EquipmentTests.Renderer(tip, Color.white);
                tip.AddComponent<SphereCollider>().radius = 0.005f;
                EquipmentTests.Set(p, "m_pointeTrForFixingAndWriting", tip.transform);
                EquipmentTests.Set(p, "m_rings", new GameObject[0]);
                p.m_colorV2 = 2;
            });
            EngineLoop.RunFrames(2);

            // Held in the hand, its tip touches the board at x = 1.
            hand.transform.position = new Vector3(1f, 1f, -0.1f);
            hand.AttachObject(pencil.gameObject, Valve.VR.InteractionSystem.GrabTypes.Pinch, Valve.VR.InteractionSystem.Hand.AttachmentFlags.ParentToHand);
            pencil.transform.localPosition = Vector3.zero;
            Transform tip = pencil.transform.Find("pointe");
            pencil.OnCollisionEnter(new Collision(surface, new ContactPoint(tip.position, Vector3.back, tip.GetComponent<Collider>(), surface)));
            Assert.False(hand.IsHandFollowUpdateEnabled);

            // The hand goes along the board and 2 cm into it: the pencil stays on the board's plane.
            for (int i = 1; i <= 12; i++)
            {
                hand.transform.position = new Vector3(1f - i / 6f, 1f, -0.08f);
                EngineLoop.RunFrame();
            }
            Assert.Equal(0f, tip.position.z, 3);
            Assert.Equal(Color.red, board.m_texture.GetPixel(45, 50));
            Assert.Equal(Color.red, board.m_texture.GetPixel(58, 50));
            Assert.NotEqual(Color.red, board.m_texture.GetPixel(30, 50));

            // Taken away from the board (after its 0.2 s of real time fixed), it comes off its plane and the hand follows its tracking again.
            System.Threading.Thread.Sleep(250);
            EngineLoop.RunFrame();
            hand.transform.position = new Vector3(-1f, 1f, -1f);
            EngineLoop.RunFrames(20);
            Assert.True(hand.IsHandFollowUpdateEnabled);
        }
    }
}
