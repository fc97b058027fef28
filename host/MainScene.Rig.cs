// The player rig's parts that the player prefab holds in the scene file (not here), laid out as the code reads
// them: the VR hands (their pose, UI ray, navigation holder, watch and tooltip) and the desktop hand, the avatars'
// fallback hand posers and rigging targets, the VR rig's head and body colliders, the physical walk, the audio listener, the PowerWall's Stereo3D on the
// VR camera, the player's detection and headset action, the info bubbles, the key plan's
// user icon, the desktop camera's third-person camera, the photo mode's fader, the teleport and the human-height
// tool. The art is not here: each part is a blank placeholder carrying the components the code reads.
using System.Collections.Generic;
using Script;
using Nova;
using Script.Detection;
using Script.IHM;
using Script.IHM.Plan;
using Script.IHM.Scroll;
using Script.Interaction;
using Script.Interaction.Nav;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Interaction.UI;
using Script.Nova;
using Script.Tools.InfobulleNova;
using Script.UserMovement;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using VS.Interaction.Nav;
using WorldSpaceTransitions;

public static partial class MainScene
{
    /// <summary> The rig's parts on the player that BuildPlayer lays out. </summary>
    private static void BuildRig(VSPlayer player)
    {
        Transform vrRig = player.rigSteamVR.transform, desktopRig = player.rig2DFallback.transform;
        Transform vrCamera = vrRig.Find("VRCamera"), desktopCamera = desktopRig.Find("Desktop Camera");

        // The info bubbles, a displayer for each hand (each keeps the model its hand hovers), updated before the hands: on the
        // mouse's release they judge the click that the desktop hand reads.
        // The row of their information lists, and the info-action tiles' tablet that their button spawns in VR.
        GameObject row = InformationRow(), infoActions = Prefab("InfoActionsTabletPrefab", typeof(RectTransform));
        InfoActionsTablet(infoActions);
        GameObject bubble = InfoBubblePrefab(row, infoActions), segmentationBubble = SegmentationBubblePrefab(row, infoActions);
        // The label with its name that a hovered model shows in the hover and manipulation modes, until a click opens its bubble.
        var label = Prefab("Hover label", typeof(LineRenderer)).AddComponent<Tooltip3DSurvol>();
        Set(label, "m_name", NewChild("Name", label.transform).AddComponent<TextMeshPro>());
        var bubbles = new InfoBubbleDisplayer[3];
        for (int i = 0; i < bubbles.Length; i++)
        {
            bubbles[i] = NewChild("Info bubbles", player.transform).AddComponent<InfoBubbleDisplayer>();
            Set(bubbles[i], "m_infoBubblePrefab", bubble);
            Set(bubbles[i], "m_infoBubbleSegmentationPrefab", segmentationBubble);
            Set(bubbles[i], "m_infoBubblePrefabSurvol", label.gameObject);
        }
        VSHand left = VrHand(vrRig, SteamVR_Input_Sources.LeftHand), right = VrHand(vrRig, SteamVR_Input_Sources.RightHand);
        left.otherHand = right;
        right.otherHand = left;
        // The desktop hand follows the mouse from the desktop camera, with its UI ray and its navigation holder.
        var desktopHand = NewChild("FallbackHand", desktopRig, typeof(SteamVR_Behaviour_Pose), typeof(Rigidbody)).AddComponent<VSHand>();
        desktopHand.GetComponent<Rigidbody>().isKinematic = true;
        desktopHand.noSteamVRFallbackCamera = desktopCamera.GetComponent<Camera>();
        Set(desktopHand, "m_isForDesktopUse", true);
        Set(desktopHand, "m_navigationHolder", desktopHand.gameObject.AddComponent<DesktopNavigationHolder>());
        desktopHand.hoverLayerMask = ~LayerMask.GetMask("Octree Displayed", "Ignore Raycast"); // the mouse ray passes the cloud's node boxes (its points are picked) and what rays skip, as Unity's default raycast layers do
        var desktopRay = desktopHand.gameObject.AddComponent<HandRaycastForUiDesktop>();
        desktopRay.enabled = false;
        Set(desktopHand, "m_raycastForUI", desktopRay);
        Set(desktopHand, "m_raycastHoverMask", (LayerMask)LayerMask.GetMask("UI"));
        desktopHand.applicationLostFocusObject = NewChild("Lost focus", desktopHand.transform); // hidden on each switch of mode
        desktopHand.applicationLostFocusObject.SetActive(false);
        player.hands = new Hand[] { left, right, desktopHand };
        Set(player, "m_vsLeftHand", left);
        Set(player, "m_vsRightHand", right);

        // The audio listener, which the start and each switch of mode put under the camera in use.
        player.audioListener = NewChild("Audio listener", vrCamera).transform;
        // The head and body colliders of the VR rig, which follow the VR camera.
        var head = NewChild("HeadCollider", vrCamera, typeof(SphereCollider));
        head.layer = LayerMask.NameToLayer("Player");
        player.headCollider = head.GetComponent<SphereCollider>();
        var body = NewChild("BodyCollider", vrRig, typeof(CapsuleCollider), typeof(BodyCollider));
        body.layer = LayerMask.NameToLayer("Player");
        body.GetComponent<BodyCollider>().head = vrCamera;
        Set(player, "m_vrBodyCollider", body.GetComponent<CapsuleCollider>());
        // The physical walk: the player's rigid body, which the move manager's Realistic mode pushes, the stair climber beside
        // it and the VR hands' physics that a switch of the physical mode updates.
        foreach (VSHand hand in new[] { left, right })
            Set(hand, "m_vsHandPhysics", hand.gameObject.AddComponent<VsHandPhysics>());
        player.gameObject.AddComponent<StairClimb>();
        var walk = player.gameObject.AddComponent<PhysicMovingBehaviour>();
        Set(walk, "m_rigidBody", player.gameObject.AddComponent<Rigidbody>());
        Set(walk, "m_leftHandPhysics", left.VsHandPhysics);
        Set(walk, "m_rightHandPhysics", right.VsHandPhysics);
        // The PowerWall's stereo plug-in on the VR camera, off until the PowerWall streams.
        vrCamera.gameObject.AddComponent<Stereo3D>().enabled = false;

        // The avatars' arm and head targets (VR and desktop) and the poser of a hand that has no skeleton pose.
        foreach (string target in new[] { "m_vrIkLeftArmTarget", "m_vrIkRightArmTarget", "m_vrIkHeadTarget", "m_vrHalfBodyHeadTarget" })
            Set(player, target, NewChild(target.Substring(2), target.Contains("Head") ? vrCamera : vrRig).transform);
        foreach (string target in new[] { "m_riggingLeftArmDesktopTarget", "m_riggingRightArmDesktopTarget", "m_riggingHeadDesktopTarget" })
            Set(player, target, NewChild(target.Substring(2), target.Contains("Head") ? desktopCamera : desktopRig).transform);
        Set(player, "m_leftRpmFallbackPoser", NewChild("Left fallback poser", player.transform, typeof(SteamVR_Skeleton_Poser)).GetComponent<SteamVR_Skeleton_Poser>());
        Set(player, "m_rightRpmFallbackPoser", NewChild("Right fallback poser", player.transform, typeof(SteamVR_Skeleton_Poser)).GetComponent<SteamVR_Skeleton_Poser>());
        // The desktop camera controller's third-person camera, 2 m behind the head, off until the user switches to it.
        var controller = desktopCamera.GetComponent<VSFallBackCameraController>();
        desktopCamera.gameObject.AddComponent<CameraViewLayerBehaviour>();
        var third = NewChild("Third person camera", desktopCamera, typeof(Camera));
        third.transform.localPosition = new Vector3(0f, 0f, -2f);
        third.SetActive(false);
        Set(controller, "m_thirdViewCamera", third.GetComponent<Camera>());
        Set(controller, "m_firstPersonViewCamera", desktopCamera.GetComponent<Camera>());
        Set(controller, "m_desktopHeadTarget", player.RiggingHeadDesktopTarget);

        player.headsetOnHead = new SteamVR_Action_Boolean("/actions/default/in/HeadsetOnHead");
        // The detection around the player: hover-only models near the head, small models near the hands, measures in reach.
        var detection = NewChild("Player detection", player.transform).AddComponent<PlayerDetection>();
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

        // The info bubbles that the hands open on the models they hover (the hover sampled and voted: under the mouse, at a VR
        // hand's finger tip), a model of the world, of the floor shown on the key plan or copied by the API.
        foreach (VSHand hand in player.hands)
        {
            Set(hand, "m_infoBubbleDisplayer", bubbles[System.Array.IndexOf(player.hands, hand)]);
            Set(hand, "m_overrideHoveringUpdateMethod", true);
            Set(hand, "m_modelLayerMask", (LayerMask)LayerMask.GetMask("3D_Models_World", "3D_Models_Keyplan", "3D_Models_Api"));
        }
        // The user's icon on the key plan, following the camera in use.
        var hint = NewChild("Keyplan user hint", player.transform, typeof(SpriteRenderer)).AddComponent<KeyplanFOVBehaviour>();
        Set(hint, "m_userIcon", hint.GetComponent<SpriteRenderer>());
        hint.m_vrCamera = vrCamera.GetComponent<Camera>();
        hint.m_desktopCamera = desktopCamera.GetComponent<Camera>();
        Set(player, "m_keyplanHint", hint);
        // The desktop photo mode's fader over the overlay canvas.
        var fader = NewChild("Photo mode fader camera", desktopCamera, typeof(Camera)).AddComponent<CameraToRawImage>();
        fader.RawImage = NewChild("Photo mode fader", player.GetOverlayCameraDesktopCanvas().transform, typeof(RectTransform)).AddComponent<RawImage>();
        fader.gameObject.SetActive(false);
        Set(player, "m_PhotoModeFaderCameraDesktop", fader.gameObject);

        // The teleport, which the hands point with, and its pointer's on/off feedback.
        var teleport = new GameObject("Teleporting").AddComponent<VSTeleport>();
        teleport.traceLayerMask = ~LayerMask.GetMask("Player"); // the pointer passes through the player's own colliders
        teleport.onActivateObjectTransform = NewChild("On activate", teleport.transform).transform;
        teleport.onDeactivateObjectTransform = NewChild("On deactivate", teleport.transform).transform;
    }

