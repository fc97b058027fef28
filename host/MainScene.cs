// The main scene's root objects, as the engine would load them from the scene file (not here): the
// camera, the virtual camera, the project's data roots that the code finds by path, the loading screen, the player rig
// with its overlay cameras and canvases, the licence gate (LicenseGlobalManager, with its licence
// screen) and GlobalManager with the components it requires and its resources asset. The values the
// scene holds are set before anything wakes, as the engine loads a scene; the art (prefabs,
// materials) is not here: each is a blank placeholder carrying the components the code reads.
using System;
using System.Collections.Generic;
using System.Reflection;
using Script;
using Script.Avatars.FinalIKVR;
using Script.General.Managers;
using Script.IHM;
using Script.IHM.Desktop.Toolbar;
using Script.IHM.Plan;
using Script.Interaction.UI;
using Script.Licensing.Cryptlex;
using Script.Network.Voice;
using Script.POI;
using Script.PointCloudDisplay;
using Script.Pov;
using Script.Pov.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Script.UserMovement;
using Valve.VR.InteractionSystem;
using AxisType = Script.Tools.InfobulleNova.GizmoPart.AxisType;

public static partial class MainScene
{
    public static readonly string[] DataRoots =
        { "Pointcloud", "Maquette3D", "FormationItems", "Locaux", "Stations", "Stations On Keyplan", "Planchers", "Dosimetry" };

