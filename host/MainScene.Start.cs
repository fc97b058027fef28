// The main scene's objects that the start reads beside the managers: the loading screen's titles and images, the
// player's underworld cameras, the white room's player anchor and area and UserManager's palette, the Photon network object
// (its launcher with its fields and data check, and its lobby menu) and the configuration panel that the
// configuration camera shows, with the scene's lighting optimizer that its menu reads. The art is not here: each is
// a blank placeholder carrying the components and references the code reads.
using System;
using System.Collections.Generic;
using System.Reflection;
using CYLARIA.Interaction;
using Script;
using Script.General.Managers;
using Script.IHM;
using Script.Network.Photon;
using Script.CONFIGURATION;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VS.Interaction;

public static partial class MainScene
{
    /// <summary> The start's objects, laid out after GlobalManager, whose managers their Awake reads. </summary>
    private static void BuildStart(GlobalManager manager, VSPlayer player)
    {
        // The loading screen's logos, site image and titles, which the project's index.html and images fill.
        var loading = GameObject.Find("LoadingImage").GetComponent<LoadingRoomBehaviour>();
        foreach (string part in new[] { "m_customerLogo", "m_evvalixLogo", "m_siteImage", "m_mainTitle", "m_secondaryTitle" })
            Child(loading, part);

        // Where the user stands in the white room, which is shown there and hidden in the project, away from the
        // project's data, where the user is parked until one is loaded.
        var whiteRoom = new GameObject("White room");
        whiteRoom.transform.position = new Vector3(-1000, -1000, -1000);
        var anchor = new GameObject("Player anchor").AddComponent<PlayerAnchorBehaviour>();
        anchor.transform.SetParent(whiteRoom.transform, false);
        anchor.WhiteRoom = whiteRoom;
        // The white room's area (its trigger skipped by rays), where the move manager allows the physical walk.
        var area = new GameObject("White room area", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("Ignore Raycast") };
        area.transform.SetParent(whiteRoom.transform, false);
        area.GetComponent<BoxCollider>().isTrigger = true;
        area.AddComponent<Script.UserMovement.LocationArea>().Id = Script.UserMovement.PlayerLocationArea.WhiteRoom;
        // The player's underworld cameras, which show the underground beside the main camera of each mode, and the main
        // cameras' post-processing (its blur).
        foreach (Camera main in new[] { player.GetMainVrCamera(), player.GetMainDesktopCamera() })
        {
            var underworld = new GameObject("Underworld " + main.name, typeof(Camera)).GetComponent<Camera>();
            underworld.transform.SetParent(main.transform, false);
            underworld.enabled = false;
            Set(player, main == player.GetMainVrCamera() ? "m_underworldCameraVR" : "m_underworldCameraDesktop", underworld);
            main.gameObject.AddComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<UnityEngine.PostProcessing.PostProcessingProfile>();
        }
        Set(manager.UserManager, "m_palettePrefab", PalettePrefab());
        PhotonNetworkObject(whiteRoom.transform);
        ConfigurationPanel(manager, player);
    }