    /// <summary> The human-height tool that the input manager's action activates. </summary>
    private static VSHumainHeightBehaviour HumanHeightTool() => new GameObject("Human height tool").AddComponent<VSHumainHeightBehaviour>();

    /// <summary> A model's info bubble: its name, its waiting spinner, its body with the model's information and attributes, its
    /// more-information panel, its buttons (toggles), the mask over its edit buttons, its panels (advanced options and
    /// transform, cross section, colour, saved states) with their controllers, the bounding box and chapeau it makes, and the
    /// info-action tiles' tablet that its button spawns in VR. </summary>
    private static GameObject InfoBubblePrefab(GameObject row, GameObject infoActions)
    {
        var tooltip = Prefab("Info bubble", typeof(LineRenderer)).AddComponent<Tooltip3D>();
        tooltip.GetComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Standard")); // its line's colour blinks when it is binned
        tooltip.OnSelectedItemsChanged = new UnityEngine.Events.UnityEvent<IVSBrowsingElement>();
        T Part<T>(string name) where T : Component => NewChild(name, tooltip.transform).AddComponent<T>();
        Set(tooltip, "m_name", Part<TextMeshPro>("Name"));
        Set(tooltip, "m_rotateWhileWaitingGo", NewChild("Waiting", tooltip.transform));
        Set(tooltip, "m_mask", NewChild("Mask", tooltip.transform));
        // Its body lists the model's information and attributes; its more-information panel the advanced ones.
        var body = Part<UIBlock2D>("Body");
        Set(tooltip, "m_body", body);
        Set(tooltip, "m_standardInformationContent", NewChild("Standard information", body.transform).transform);
        Set(tooltip, "m_standardAttributeContent", NewChild("Standard attributes", body.transform).transform);
        GameObject Hidden(string field, bool asBlock, params System.Type[] components)
        {
            var go = NewChild(field.Substring(2), tooltip.transform, components);
            go.SetActive(false);
            Set(tooltip, field, asBlock ? go.AddComponent<UIBlock2D>() : go);
            return go;
        }
        var more = Hidden("m_moreInformations", true);
        Set(tooltip, "m_advancedInformationContent", NewChild("Advanced information", more.transform).transform);
        Hidden("m_footer", true);
        Hidden("m_keyboardGo", false);
        Hidden("m_messageOpenState", false, typeof(UIBlock2D));
        Hidden("m_messageBuildState", false, typeof(UIBlock2D));
        // Its buttons, each a toggle; the colour button shows the model's colour on its block.
        foreach (string button in new[] { "m_arrowUpButton", "m_arrowDownButton", "m_editButton", "m_hideOrShowButton", "m_collisionButton", "m_gravityButton",
                     "m_translationButton", "m_rotationButton", "m_rescaleButton", "m_transparencyButton", "m_transparencyOAButton", "m_advancedOptionsButton",
                     "m_freeButton", "m_freeAdvancedOptionsButton", "m_undoButton", "m_colorButton" })
            Set(tooltip, button, Part<CustomButtonBoolean>(button).GetComponent<Button>());
        tooltip.transform.Find("m_colorButton").gameObject.AddComponent<UIBlock2D>();
        // Its panels, closed until opened, each with its controller (the panel's parts built under it) and the interface's
        // controller on the bubble, which they share.
        T Panel<T>(string field, string bubble) where T : MonoBehaviour
        {
            var controller = Hidden(field, field != "m_statePanel").AddComponent<T>();
            Set(controller, bubble, tooltip);
            return controller;
        }
        var ui = tooltip.gameObject.AddComponent<InterfaceController>();
        Set(tooltip, "m_interfaceController", ui);
        // The cross section: the plane it lays (its controller, the capped section plane as its first child), its advanced options.
        var section = Panel<CrossSectionController>("m_crossSection", "m_tooltip3D");
        Set(section, "m_interfaceController", ui);
        var plane = Prefab("Cross section plane").AddComponent<CrossSectionObjectController>();
        NewChild("Section", plane.transform, typeof(SectionPlaneCapped), typeof(SectionSetup));
        Set(section, "m_objectControllerPrefab", plane.gameObject);
        WithParts(section).transform.Find("m_optionsAvanceesGO").gameObject.SetActive(false);
        var advancedTransform = WithParts(Panel<AdvancedTransformController>("m_advancedTransform", "m_tooltip3D"));
        var sectionOptions = NewChild("Cross section options", section.transform).AddComponent<CrossSectionAdvancedOptions>();
        Set(sectionOptions, "m_crossSectionController", section);
        Set(sectionOptions, "m_advancedTransformController", advancedTransform);
        // The saved states: their row, their scrolled list, the keyboard that names one, the same-name warning.
        var states = Panel<ItemStatesDisplayer>("m_statePanel", "m_tooltip3d");
        Set(states, "m_itemStatePrefab", WithParts(Prefab("State row", typeof(RectTransform), typeof(ScrollDisabler)).AddComponent<ItemStateInstance>()).gameObject);
        var list = NewChild("List", states.transform, typeof(RectTransform)).AddComponent<ScrollRect>();
        list.content = NewChild("Content", list.transform, typeof(RectTransform)).GetComponent<RectTransform>();
        list.viewport = NewChild("Viewport", list.transform, typeof(RectTransform)).GetComponent<RectTransform>();
        Set(states, "m_scrollRect", list);
        Set(states, "m_keyboardController", WithParts(NewChild("Keyboard", states.transform).AddComponent<KeyboardController>()));
        WithParts(states).transform.Find("m_warningSameNameGo").gameObject.SetActive(false);
        var options = Panel<AdvancedOptionsController>("m_advancedOptions", "m_tooltip3D");
        foreach (string label in new[] { "m_labelXPosValue", "m_labelYPosValue", "m_labelZPosValue" })
            Set(options, label, NewChild(label.Substring(2), options.transform).AddComponent<TextMeshProUGUI>());
        Set(options, "m_crossSection", section);
        Set(options, "m_statesInterface", states);
        // The colour panel: its body holds the picker's canvas two levels down.
        var colour = Panel<ColorSelectionController>("m_colorSelection", "m_tooltip3D");
        Set(colour, "m_interfaceController", ui);
        Set(colour, "m_colorPickerCanvas", NewChild("Picker canvas", NewChild("Picker", NewChild("Body", colour.transform).transform).transform));
        WithParts(colour);
        Set(ui, "m_advancedOptionsController", WithParts(options));
        Set(ui, "m_advancedTransformController", advancedTransform);
        Set(ui, "m_crossSectionAdvancedOptions", WithParts(sectionOptions));
        WithParts(ui);
        foreach (var toggle in tooltip.GetComponentsInChildren<CustomButtonBoolean>(true))
            Set(toggle, "m_button", toggle.GetComponent<Button>());
        // The prefabs it makes: the transparent box around its models (with their sizes) and the chapeau that moves them.
        var box = Prefab("Transparent bounding box").AddComponent<AxisHelpers>();
        new GameObject("Box", typeof(BoxCollider)).transform.SetParent(box.transform, false);
        Set(tooltip, "m_transparentBoundingBoxPrefab", box.gameObject);
        Set(tooltip, "m_objectControllerPrefab", Prefab("Chapeau", typeof(ObjectController)));
        Set(tooltip, "m_informationListItem", row);
        Set(tooltip, "m_prefabTabletInfoActions", infoActions);
        return tooltip.gameObject;
    }