    public static GlobalManager Build()
    {
        SceneManager.SetActiveScene(SceneManager.CreateScene("MainScene"));
        GlobalManager manager = null;
        EngineLoop.LoadScene(() =>
        {
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            RenderSettings.skybox = new Material(Shader.Find("Skybox/Procedural"));
            // The key plan's floors, under the home environment where the tour manager finds them.
            var plans = new GameObject("Plans").AddComponent<AnchorPlan>();
            plans.transform.SetParent(new GameObject("Environment").transform, false);
            plans.transform.parent.SetParent(new GameObject("PrefabsFromEltefenWithAvatarsNewHome").transform, false);

            var data = new GameObject("Data");
            foreach (string root in DataRoots)
                new GameObject(root).transform.SetParent(data.transform, false);
            // The parents of the hotspots and protection zones read from the project's dosimetry.
            foreach (string holder in new[] { "Hotspot", "AlaraZone" })
                new GameObject(holder).transform.SetParent(data.transform.Find("Dosimetry"), false);

            Resources.Add("OverlayPrefabs", OverlayPrefabs());
            Resources.Add("AnimationCurves/AvatarAnimationCurves", AvatarAnimationCurves());
            VSPlayer player = BuildPlayer();
            BuildLoadingScreen(player);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            BuildInputManager();

            var licence = new GameObject("LicenseGlobalManager").AddComponent<LicenseGlobalManager>();
            Set(licence, "m_licenseUiPrefab", Prefab("Licence screen", typeof(RectTransform), typeof(LicensingConfigurationBehaviour)));

            // The network helper, whose view carries the users' shared grabs, locks and states.
            new GameObject("NetworkHelper", typeof(Photon.Pun.PhotonView), typeof(Script.Network.Photon.PhotonNetworkHelperBehaviour));
            manager = new GameObject("GlobalManager").AddComponent<GlobalManager>();
            manager.DefaultHomeSkybox = RenderSettings.skybox; // the home's sky, which the white room puts back
            // The virtual camera, a camera of the project's world apart from the player: it keeps the user's place in the
            // project while the user is in the white room (where the first teleport to the project lands) and sees the cloud there.
            Set(manager, "m_virtualCamera", new GameObject("Virtual Camera").AddComponent<Camera>());
            // The screen shown to a desktop user whose licence has no desktop mode, and the IHM menu button.
            var noDesktop = new GameObject("LoadingImageNoDesktopLicense", typeof(RectTransform), typeof(LoadingScreenNoLicenseDesktop));
            new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(noDesktop.transform, false);
            noDesktop.SetActive(false);
            Set(manager, "m_loadingImageNoDesktopLicense", noDesktop);
            Set(manager, "m_ihmButtonMenu", new GameObject("IHM button menu", typeof(RectTransform)));
            var resources = ScriptableObject.CreateInstance<GlobalResources>();
            resources.POISpherePrefab = Prefab("POI sphere", typeof(POIBehaviour), typeof(PoVSelectionWithHand)).GetComponent<POIBehaviour>();
            ApiPrefabs(resources);
            ResourcesPrefabs(resources);
            Set(manager, "Resources", WithPlaceholders(resources));
            // Its post-processing volume, whose panorama pass fades the panoramas in and out.
            var profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
            profile.settings.Add(ScriptableObject.CreateInstance<PovRenderPass>());
            manager.gameObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile = profile;
            manager.TourManager.m_prefabTextureSphereUHD = StationOrb();
            Set(manager.AvatarManager, "m_desktopRuntimeAnimatorController", DesktopAvatarController());
            PowerWallPrefabs(manager.PowerWallManager);
            Set(manager.MultiScreenManager, "m_extraDisplayCanvasContainerPrefab", ExtraDisplayCanvasContainer());
            foreach (FieldInfo flag in typeof(GlobalManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (flag.FieldType == typeof(bool) && flag.Name.EndsWith("Activated"))
                    flag.SetValue(manager, true);
            Set(manager.MovementsManager, "m_inputManager", InputManager.Instance);
            // The point-cloud manager's node prefab, which each displayed octree node is cloned from.
            Set(manager.PointcloudManager, "m_nodePrefab", Prefab("Octree node", typeof(VSOctreeNodeBehaviour)).GetComponent<VSOctreeNodeBehaviour>());
            ManagerPrefabs(manager);
            BuildFinds(manager);
            BuildStart(manager, player);
            DesktopTools(player);
        });
        return manager;
    }

    /// <summary> The API objects' prefabs that the panels and the client's messages create: the camera with its lens and
    /// preview, the light with its bulb and labels, the text label, the gauge with its handle, and the sound source with its speaker;
    /// the camera, light and sound source each a body a hand grips, with its gizmo's controller and show and hide buttons. </summary>
    private static void ApiPrefabs(GlobalResources resources)
    {
        T Part<T>(GameObject prefab, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(prefab.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
        GameObject gizmo = ApiGizmo();
        // Gripped, it stays where let go; its gizmo shows at it from the buttons of its canvas.
        void Grippable(APISavableObject api, UnityEngine.Events.UnityAction toggleGizmo)
        {
            var body = api.gameObject.AddComponent<Script.Interaction.Tools.VSThrowable>();
            api.GetComponent<Rigidbody>().isKinematic = true;
            api.gameObject.AddComponent<BoxCollider>();
            Set(body, "m_defaultSelectionnable", api.GetComponent<Script.Interaction.SelectionSystem.DefaultSelectionnable>());
            var controller = api.gameObject.AddComponent<Script.ViSuAPI.APIObjectController>();
            Set(controller, "m_gizmoPrefab", gizmo);
            Set(controller, "m_chapeau", api.gameObject);
            Set(api, "m_apiObjectController", controller);
            foreach (string field in new[] { "m_btnShowGizmo", "m_btnHideGizmo" })
            {
                var button = Part<Button>(api.transform.Find("Canvas").gameObject, field.Substring(2));
                button.onClick.AddPersistentListener(toggleGizmo);
                button.gameObject.SetActive(field == "m_btnShowGizmo");
                Set(api, field, button.gameObject);
            }
        }
        var camera = Prefab("API camera").AddComponent<Script.ViSuAPI.APICamera>();
        Set(camera, "m_camera", Part<Camera>(camera.gameObject, "Lens"));
        Set(camera, "m_originalMaterial", new Material(Shader.Find("Unlit/Texture")));
        Set(camera, "m_imagePreview", Part<RawImage>(camera.gameObject, "Preview"));
        Set(camera, "m_canvas", Part<Canvas>(camera.gameObject, "Canvas").gameObject);
        Set(camera, "m_defaultSelectionnable", camera.gameObject.AddComponent<Script.Interaction.SelectionSystem.DefaultSelectionnable>());
        Grippable(camera, camera.OnToggleShowGizmo);
        resources.APICamera = camera.gameObject;
        var light = Prefab("API light").AddComponent<Script.ViSuAPI.APILight>();
        Set(light, "m_light", Part<Light>(light.gameObject, "Bulb"));
        Set(light, "m_sphereMeshRenderer", Part<MeshRenderer>(light.gameObject, "Sphere"));
        light.transform.Find("Sphere").GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Set(light, "m_tmpTitle", Part<TextMeshProUGUI>(light.gameObject, "Title"));
        Set(light, "m_tmpDescription", Part<TextMeshProUGUI>(light.gameObject, "Description"));
        Set(light, "m_descriptionGo", light.transform.Find("Description").gameObject);
        Set(light, "m_canvas", Part<Canvas>(light.gameObject, "Canvas").gameObject);
        Set(light, "m_uiOffsetGo", Part<RectTransform>(light.gameObject, "UI offset").gameObject);
        Set(light, "m_defaultSelectionnable", light.gameObject.AddComponent<Script.Interaction.SelectionSystem.DefaultSelectionnable>());
        Grippable(light, light.OnToggleShowGizmo);
        resources.APILight = light.gameObject;
        var text = Prefab("API text", typeof(RectTransform), typeof(BoxCollider)).AddComponent<Script.ViSuAPI.APITextObject>();
        Set(text, "m_tmpText", Part<TextMeshProUGUI>(text.gameObject, "Text"));
        Set(text, "m_rectTransform", text.GetComponent<RectTransform>());
        Set(text, "m_boxCollider", text.GetComponent<BoxCollider>());
        resources.APITextObject = text.gameObject;
        var gauge = Prefab("API gauge", typeof(RectTransform)).AddComponent<Script.ViSuAPI.GradientDataBehaviour>();
        Set(gauge, "m_rootTransform", gauge.GetComponent<RectTransform>());
        gauge.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
        foreach (string label in new[] { "title", "min", "max", "current" })
            Set(gauge, $"m_{label}Text", Part<TextMeshProUGUI>(gauge.gameObject, label));
        Set(gauge, "m_handle", Part<RectTransform>(gauge.gameObject, "Handle"));
        gauge.transform.Find("Handle").GetComponent<RectTransform>().sizeDelta = new Vector2(20, 20);
        resources.APIPhysicalDataGradient = gauge.gameObject;
        var sound = Prefab("API sound source").AddComponent<Script.ViSuAPI.AudioSourceObjectBehaviour>();
        Set(sound, "m_audioSource", Part<AudioSource>(sound.gameObject, "Speaker"));
        Set(sound, "m_canvas", Part<Canvas>(sound.gameObject, "Canvas").gameObject);
        Set(sound, "m_defaultSelectionnable", sound.gameObject.AddComponent<Script.Interaction.SelectionSystem.DefaultSelectionnable>());
        Grippable(sound, sound.OnToggleShowGizmo);
        resources.AudioSource = sound.gameObject;
    }

    /// <summary> The gizmo that an API object's controller shows: the tri-function gizmo's handles, each (and its copy on the
    /// other side) a part a hand grips, and the local frame shown while one is held. </summary>
    private static GameObject ApiGizmo()
    {
        var gizmo = Prefab("Tri-function gizmo").AddComponent<Script.Tools.InfobulleNova.TriFuntionGizmoController>();
        void Part(string field, AxisType axis, Vector3 place)
        {
            var part = NewChild(field, gizmo.transform, typeof(BoxCollider), typeof(Interactable)).AddComponent<Script.Tools.InfobulleNova.GizmoPart>();
            part.transform.localPosition = place;
            part.GetComponent<BoxCollider>().size = Vector3.one * 0.1f;
            Set(part, "m_axisType", axis);
            Set(part, "m_GizmoController", gizmo);
            Set(gizmo, field, part);
        }
        foreach (var (x, arrow, scale, plane, slide, turn, along) in new[] { ("x", AxisType.X, AxisType.XS, "yz", AxisType.YZ, AxisType.XR, Vector3.right),
                     ("y", AxisType.Y, AxisType.YS, "xz", AxisType.XZ, AxisType.YR, Vector3.up), ("z", AxisType.Z, AxisType.ZS, "xy", AxisType.XY, AxisType.ZR, Vector3.forward) })
        {
            string name = x.ToUpper();
            Part($"m_{x}Axe", arrow, along);
            Part($"m_arrow{name}_2", arrow, -along);
            Part($"m_{x}Rescale", scale, along * 0.7f);
            Part($"m_scale{name}_2", scale, -along * 0.7f);
            Part($"m_{plane}Plane", slide, (Vector3.one - along) * 0.3f);
            Part($"m_{plane}Plane_2", slide, (along - Vector3.one) * 0.3f);
            Part($"m_{plane}Torus", turn, Vector3.zero);
        }
        Part("m_uniformeRescale", AxisType.Uniform, Vector3.zero);
        var frame = NewChild("Local frame", gizmo.transform);
        frame.SetActive(false);
        Set(gizmo, "m_localReferenceFrameGO", frame);
        return gizmo.gameObject;
    }

    /// <summary> The avatars' leg and arm stretch curves, as the build packs them in its Resources. </summary>
    private static AnimationCurvesResources AvatarAnimationCurves()
    {
        var curves = ScriptableObject.CreateInstance<AnimationCurvesResources>();
        var list = new List<AnimationCurveStruct>
        {
            new AnimationCurveStruct { Name = "Leg stretch", AnimationCurve = new AnimationCurve() },
            new AnimationCurveStruct { Name = "Arm stretch", AnimationCurve = new AnimationCurve() },
            new AnimationCurveStruct { Name = "Heel height", AnimationCurve = new AnimationCurve() },
            new AnimationCurveStruct { Name = "Step height", AnimationCurve = new AnimationCurve() },
        };
        Set(curves, "m_animationCurves", list);
        return curves;
    }

    /// <summary> The PowerWall's prefabs: the DTrack source (the receivers of the tracked glasses and flystick, and the hub
    /// that links them to the input manager), the window container and the second screen's blind camera. </summary>
    private static void PowerWallPrefabs(PowerWallManager powerWall)
    {
        var dTrack = Prefab("DTrack source", typeof(DTrack.DTrackReceiver6Dof), typeof(DTrack.DTrackReceiverFlystick));
        var hub = dTrack.AddComponent<DTrackHub>();
        hub.DTrackHeadScript = dTrack.GetComponent<DTrack.DTrackReceiver6Dof>();
        hub.DTrackFlystick01 = dTrack.GetComponent<DTrack.DTrackReceiverFlystick>();
        Set(powerWall, "m_dTrackSourcePrefab", dTrack);
        Set(powerWall, "m_windowContainerPrefab", Prefab("Window container"));
        Set(powerWall, "m_blindCameraSecondScreenPrefab", Prefab("Blind camera second screen", typeof(Camera)));
    }

    /// <summary> What an extra display shows: its background camera and default canvas, with the holders of the
    /// tablets, the configuration panel and the desktop overlay. </summary>
    private static GameObject ExtraDisplayCanvasContainer()
    {
        var container = Prefab("Extra display canvas container");
        var camera = new GameObject("Background camera", typeof(Camera));
        var canvas = new GameObject("Default canvas", typeof(RectTransform), typeof(Canvas));
        camera.transform.SetParent(container.transform, false);
        canvas.transform.SetParent(container.transform, false);
        var script = container.AddComponent<Script.MultiScreen.ExtraDisplayCanvasContainer>();
        Set(script, "m_backgroundCamera", camera.GetComponent<Camera>());
        Set(script, "m_defaultCanvas", canvas.GetComponent<Canvas>());
        foreach (string holder in new[] { "m_containerOutilsPanelHolder", "m_containerRedesignedConfigurationIHMWithTabsVariant", "m_containerDefaultCanvas" })
        {
            var go = new GameObject(holder.Substring(2), typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            Set(script, holder, go);
        }
        return container;
    }

    /// <summary> The full-bodied avatars' desktop animator controller: standing, and the emote slot that its trigger plays. </summary>
    private static RuntimeAnimatorController DesktopAvatarController()
    {
        var controller = new RuntimeAnimatorController { name = "Desktop avatar" };
        controller.animationClips = new[] { new AnimationClip { name = "Idle" }, new AnimationClip { name = VSPlayer.STANDARD_EMOTE_ANIMATION_TO_OVERRIDE } };
        var emote = new RuntimeAnimatorController.Transition { destination = VSPlayer.STANDARD_EMOTE_ANIMATION_TO_OVERRIDE, parameter = DesktopEmotesMenu.Emote, trigger = true };
        controller.states.Add(new RuntimeAnimatorController.State { name = "Idle", transitions = { emote } });
        controller.states.Add(new RuntimeAnimatorController.State { name = VSPlayer.STANDARD_EMOTE_ANIMATION_TO_OVERRIDE });
        return controller;
    }

    /// <summary> The player rig: the player and its overlay cameras, each with a canvas under an audio menu. </summary>
    private static VSPlayer BuildPlayer()
    {
        var player = new GameObject("Player ViSu Variant").AddComponent<VSPlayer>();
        var toolbar = new GameObject("Desktop toolbar", typeof(RectTransform), typeof(DesktopToolBar), typeof(CursorDesktopBehavior));
        toolbar.transform.SetParent(player.transform, false);
        Set(player, "m_desktopToolbar", toolbar.GetComponent<DesktopToolBar>());
        var itemHolder = new GameObject("Desktop item holder", typeof(RectTransform));
        itemHolder.transform.SetParent(toolbar.transform, false);
        Set(toolbar.GetComponent<DesktopToolBar>(), "m_desktopItemHolder", itemHolder);
        // The VR rig (its head camera) is on, the desktop fallback rig (its camera, body and camera
        // controller) off, until the player's start picks the mode.
        foreach (string rig in new[] { "SteamVRObjects", "NoSteamVRFallbackObjects" })
            new GameObject(rig).transform.SetParent(player.transform, false);
        player.rigSteamVR = player.transform.Find("SteamVRObjects").gameObject;
        player.rig2DFallback = player.transform.Find("NoSteamVRFallbackObjects").gameObject;
        player.rig2DFallback.SetActive(false);
        new GameObject("VRCamera", typeof(Camera)).transform.SetParent(player.rigSteamVR.transform, false);
        new GameObject("Desktop Camera", typeof(Camera), typeof(VSFallBackCameraController)).transform.SetParent(player.rig2DFallback.transform, false);
        new GameObject("Configuration Camera", typeof(Camera)).transform.SetParent(player.transform, false);
        var body = new GameObject("Desktop body", typeof(CapsuleCollider));
        body.transform.SetParent(player.rig2DFallback.transform, false);
        // The snap turn of the VR rig, switched on once the player starts in VR.
        var snapTurn = new GameObject("Snap Turn", typeof(SnapTurn));
        snapTurn.transform.SetParent(player.rigSteamVR.transform, false);
        snapTurn.SetActive(false);
        Set(player, "m_snapTurnObject", snapTurn.GetComponent<SnapTurn>());
        var floor = new GameObject("Teleport floor");
        floor.transform.SetParent(player.transform, false);
        Set(player, "m_vrMainGameObject", player.rigSteamVR);
        Set(player, "m_desktopMainGameObject", player.rig2DFallback);
        Set(player, "m_vrMainCamera", player.transform.Find("SteamVRObjects/VRCamera").GetComponent<Camera>());
        Set(player, "m_desktopMainCamera", player.transform.Find("NoSteamVRFallbackObjects/Desktop Camera").GetComponent<Camera>());
        Set(player, "m_desktopBodyCollider", body.GetComponent<CapsuleCollider>());
        Set(player, "m_floorTeleport", floor);
        player.hmdTransforms = new[] { player.transform.Find("SteamVRObjects/VRCamera"), player.transform.Find("NoSteamVRFallbackObjects/Desktop Camera") };
        Set(player, "m_vrGameObjectsOtherThanMain", new List<GameObject>());
        Set(player, "m_desktopGameObjectsOtherThanMain", new List<GameObject>());
        // The overlay cameras stand under the VR camera and in the fallback rig's objects, where the learning path
        // finder and the dosimetry tutorial find them (the VR one's audio menu by name).
        var fallbackObjects = new GameObject("FallbackObjects").transform;
        fallbackObjects.SetParent(player.rig2DFallback.transform, false);
        foreach (string mode in new[] { "Desktop", "VR" })
        {
            var overlayCamera = new GameObject(mode == "VR" ? "OverlayCameraVR(WorldSpace)" : "OverlayCameraDesktop(ScreenSpace)", typeof(Camera));
            overlayCamera.transform.SetParent(mode == "VR" ? player.rigSteamVR.transform.Find("VRCamera") : fallbackObjects, false);
            var audioMenu = new GameObject(mode == "VR" ? "AudioHUDMenuPrefab" : "Audio menu " + mode, typeof(RectTransform), typeof(AudioMenuBehaviour));
            audioMenu.transform.SetParent(overlayCamera.transform, false);
            Child(audioMenu.GetComponent<AudioMenuBehaviour>(), "hideOrDisplayButton").gameObject.SetActive(false); // shown once a room has users
            var canvas = new GameObject("Overlay canvas " + mode, typeof(RectTransform), typeof(Canvas));
            canvas.transform.SetParent(audioMenu.transform, false);
            Set(player, mode == "VR" ? "m_overlayCameraVr" : "m_overlayCameraDesktop", overlayCamera.GetComponent<Camera>());
            Set(player, mode == "VR" ? "m_overlayCameraVRCanvas" : "m_overlayCameraDesktopCanvas", canvas);
        }
        BuildRig(player);
        return player;
    }

    /// <summary> The input manager with the SteamVR actions the scene assigns it, each under its action set's path. </summary>
    private static void BuildInputManager()
    {
        var input = new GameObject("InputManager", typeof(PlayerInput), typeof(UnityEngine.InputSystem.UI.VirtualMouseInput)).AddComponent<InputManager>();
        Set(input, "m_humainHeightBehaviour", HumanHeightTool());
        input.OnControllerChanged = new UnityEngine.Events.UnityEvent();
        string set = "VS_Movements";
        foreach (FieldInfo action in typeof(InputManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (action.Name == nameof(InputManager.Cancel)) set = "VS_ObjectsInteractions";
            if (action.Name == nameof(InputManager.GrabAction_WhiteRoom)) set = "VS_WhiteRoomInteractions";
            if (action.FieldType.Name.StartsWith("SteamVR_Action_") && action.GetValue(input) == null)
            {
                object value = Activator.CreateInstance(action.FieldType);
                action.FieldType.GetProperty("fullPath")?.SetValue(value, $"/actions/{set}/in/{action.Name}");
                action.SetValue(input, value);
            }
        }
    }

    /// <summary> The loading screen, its camera and progress bar, and what switches the player's
    /// cameras on once loading ends. </summary>
    private static void BuildLoadingScreen(VSPlayer player)
    {
        var loading = new GameObject("LoadingImage", typeof(RectTransform));
        var initializationCamera = new GameObject("Initialization Camera", typeof(Camera));
        initializationCamera.transform.SetParent(loading.transform, false);
        var progressBar = new GameObject("Progress bar", typeof(RectTransform)).AddComponent<RadialProgressBarBehaviour>();
        progressBar.transform.SetParent(loading.transform, false);
        var fill = new GameObject("Fill", typeof(RectTransform)).AddComponent<Image>();
        fill.transform.SetParent(progressBar.transform, false);
        var percent = new GameObject("Percent", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        percent.transform.SetParent(progressBar.transform, false);
        Set(progressBar, "m_image", fill);
        Set(progressBar, "m_textIndicator", percent);

        var launching = new GameObject("Launching").AddComponent<LaunchingBehaviour>();
        Set(launching, "m_progressBarBehaviour", progressBar);
        Set(launching, "m_loadingImage", loading);
        Set(launching, "m_initializationCamera", initializationCamera.GetComponent<Camera>());
        Camera PlayerCamera(string name) => player.transform.Find(name).GetComponent<Camera>();
        Set(launching, "m_vrCamera", PlayerCamera("SteamVRObjects/VRCamera"));
        Set(launching, "m_desktopCamera", PlayerCamera("NoSteamVRFallbackObjects/Desktop Camera"));
        Set(launching, "m_configurationIhmCamera", PlayerCamera("Configuration Camera"));
        Set(launching, "m_vrOverlayCamera", PlayerCamera("SteamVRObjects/VRCamera/OverlayCameraVR(WorldSpace)"));
        Set(launching, "m_desktopOverlayCamera", PlayerCamera("NoSteamVRFallbackObjects/FallbackObjects/OverlayCameraDesktop(ScreenSpace)"));
        Set(loading.AddComponent<LoadingRoomBehaviour>(), "m_launchingBehaviour", launching);
    }

    /// <summary> The station orb the tour clones for each station: its sphere, its name label and its hand selection. </summary>
    private static EatablePovBehaviour StationOrb()
    {
        var orb = Prefab("Station orb", typeof(Rigidbody), typeof(POIBehaviour), typeof(PoVSelectionWithHand), typeof(MeshRenderer));
        orb.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture")); // the sphere's, which takes the thumbnail
        var name = new GameObject("Name", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        name.transform.SetParent(orb.transform, false);
        var station = orb.AddComponent<EatablePovBehaviour>();
        Set(station, "textureMeshRenderer", orb.GetComponent<MeshRenderer>());
        Set(station, "m_panoName", name);
        return station;
    }

    /// <summary> The overlay prefabs in their order: notification, audio HUD, audio HUD menu, desktop audio
    /// HUD, desktop notification, tutorial command. </summary>
    private static SpawnablePrefab OverlayPrefabs()
    {
        var prefabs = ScriptableObject.CreateInstance<SpawnablePrefab>();
        prefabs.allowedPrefabs = new List<GameObject>
        {
            Notification("Notification"),
            AudioHud("Audio HUD"),
            Prefab("Audio HUD menu", typeof(RectTransform)),
            AudioHud("Desktop audio HUD"),
            Notification("Desktop notification"),
            Notification("Tutorial command")
        };
        return prefabs;
    }

    private static GameObject Notification(string name)
    {
        var prefab = Prefab(name, typeof(RectTransform), typeof(Canvas), typeof(Image));
        var text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        text.transform.SetParent(prefab.transform, false);
        var notification = prefab.AddComponent<NotificationBehaviour>();
        Set(notification, "m_canvas", prefab.GetComponent<Canvas>());
        Set(notification, "m_background", prefab.GetComponent<Image>());
        Set(notification, "m_text", text);
        return prefab;
    }

    private static GameObject s_prefabs;

    /// <summary> A prefab: an asset, kept under an inactive root outside the scene's life, that only
    /// its clones bring to life. </summary>
    private static GameObject Prefab(string name, params Type[] components)
    {
        if (!s_prefabs)
        {
            s_prefabs = new GameObject("Prefabs");
            s_prefabs.SetActive(false);
        }
        var go = new GameObject(name, components);
        go.transform.SetParent(s_prefabs.transform, false);
        return go;
    }

    /// <summary> A new object with its components, under its parent. </summary>
    private static GameObject NewChild(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static T WithPlaceholders<T>(T asset)
    {
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.FieldType == typeof(GameObject) && field.GetValue(asset) == null)
                field.SetValue(asset, Prefab(field.Name));
            else if (field.FieldType == typeof(Material) && field.GetValue(asset) == null)
                field.SetValue(asset, new Material(Shader.Find("Standard")) { name = field.Name });
        }
        return asset;
    }

    private static void Set(object target, string field, object value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null) { info.SetValue(target, value); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
