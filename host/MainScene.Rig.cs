// The player rig's parts that the player prefab holds in the scene file (not here), laid out as the code reads
// them: the VR hands (their pose, UI ray, navigation holder and watch) and the desktop hand, the avatars' fallback
// hand posers and rigging targets, the VR rig's head and body colliders, the PowerWall's Stereo3D on the VR
// camera, the player's detection and headset action. The art is not here: each part is a blank placeholder
// carrying the components the code reads.
using System.Collections.Generic;
using Script;
using Script.Detection;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Nova;
using Script.UserMovement;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;

public static partial class MainScene
{
    /// <summary> The rig's parts on the player that BuildPlayer lays out. </summary>
    private static void BuildRig(VSPlayer player)
    {
        Transform vrRig = player.rigSteamVR.transform, desktopRig = player.rig2DFallback.transform;
        Transform vrCamera = vrRig.Find("VR Camera"), desktopCamera = desktopRig.Find("Desktop Camera");
        GameObject Part(string name, Transform parent, params System.Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent, false);
            return go;
        }

        VSHand left = VrHand(vrRig, SteamVR_Input_Sources.LeftHand), right = VrHand(vrRig, SteamVR_Input_Sources.RightHand);
        left.otherHand = right;
        right.otherHand = left;
        // The desktop hand follows the mouse from the desktop camera, with its UI ray.
        var desktopHand = Part("FallbackHand", desktopRig, typeof(SteamVR_Behaviour_Pose), typeof(Rigidbody)).AddComponent<VSHand>();
        desktopHand.GetComponent<Rigidbody>().isKinematic = true;
        desktopHand.noSteamVRFallbackCamera = desktopCamera.GetComponent<Camera>();
        Set(desktopHand, "m_isForDesktopUse", true);
        var desktopRay = desktopHand.gameObject.AddComponent<HandRaycastForUiDesktop>();
        desktopRay.enabled = false;
        Set(desktopHand, "m_raycastForUI", desktopRay);
        Set(desktopHand, "m_raycastHoverMask", (LayerMask)LayerMask.GetMask("UI"));
        player.hands = new Hand[] { left, right, desktopHand };
        Set(player, "m_vsLeftHand", left);
        Set(player, "m_vsRightHand", right);

        // The head and body colliders of the VR rig, which follow the VR camera.
        var head = Part("HeadCollider", vrCamera, typeof(SphereCollider));
        head.layer = LayerMask.NameToLayer("Player");
        player.headCollider = head.GetComponent<SphereCollider>();
        var body = Part("BodyCollider", vrRig, typeof(CapsuleCollider), typeof(BodyCollider));
        body.layer = LayerMask.NameToLayer("Player");
        body.GetComponent<BodyCollider>().head = vrCamera;
        Set(player, "m_vrBodyCollider", body.GetComponent<CapsuleCollider>());
        // The PowerWall's stereo plug-in on the VR camera, off until the PowerWall streams.
        vrCamera.gameObject.AddComponent<Stereo3D>().enabled = false;

        // The avatars' arm and head targets (VR and desktop) and the poser of a hand that has no skeleton pose.
        foreach (string target in new[] { "m_vrIkLeftArmTarget", "m_vrIkRightArmTarget", "m_vrIkHeadTarget", "m_vrHalfBodyHeadTarget" })
            Set(player, target, Part(target.Substring(2), target.Contains("Head") ? vrCamera : vrRig).transform);
        foreach (string target in new[] { "m_riggingLeftArmDesktopTarget", "m_riggingRightArmDesktopTarget", "m_riggingHeadDesktopTarget" })
            Set(player, target, Part(target.Substring(2), target.Contains("Head") ? desktopCamera : desktopRig).transform);
        Set(player, "m_leftRpmFallbackPoser", Part("Left fallback poser", player.transform, typeof(SteamVR_Skeleton_Poser)).GetComponent<SteamVR_Skeleton_Poser>());
        Set(player, "m_rightRpmFallbackPoser", Part("Right fallback poser", player.transform, typeof(SteamVR_Skeleton_Poser)).GetComponent<SteamVR_Skeleton_Poser>());

        player.headsetOnHead = new SteamVR_Action_Boolean("/actions/default/in/HeadsetOnHead");
        // The detection around the player: hover-only models near the head, small models near the hands, measures in reach.
        var detection = Part("Player detection", player.transform).AddComponent<PlayerDetection>();
        void Detect(string prefix, string layer, float radius, float frequency)
        {
            Set(detection, $"m_{prefix}LayerToDetect", (LayerMask)LayerMask.GetMask(layer));
            Set(detection, $"m_{prefix}DetectionRadius", radius);
            Set(detection, $"m_{prefix}Tranches", new List<DetectionSphere.Tranche> { new DetectionSphere.Tranche { Min = 0f, Max = radius, Name = "Near", TransparencyAlpha = 1f } });
            Set(detection, $"m_{prefix}Frequency", frequency);
        }
        Detect("3d", "3D_Models_World", 10f, 0.5f);
        Detect("mesh3d", "3D_Models_World", 1f, 0.2f);
        Detect("ui", "UI", 5f, 0.5f);
        Set(player, "m_playerDetection", detection);
    }

    /// <summary> A VR hand: its pose, its UI ray (switched on when UI is in reach), its navigation holder, its force
    /// debug line and its watch (the hand menu, whose categories are the menu's own). </summary>
    private static VSHand VrHand(Transform vrRig, SteamVR_Input_Sources type)
    {
        var go = new GameObject(type.ToString(), typeof(SteamVR_Behaviour_Pose), typeof(NavigationHolder));
        go.transform.SetParent(vrRig, false);
        var hand = go.AddComponent<VSHand>();
        hand.handType = type;
        var ray = go.AddComponent<HandRaycastForUI>();
        ray.enabled = false;
        Set(hand, "m_raycastForUI", ray);
        Set(hand, "m_raycastHoverMask", (LayerMask)LayerMask.GetMask("UI"));
        foreach (string part in new[] { "Force debug", "Watch", "Lost focus" })
        {
            var child = new GameObject(part);
            child.transform.SetParent(go.transform, false);
            child.SetActive(false);
        }
        Set(hand, "m_forceDebugGO", go.transform.Find("Force debug").gameObject.AddComponent<LineRenderer>().gameObject);
        Set(hand, "m_novaHandMenuController", go.transform.Find("Watch").gameObject.AddComponent<NovaHandMenuController>());
        hand.applicationLostFocusObject = go.transform.Find("Lost focus").gameObject;
        return hand;
    }
}