    /// <summary> The row of a bubble's information list: a title, or a key and value whose holder the size fitter widens to both texts. </summary>
    private static GameObject InformationRow()
    {
        var row = Prefab("Information row", typeof(RectTransform)).AddComponent<TooltipListItem>();
        var holder = NewChild("Key value", row.transform, typeof(RectTransform)).AddComponent<SizeFitterThroughChildren>();
        Set(row, "m_mainText", NewChild("Text", row.transform).AddComponent<TextMeshProUGUI>());
        Set(row, "m_keyValueHolder", holder.gameObject);
        foreach ((string field, string fitted) in new[] { ("m_keyText", "m_children1"), ("m_valueText", "m_children2") })
        {
            var text = NewChild(field.Substring(2), holder.transform).AddComponent<TextMeshProUGUI>();
            Set(row, field, text);
            Set(holder, fitted, text);
        }
        Set(holder, "m_transform", holder.GetComponent<RectTransform>());
        holder.gameObject.SetActive(false); // shown by a key and value in place of the title
        Set(row, "m_expandButton", NewChild("Expand", row.transform));
        Set(row, "m_reduceButton", NewChild("Reduce", row.transform));
        Set(row, "m_sizeFitterThroughChildren", holder);
        return row.gameObject;
    }

    /// <summary> An envelope's info bubble: its name, its body with the envelope's information (texts, group, comments, lists),
    /// its more-information panel, its buttons (toggles on blocks), the mask over its edit buttons, the keyboard, its advanced
    /// options and transform panels (closed) with their controllers and the interface's controller, which share them, the
    /// chapeau that moves the envelope, the row of its lists and the info-action tiles' tablet that its button spawns in VR. </summary>
    private static GameObject SegmentationBubblePrefab(GameObject row, GameObject infoActions)
    {
        var bubble = Prefab("Segmentation bubble", typeof(LineRenderer)).AddComponent<SegmentationTooltip3D>();
        bubble.GetComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Standard")); // its line's colour blinks when it is binned
        Button Toggle(MonoBehaviour owner, string field)
        {
            var button = (Button)Child(owner, field);
            button.gameObject.AddComponent<UIBlock2D>();
            Set(button.gameObject.AddComponent<CustomButtonBoolean>(), "m_button", button);
            return button;
        }
        foreach (string field in new[] { "m_name", "m_mask", "m_groupe" })
            Child(bubble, field);
        Transform body = Child(bubble, "m_body").transform;
        foreach (string field in new[] { "m_standardInformations", "m_standardInformationsAttributes", "m_comments", "m_standardInformationContent", "m_standardAttributeContent" })
            Child(bubble, field, body);
        foreach (string field in new[] { "m_moreInformations", "m_advancedOptions", "m_advancedTransform", "m_keyboardGo" })
            Child(bubble, field).gameObject.SetActive(false);
        Child(bubble, "m_advancedInformationContent", bubble.transform.Find("moreInformations"));
        foreach (string field in new[] { "m_editButton", "m_hideOrShowButton", "m_translationButton", "m_rotationButton", "m_rescaleButton", "m_advancedOptionsButton",
                     "m_freeButton", "m_segmentationButton", "m_freeAdvancedOptionsButton" })
            Toggle(bubble, field);
        var ui = bubble.gameObject.AddComponent<InterfaceController>();
        Set(bubble, "m_interfaceController", ui);
        // The advanced options: the position's labels, the rescale and reference frame's toggles, and the saved states and cross
        // section, closed (an envelope has neither).
        var options = bubble.transform.Find("advancedOptions").gameObject.AddComponent<AdvancedOptionsController>();
        foreach (string field in new[] { "m_labelXPosValue", "m_labelYPosValue", "m_labelZPosValue" })
            Child(options, field);
        Toggle(options, "m_rescaleButton");
        Set(options, "m_changeReferenceFrameBoolean", Toggle(options, "m_changeReferenceFrameButton").GetComponent<CustomButtonBoolean>());
        Child(options, "m_statesInterface").gameObject.SetActive(false);
        Child(options, "m_crossSection").gameObject.SetActive(false);
        var advancedTransform = bubble.transform.Find("advancedTransform").gameObject.AddComponent<AdvancedTransformController>();
        foreach (var (field, controller) in new (string, MonoBehaviour)[] { ("m_advancedOptionsController", options), ("m_advancedTransformController", advancedTransform) })
        {
            Set(controller, "m_tooltip3D", bubble);
            Set(bubble, field, WithParts(controller));
            Set(ui, field, controller);
        }
        UnityEngine.Object.DestroyImmediate(WithParts(ui).GetCrossSectionAdvancedOptions.gameObject); // an envelope has no cross section
        Set(ui, "m_crossSectionAdvancedOptions", null);
        Set(bubble, "m_objectControllerPrefab", Prefab("Envelope chapeau", typeof(ObjectController)));
        Set(bubble, "m_informationListItem", row);
        Set(bubble, "m_prefabTabletInfoActions", infoActions);
        return bubble.gameObject;
    }

