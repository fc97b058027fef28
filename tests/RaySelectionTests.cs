using System;
using System.Reflection;
using Photon.Pun;
using Script;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Licensing.Cryptlex;
using Script.Tools.InfobulleNova;
using Script.UserMovement;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using VS.Interaction.SelectionSystem;
using Xunit;
using static Script.UserMovement.MoveManager;

namespace Tests
{
    /// <summary>The selection under a hand's ray and its sharing in a room, behind the licence gate, in the main scene's VR player.</summary>
    public class RaySelectionTests
    {
        /// <summary>The main scene, built on the frame loop's context (what its scripts start asynchronously runs on the loop).</summary>
        private static GlobalManager VrScene()
        {
            PlayerTests.ForgetSingletons();
            EngineLoop.Reset();
            GlobalManager global = MainScene.Build();
            EquipmentTests.Set(VSPlayer.Instance, "m_currentCameraMode", 0);
            EquipmentTests.Set(VSPlayer.Instance, "m_initializationState", 3);
            return global;
        }

        [Fact]
        public void TheHandsRayOnAToolSelectsItWhileTheGrabIsHeldAndThePressActivatesIt()
        {
            GlobalManager global = VrScene();
            // The right hand, its ray along its right axis over the UI layer.
            var hand = (VSHand)VSPlayer.Instance.rightHand;
            hand.transform.position = new Vector3(0f, 1f, 0f);
            // The teleport tool of the hand menu, 1 m to the right of the hand.
            var tool = EquipmentTests.Make<NavigationToolBehaviour>("Teleport tool", t =>
            {
                t.gameObject.layer = LayerMask.NameToLayer("UI");
                t.gameObject.tag = "VR_IHM";
                t.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
                t.gameObject.AddComponent<Rigidbody>();
                EquipmentTests.Renderer(t.gameObject, Color.white);
                EquipmentTests.Set(t, "m_soundOnActivation", t.gameObject.AddComponent<AudioSource>());
                t.navigationMode = MovementMode.Teleportation;
            });
            tool.transform.position = new Vector3(1f, 1f, 0f);
            hand.NavigationHolder.SelectedNavMode = MovementMode.HorizontalNavigation;
            EngineLoop.RunFrames(3);
            Assert.True(hand.RaycastForUI.enabled);
            Assert.False(hand.RaycastForUI.IsSomethingSelected());

            InputManager.Instance.Grab.SetStatePowerwall(SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrames(2);
            Assert.True(hand.RaycastForUI.IsSomethingSelected());
            Assert.Equal(SelectionInfo.State.Selected, global.UserManager.GetSelectionInfo(tool.gameObject).state);
            Assert.Equal(MovementMode.Teleportation, hand.NavigationHolder.SelectedNavMode);
        }

        /// <summary>One press of the grab: down for two frames, then up for two.</summary>
        private static void Press()
        {
            InputManager.Instance.Grab.SetStatePowerwall(SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrames(2);
            InputManager.Instance.Grab.SetStatePowerwall(SteamVR_Input_Sources.RightHand, false);
            EngineLoop.RunFrames(2);
        }

        /// <summary>A TMP text field of a world panel (its UI layer and tag, its collider), with its keyboard set by <paramref name="keyboard"/>.</summary>
        private static VrInputfield TmpField(Action<VrInputfield> keyboard) => EquipmentTests.Make<VrInputfield>("Name field", f =>
        {
            f.gameObject.layer = LayerMask.NameToLayer("UI");
            f.gameObject.tag = "VR_IHM";
            f.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            f.m_tmpInputField = f.gameObject.AddComponent<TMPro.TMP_InputField>();
            f.m_tmpInputField.textComponent = f.gameObject.AddComponent<TMPro.TextMeshPro>();
            EquipmentTests.Set(f, "m_isUsingTmpInputField", true);
            keyboard(f);
        });

        [Fact]
        public void APressOnTheKeyboardKeepsTheFieldTheRaySelectedAndAPressBesideItUnselectsIt()
        {
            VrScene();
            // A text field at 1 m, and below it the keyboard bound to it: its key's collider hangs on the keyboard's body.
            var field = TmpField(f => f.m_keyboard = EquipmentTests.Make<KeyboardController>("Keyboard", k => k.gameObject.AddComponent<Rigidbody>()));
            field.transform.position = new Vector3(1f, 1f, 0f);
            var key = new GameObject("Key A") { layer = LayerMask.NameToLayer("UI"), tag = "VR_IHM" };
            key.transform.SetParent(field.m_keyboard.transform, false);
            key.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            field.m_keyboard.transform.position = new Vector3(1f, 0.5f, 0f);
            // The right hand, its ray pointing along the world's right axis.
            var hand = (VSHand)VSPlayer.Instance.rightHand;
            HandRaycastForUI ray = hand.RaycastForUI;
            hand.transform.position = new Vector3(0f, 1f, 0f);
            EngineLoop.RunFrame();

            Press();
            Assert.True(field.IsSelected);
            Assert.True(field.m_tmpInputField.isFocused);

            hand.transform.position = new Vector3(0f, 0.5f, 0f);
            Press();
            Assert.True(field.IsSelected);

            // Beside it, on the panel's untagged background (the hand's ray stays on over the UI).
            var background = new GameObject("Panel background") { layer = LayerMask.NameToLayer("UI") };
            background.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            background.transform.position = new Vector3(1f, 3f, 0f);
            hand.transform.position = new Vector3(0f, 3f, 0f);
            Press();
            Assert.False(field.IsSelected);
            Assert.False(field.m_tmpInputField.isFocused);
            Assert.False(ray.IsSomethingSelected());
        }

        [Fact]
        public void APressOnAFieldWhoseKeyboardIsSpawnedFromAPrefabOpensOneForIt()
        {
            VrScene();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var keyboard = EquipmentTests.Make<KeyboardController>("Keyboard", null, prefabs.transform);
            // A text field at 1 m before the right hand's ray, with no keyboard until one is spawned for it.
            var field = TmpField(f => EquipmentTests.Set(f, "keyboardPrefab", keyboard.gameObject));
            field.transform.position = new Vector3(1f, 1f, 0f);
            VSPlayer.Instance.rightHand.transform.position = new Vector3(0f, 1f, 0f);
            EngineLoop.RunFrame();

            Press();
            Assert.True(field.IsSelected);
            Assert.True(field.m_keyboard.gameObject.activeInHierarchy);
        }

        [Fact]
        public void OnDesktopTheMouseReleasedOverADropdownOpensItThroughTheDesktopRay()
        {
            VrScene();
            VSPlayer player = VSPlayer.Instance;
            AvatarTests.PlayerRig(player, vr: false);
            // The desktop hand, following the mouse, with its ray over the UI layer.
            var hand = (VSHand)player.leftHand;
            // A dropdown of a world panel, 2 m before the desktop camera.
            Camera camera = player.GetCurrentDesktopCamera();
            var dropdown = EquipmentTests.Make<VrDropDown>("Dropdown", d =>
            {
                d.gameObject.layer = LayerMask.NameToLayer("UI");
                d.gameObject.tag = "VR_IHM";
                d.gameObject.AddComponent<RectTransform>();
                d.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.1f);
            });
            dropdown.AddOptions(new System.Collections.Generic.List<string> { "Nuage", "Maquette" });
            dropdown.transform.position = camera.transform.position + new Vector3(0f, 0f, 2f);
            Input.mousePosition = camera.WorldToScreenPoint(dropdown.transform.position);
            EngineLoop.RunFrames(3);
            Assert.True(hand.RaycastForUI.enabled);

            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.RunFrames(2);
            Assert.False(dropdown.IsExpanded);
            Input.SetKey(KeyCode.Mouse0, false);
            EngineLoop.RunFrames(2);
            Assert.True(dropdown.IsExpanded);
            Assert.True(hand.RaycastForUI.IsSomethingSelected());
        }

        [Fact]
        public void InARoomGrabbingASelectionnableTakesItsControlForThisUserAndLettingGoReleasesIt()
        {
            VrScene();
            PhotonNetwork.Disconnect();
            EngineLoop.RunFrame(); // the lobby's menu hears of it before the new connection
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.CreateRoom("Review");
            // A networked valve, last moved by another user.
            var valve = EquipmentTests.Make<DefaultSelectionnable>("Valve", s =>
            {
                s.gameObject.AddComponent<BoxCollider>();
                s.gameObject.AddComponent<Rigidbody>();
                s.gameObject.AddComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Takeover;
            });
            PhotonView view = valve.GetPhotonView();
            view.TransferOwnership(PhotonNetwork.LocalPlayer.ActorNumber + 1);
            Hand hand = VSPlayer.Instance.rightHand;
            EngineLoop.RunFrame();

            hand.AttachObject(valve.gameObject, GrabTypes.Grip);
            EngineLoop.RunFrames(2);
            Assert.True(view.IsMine);
            Assert.True(valve.IsNetworkedAttached());

            hand.DetachObject(valve.gameObject);
            EngineLoop.RunFrames(2);
            Assert.False(valve.IsNetworkedAttached());
            PhotonNetwork.Disconnect();
        }

        [Fact]
        public void InVrALaserHoveringAPanelOnTheOverlayLayerMovesWithItsHitSphereToThatLayer()
        {
            VrScene();
            int overlay = LayerMask.NameToLayer("HUDOverlay");
            // A tool's laser, its ray along the tool's forward axis onto an overlay panel 1 m ahead.
            GameObject tool = new GameObject("Laser tool"), hitSphere = new GameObject("Hit sphere");
            var laser = EquipmentTests.Make<LaserPointer>("Laser", l =>
            {
                EquipmentTests.Set(l, "m_infoBubbleDisplayer", UnityEngine.Object.FindObjectOfType<InfoBubbleDisplayer>());
                EquipmentTests.Set(l, "m_hitSpherePointer", hitSphere);
                EquipmentTests.Set(l, "m_hoveringTooltipLayerMask", (LayerMask)(1 << overlay));
            }, tool.transform);
            var panel = new GameObject("Overlay panel") { layer = overlay, tag = "VR_HUD" };
            panel.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.1f);
            panel.transform.position = new Vector3(0f, 0f, 1f);
            EngineLoop.RunFrames(2);
            Assert.Equal(overlay, laser.gameObject.layer);
            Assert.Equal(overlay, hitSphere.layer);
        }
    }
}