    /// <summary> The configuration panel that the configuration camera shows, which registers with the configuration
    /// manager: its menu (its tabs and each setting's control) closed until the user opens it; and the scene's lighting
    /// optimizer that the menu reads (the sun, no user light, and its models' level-of-detail settings). </summary>
    private static void ConfigurationPanel(GlobalManager manager, VSPlayer player)
    {
        var lighting = new GameObject("World lighting", typeof(ModelLODConfig)).AddComponent<Script.DayCycle.WorldLightingOptimizator>();
        var sun = new GameObject("Directional Light").AddComponent<Light>();
        sun.transform.SetParent(lighting.transform, false);
        Set(lighting, "m_worldDirectionalLight", sun);
        Set(lighting, "m_worldPlayerLights", new Light[0]);
        Set(lighting, "m_modelLodConfig", lighting.GetComponent<ModelLODConfig>());
        Set(manager, "m_lightingOptimizator", lighting);

        var panel = new GameObject("Configuration panel", typeof(RectTransform), typeof(Canvas)).AddComponent<VSConfigurationIHMManager>();
        panel.transform.SetParent(player.transform.Find("Configuration Camera"), false);
        var menu = new GameObject("Configuration menu", typeof(RectTransform), typeof(MenuWithTabsGenerator)).AddComponent<ConfigurationMenu>();
        menu.transform.SetParent(panel.transform, false);
        menu.gameObject.SetActive(false);
        // Its tabs (the user help, the user's settings, the point cloud), each opening its page.
        var tabs = menu.GetComponent<MenuWithTabsGenerator>();
        Component strip = Child(tabs, "m_tabsRectTransform"), pages = Child(tabs, "m_menuRectTransform");
        var tabButtons = new List<Button>();
        foreach (var (tab, page) in new[] { ("m_userHelpSublet", "m_userHelpMenuGo"), ("m_userParametersSublet", "m_userParameterMenuGo"), ("m_pointCloudSublet", "m_pointCloudMenuGo") })
        {
            tabButtons.Add((Button)Child(menu, tab, strip.transform));
            Child(menu, page, pages.transform).gameObject.AddComponent<AutoMenu>();
        }
        Set(tabs, "m_listOfTabs", tabButtons);
        Set(tabs, "m_firstOpenedTab", pages.GetComponentInChildren<AutoMenu>(true));
        Set(menu, "m_menuWithTabsGenerator", WithParts(tabs));
        foreach (FieldInfo text in typeof(ConfigurationMenu).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            if (text.FieldType == typeof(TMP_Text))
                Child(menu, text.Name);
        WithParts(menu);
        menu.transform.Find("m_undisplayExtraInfoToggle").SetParent(NewChild("Extra info row", menu.transform, typeof(RectTransform)).transform, false); // its row, shown in VR only (ConfigurationMenu.cs:1145)
        var teleportLabel = menu.transform.Find("m_teleportBackAndForthText").gameObject.AddComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
        teleportLabel.StringReference = new UnityEngine.Localization.LocalizedString("AssistanceUI", "Téléportation Projet"); // the teleport button's label at the white room's key, where the program starts (then set by mode)
        teleportLabel.OnUpdateString.AddListener(value => teleportLabel.GetComponent<TMP_Text>().text = value); // the scene's wiring of the event to its text
        foreach (string speed in new[] { "m_speedSlider", "m_speedSliderVertical" })
            menu.transform.Find(speed).GetComponent<Slider>().maxValue = 10; // metres a second, unbounded in the code (step height, pressure and vibration stay 0..1)
        foreach (Button button in menu.GetComponentsInChildren<Button>(true))
            button.image = button.gameObject.AddComponent<Image>(); // each button's own picture
        foreach (Selectable control in menu.GetComponentsInChildren<Selectable>(true))
            if (control is Slider || control is Toggle)
                control.targetGraphic = control.gameObject.AddComponent<Image>(); // a slider's handle, a toggle's box
        // The code's defaults: a pressure tolerance of 0.6 (VSHand, InputManager), a vibration of 0.2 through the menu's curve.
        menu.transform.Find("m_toleranceSlider").GetComponent<Slider>().value = 0.6f;
        menu.transform.Find("m_vibrationSlider").GetComponent<Slider>().value = 0.4705f;
        foreach (TMP_Dropdown dropdown in menu.GetComponentsInChildren<TMP_Dropdown>(true))
        {
            var caption = new GameObject("Caption", typeof(RectTransform)).AddComponent<TextMeshProUGUI>(); // the chosen option's label
            caption.transform.SetParent(dropdown.transform, false);
            dropdown.captionText = caption;
        }
        Set(panel, "m_configurationMenu", menu);
        foreach (FieldInfo change in typeof(Script.UserMovement.MoveManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (change.FieldType == typeof(UnityEvent) && change.GetValue(manager.MovementsManager) == null)
                change.SetValue(manager.MovementsManager, new UnityEvent()); // the moves' events the menu listens to
    }

    /// <summary> The Photon network object that PhotonNetworkManager finds: its launcher (the user's, room, password and
    /// server fields, the data check that compares this user's data with the room's, and the network manager it
    /// clones in a room) and its lobby menu in the white room, whose pages the menu generator shows one at a time. </summary>
    private static void PhotonNetworkObject(Transform whiteRoom)
    {
        var launcher = new GameObject("Photon Network").AddComponent<PhotonNetworkLauncherBehaviour>();
        foreach (FieldInfo field in typeof(PhotonNetworkLauncherBehaviour).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (field.FieldType == typeof(UnityEvent))
                field.SetValue(launcher, new UnityEvent()); // the lobby and room events, as the scene holds them
        foreach (string field in new[] { "m_createRoomNameIf", "m_joinRoomNameIf", "m_createPasswordIf", "m_joinPasswordIf", "m_playerNameIf", "m_playerCompanyNameIf", "m_ipAddressInputField" })
            Child(launcher, field);
        var check = launcher.gameObject.AddComponent<ConsistencyCheck>();
        Child(check, "m_consistencyText");
        Set(launcher, "m_consistencyCheck", check);
        var networkManager = Prefab("Network manager").AddComponent<PhotonNetworkInstanceBehaviour>();
        Set(networkManager, "m_playerPrefab", Photon.Pun.PhotonNetwork.PrefabPool.ResourceCache[NetworkUserPrefabName]);
        Set(networkManager, "m_photonVoicePrefabSelfHosted", VoicePrefab());
        Set(launcher, "m_networkManagerPrefab", networkManager.gameObject);

        var menu = new GameObject("Network menu", typeof(RectTransform), typeof(Canvas), typeof(MenuGenerator)).AddComponent<PhotonNetworkMainMenuBehaviour>();
        menu.transform.SetParent(whiteRoom, false);
        menu.transform.localPosition = new Vector3(0, 1.5f, 2);
        menu.transform.localScale = Vector3.one * 0.001f; // a world canvas, its units in millimetres
        Set(menu, "m_photonNetworkLauncherBehaviour", launcher);
        Set(menu, "m_menuGenerator", menu.GetComponent<MenuGenerator>());
        Set(launcher, "m_photonMenuBehaviour", menu);
        foreach (string page in new[] { "m_outOfLobbyChooseLocalOrCloudMenu", "m_outOfLobbyMainMenu", "m_outOfLobbyJoinMenu", "m_lobbyMainMenu", "m_lobbyNameMenu",
                     "m_lobbyCreateMenu", "m_lobbyJoinRoomListMenu", "m_lobbyJoinMenu", "m_disconnectedFromRoomMenu", "m_connectedToRoomMenu" })
            Child(menu, page).gameObject.SetActive(false);
        Child(menu, "m_localServerIpIf", menu.transform.Find("outOfLobbyChooseLocalOrCloudMenu"));
        foreach (string button in new[] { "m_newSessionButton", "m_joinSessionButton" })
            Child(menu, button, menu.transform.Find("lobbyMainMenu"));
        foreach (string field in new[] { "m_lobbyJoinRoomNameInputField", "m_lobbyJoinRoomMdpInputField" })
            Child(menu, field, menu.transform.Find("lobbyJoinMenu"));
        foreach (string text in new[] { "m_currentRoomNameText", "m_currentConnectedUsersText" })
            Child(menu, text, menu.transform.Find("connectedToRoomMenu"));
    }

    /// <summary> The VR tool palette that UserManager spawns under the player: its body and one category, with the tools of
    /// MainScene.Tools. </summary>
    private static GameObject PalettePrefab()
    {
        var palette = Prefab("Palette", typeof(Rigidbody), typeof(PaletteUtility)).AddComponent<Palette>();
        var category = new GameObject("Category").AddComponent<Category>();
        category.transform.SetParent(palette.transform, false);
        category.enabled = false;
        Set(category, "m_palette", palette);
        Set(category, "m_paletteUtility", palette.GetComponent<PaletteUtility>());
        Child(category, "m_slotRoot", category.transform);
        Set(palette, "m_categories", new[] { category });
        Set(palette, "m_rigidBody", palette.GetComponent<Rigidbody>());
        Set(palette, "m_paletteUtility", palette.GetComponent<PaletteUtility>());
        PaletteTools(palette, category);
        return palette.gameObject;
    }

    /// <summary> A part of a scene object: a child named after its field, carrying the field's component
    /// (a text for an abstract text field), set in the field. </summary>
    private static Component Child(Component target, string field, Transform parent = null)
    {
        FieldInfo info = null;
        for (var type = target.GetType(); info == null && type != null; type = type.BaseType)
            info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var go = new GameObject(field.StartsWith("m_") ? field.Substring(2) : field, typeof(RectTransform));
        go.transform.SetParent(parent ?? target.transform, false);
        Type part = info.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : info.FieldType;
        Component component = part == typeof(GameObject) ? go.transform : go.GetComponent(part) ?? go.AddComponent(part);
        info.SetValue(target, part == typeof(GameObject) ? go : component);
        return component;
    }
}