    /// <summary> A VR hand: its pose and its hover poser, its UI ray (switched on when UI is in reach), its navigation holder, its force
    /// debug line, its watch (the hand menu, whose categories are the menu's own), its tooltip, its pilotable objects' selecter and
    /// its render model. </summary>
    private static VSHand VrHand(Transform vrRig, SteamVR_Input_Sources type)
    {
        var go = new GameObject(type.ToString(), typeof(SteamVR_Behaviour_Pose), typeof(SteamVR_Skeleton_Poser), typeof(NavigationHolder));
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
        // Its tooltip: the localized text of the world object hovered, and a line from the hand to it, shown while one is.
        var tooltip = new GameObject("Hand tooltip", typeof(LineRenderer)).AddComponent<HandTooltipDisplayer>();
        tooltip.transform.SetParent(go.transform, false);
        var text = NewChild("Tooltip", tooltip.transform, typeof(TextMeshPro), typeof(LocalizeStringEvent));
        text.GetComponent<LocalizeStringEvent>().OnUpdateString.AddListener(value => text.GetComponent<TextMeshPro>().text = value);
        text.SetActive(false);
        Set(tooltip, "m_instanceOfHandTooltip", text);
        Set(tooltip, "m_localizeStringEvent", text.GetComponent<LocalizeStringEvent>());
        Set(tooltip, "m_lineRenderer", tooltip.GetComponent<LineRenderer>());
        Set(tooltip, "m_startPoint", NewChild("Start", tooltip.transform));
        Set(tooltip, "m_endPoint", NewChild("End", tooltip.transform));
        Set(hand, "m_tooltipDisplayer", tooltip);
        go.AddComponent<HandObjectSelecter>(); // hovers, selects and drags the pilotable objects
        // Its render model, which the hand spawns as its controller connects: the hand's model, visible.
        var model = Prefab(type + " render model").AddComponent<RenderModel>();
        model.handPrefab = Prefab(type + " hand model", typeof(MeshRenderer));
        hand.renderModelPrefab = model.gameObject;
        return hand;
    }
}
