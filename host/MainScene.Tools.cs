// The tools the user takes, as the scene file and the build's prefabs hold them (not here): the VR palette's tools,
// which its category lays out as miniatures and clones whole once gripped, and the desktop tool bar's items, each a
// cell of the tool box's category opening its tool's instance on the desktop overlay, some found by their names
// ("Mesureur", "InfoActions", "Segmentation"). Blank placeholders carrying the tools' components and the references
// the code reads, as the rest of MainScene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYLARIA.Interaction;
using Script;
using Script.General.Managers;
using Script.IHM;
using Script.IHM.Desktop.Toolbar;
using Script.InfoActions;
using Script.Interaction.SelectionSystem;
using Script.Segmentation;
using Script.Tools.Measures;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VS.Interaction;

public static partial class MainScene
{
    /// <summary> The tools: the desktop tool bar's item name and its instance's name, the palette's prefab name (none for a
    /// tablet that only a bubble's button opens in VR), and what lays out the tool's parts (held in the hand, or on the
    /// desktop). </summary>
    private static readonly (string item, string panel, string prefab, Action<GameObject, bool> parts)[] s_tools =
    {
        ("Mesureur", "MeasureToolPanel", "MeasureToolPrefab", MeasureTool),
        ("Camera", "CameraToolPanel", "CameraToolPrefab", CameraTool),
        ("PDF", "PDFTablet", "PDFTabletPrefab", (tablet, _) => PdfTablet(tablet)),
        ("Tickets", "TicketsTablet", "TicketsTabletPrefab", (tablet, _) => TicketsTablet(tablet)),
        ("Annotations", "AnnotationsTablet", "AnnotationsTabletPrefab", (tablet, _) => AnnotationsTablet(tablet)),
        ("Import", "ImportTablet", "ImportTabletPrefab", (tablet, _) => ImportTablet(tablet)),
        ("Ecrans", "ScreensTablet", "ScreensTabletPrefab", (tablet, _) => ScreensTablet(tablet)),
        ("Dosimetre", "DosimeterToolPanel", "AdvancedDosimeterToolPrefab", DosimeterTool),
        ("Video", "VideoTablet", "VideoTabletPrefab", VideoTablet),
        ("Formation", "FormationTablet", "FormationTabletPrefab", (tablet, _) => FormationTablet(tablet)),
        ("InfoActions", "InfoActionsTablet", null, (tablet, _) => InfoActionsTablet(tablet)),
        ("Segmentation", "SegmentationTablet", null, (tablet, _) => SegmentationTablet(tablet)),
    };

    /// <summary> The palette's tools, each a prefab of its category, on a slot of its own (a mesh 0.1 m across, in a row 0.12 m
    /// apart, with the collider that a hand grips its miniature by, which hands its hover on to the miniature beside it, whose
    /// own colliders the category turns off): its body (rigid body, selection, collider, a mesh 0.3 m across with its material),
    /// its ToolBehaviour and the tool's parts. </summary>
    private static void PaletteTools(Palette palette, Category category)
    {
        var tools = new List<GameObject>();
        foreach (var (_, _, prefab, parts) in s_tools.Where(t => t.prefab != null))
        {
            var tool = Prefab(prefab, typeof(Rigidbody), typeof(DefaultSelectionnable), typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
            tool.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = prefab, bounds = new Bounds(Vector3.zero, Vector3.one * 0.3f) };
            tool.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = prefab };
            tool.AddComponent<ToolBehaviour>().DisplayableName = prefab;
            parts(tool, true);
            tools.Add(tool);
            var slot = NewChild("Slot " + tools.Count, category.transform.Find("slotRoot"), typeof(MeshFilter));
            slot.transform.localPosition = new Vector3(0.12f * (tools.Count - 1), 0, 0);
            slot.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = slot.name, bounds = new Bounds(Vector3.zero, Vector3.one * 0.1f) };
            var grip = NewChild("Selection collider", slot.transform, typeof(Valve.VR.InteractionSystem.Interactable), typeof(ToolSelectionColliderBehaviour)).AddComponent<BoxCollider>();
            grip.center = new Vector3(0, 0.05f, 0);
            grip.size = Vector3.one * 0.1f;
        }
        Set(category, "m_tools", tools);
        Set(palette, "m_toolBehaviours", new ToolBehaviour[tools.Count]);
    }

    /// <summary> The desktop tool bar's tool box, its one category folded until the box's button unfolds it, holding a cell
    /// for each tool; the cells' instances, closed, in the overlay tools' holder on the desktop overlay, which the bar
    /// shows while one is open. </summary>
    private static void DesktopTools(VSPlayer player)
    {
        DesktopToolBar bar = player.GetDesktopToolbar();
        var holder = NewChild("Overlay tools", player.GetOverlayCameraDesktopCanvas().transform, typeof(RectTransform));
        holder.SetActive(false);
        Set(bar, "m_overlayToolsHolder", holder);

        var box = NewChild("Tool box", bar.transform, typeof(RectTransform), typeof(Image), typeof(HorizontalLayoutGroup)).AddComponent<ToolBox>();
        var category = NewChild("Tools", box.transform, typeof(RectTransform), typeof(Image)).AddComponent<ToolBoxCategory>();
        category.gameObject.SetActive(false);
        category.m_containerRect = category.m_currentObjRect = category.m_parentObjRect = (RectTransform)category.transform;
        Child(category, "m_text");
        Set(category, "m_containerImage", category.GetComponent<Image>());
        Set(box, "m_currentObj", box.transform);
        Set(box, "m_image", box.GetComponent<Image>());
        Set(box, "m_layout", box.GetComponent<HorizontalLayoutGroup>());
        Set(box, "m_categories", new List<GameObject> { category.gameObject });
        Set(box, "m_pressedColor", Color.grey);
        Set(box, "m_defaultColor", Color.white);
        Set(box, "m_tableName", "Toolbar");
        Set(box, "m_tableKey", "Tool box");
        Set(category, "m_activeColor", Color.black);
        Set(category, "m_inactiveColor", Color.grey);

        var subCell = Prefab("Sub cell", typeof(RectTransform), typeof(EventTrigger), typeof(DesktopSubCellBehavior));
        var items = new List<DesktopToolBarItem>();
        foreach (var (item, panel, _, parts) in s_tools)
        {
            var instance = NewChild(panel, holder.transform, typeof(RectTransform));
            instance.SetActive(false);
            parts(instance, false);
            var cell = NewChild(item, category.transform, typeof(RectTransform)).AddComponent<DesktopToolBarCell>();
            cell.m_toolName = item;
            cell.m_parentToolBar = bar;
            cell.m_instanceOfCell = instance;
            cell.m_cellImage = NewChild("Image", cell.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            cell.m_borderImage = NewChild("Border", cell.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            cell.m_subMenu = NewChild("Sub menu", cell.transform, typeof(RectTransform));
            cell.m_subMenu.SetActive(false);
            cell.m_subCellPrefab = subCell;
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = item;
            items.Add(new DesktopToolBarItem { m_toolName = item, m_toolGameObject = cell.gameObject, m_toolMiniature = sprite });
        }
        Set(category, "m_tools", items.Select(i => i.m_toolGameObject).ToList());
        Set(bar, "m_toolbarItems", items);
    }

    /// <summary> The measuring tool: its mode and line style lists (in their enums' order), its X/Y/Z constraint toggles, the
    /// text showing the measure, and the menu of a picked line's point, opened at the tool; held, its sensor (its end sphere, and the tape's end 0.25 m ahead, which finds
    /// the measures' points), the screen showing what it captures, and its X/Y/Z constraint buttons. </summary>
    private static void MeasureTool(GameObject tool, bool held)
    {
        var measure = tool.AddComponent<MeasureCreationBehaviour>();
        ((TMP_Dropdown)Child(measure, "m_measureDropdown")).AddOptions(new List<string> { "Tape", "Telemeter", "Angle" });
        ((TMP_Dropdown)Child(measure, "m_lineStyleDropdown")).AddOptions(new List<string> { "Simple", "Multiple" });
        foreach (string toggle in new[] { "m_toggleX", "m_toggleY", "m_toggleZ" })
            Child(measure, toggle);
        Child(measure, "m_desktopScreenDisplayer");
        Set(measure, "m_selectedLineMenuPrefab", SelectionMenu("Selection menu").menu.gameObject);
        Set(measure, "m_anchorForSelectionMenu", tool.transform);
        if (!held) return;

        var sensor = NewChild("Sensor", tool.transform).AddComponent<MeasureSensor>();
        Set(sensor, "m_measureCreationBehaviour", measure);
        Set(sensor, "m_endPickSphere", NewChild("End sphere", sensor.transform));
        var tapeEnd = NewChild("Tape end", sensor.transform).AddComponent<PickingSphereBehaviour>();
        tapeEnd.transform.localPosition = new Vector3(0, 0, 0.25f);
        Set(tapeEnd, "m_measureDetectionLayerMask", (LayerMask)LayerMask.GetMask("Measures"));
        Set(sensor, "m_tapePickSphereBehaviour", tapeEnd);
        var screen = NewChild("Screen", tool.transform).AddComponent<ScreenPickingDisplay>();
        Child(screen, "text");
        Set(screen, "measureSensor", sensor);
        Set(measure, "m_screenDisplayer", screen);
        var captured = (UnityEngine.Events.UnityEvent<(Vector3?, Vector3?, Collider)>)typeof(MeasureSensor).GetField("m_onMeasureCaptured", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sensor);
        captured.AddPersistentListener(measure.ReceiveMeasure);
        captured.AddPersistentListener(screen.OnMeasureCaptured);

        var options = NewChild("Options", tool.transform).AddComponent<Script.Tools.Measures.InteractionOptionsMeter>();
        var buttons = new List<GameObject>();
        foreach (MeasureCreationBehaviour.AXIS axis in new[] { MeasureCreationBehaviour.AXIS.X, MeasureCreationBehaviour.AXIS.Y, MeasureCreationBehaviour.AXIS.Z })
        {
            var button = NewChild(axis.ToString(), options.transform, typeof(Button), typeof(Image), typeof(AudioSource)).AddComponent<MesureButtonMeter>();
            button.axis = axis;
            button.m_OnActivation = new MesureButtonMeter.ButtonAction();
            button.m_OnActivation.AddPersistentListener(options.SetAction);
            buttons.Add(button.gameObject);
        }
        Set(options, "m_buttonsList", buttons);
        Set(measure, "m_interactionOptions", options);
    }

    /// <summary> The camera: its lens ("ToolCamera", which the panoramas' pass knows by name) rendering to its screen's
    /// texture, the message asking to open the shots' folder (hidden until the first shot) and the shot's notice shown in VR. </summary>
    private static void CameraTool(GameObject tool, bool held)
    {
        var camera = tool.AddComponent<ScreenshotBehaviour>();
        var lens = NewChild("ToolCamera", tool.transform, typeof(Camera)).GetComponent<Camera>();
        lens.targetTexture = new RenderTexture(200, 100, 24);
        Set(camera, "m_mainCamera", lens);
        Child(camera, "m_openFolderMsg").gameObject.SetActive(false);
        Child(camera, "m_vrTextNotification", Child(camera, "m_vrTextNotificationHolder").transform);
        tool.transform.Find("vrTextNotificationHolder").gameObject.SetActive(false);
        if (held) Set(camera, "m_toolBehaviour", tool.GetComponent<ToolBehaviour>());
    }

    /// <summary> The PDF tablet: its list's panel with the list of the imported documents (the prefab of a document's row,
    /// its label), and its viewer's panel (closed until a document is chosen) with the viewer and the document's title. </summary>
    private static void PdfTablet(GameObject tablet)
    {
        var pdf = tablet.AddComponent<TabletPDFBehaviour>();
        var row = Prefab("PDF row", typeof(RectTransform)).AddComponent<NameGroupPdf>();
        Child(row, "m_label");
        pdf.m_nameGroupPrefab = row.gameObject;
        Child(pdf, "m_contentTransform", Child(pdf, "m_listViewerPanel").transform);
        Transform viewer = Child(pdf, "m_pdfViewerPanel").transform;
        viewer.gameObject.SetActive(false);
        Child(pdf, "m_pdfViewer", viewer);
        Child(pdf, "m_pdfTitle", viewer);
    }

    /// <summary> The ticket list: the prefab of its rows (icon, buttons, title) and the list they go in, the tickets',
    /// annotations' and audio notes' visibility toggles, and the delete (with its buttons) and export confirmations, closed. </summary>
    private static void TicketsTablet(GameObject tablet)
    {
        var list = tablet.AddComponent<TicketMenuBehaviour>();
        Set(list, "m_listItem", WithParts(Prefab("Ticket row", typeof(RectTransform)).AddComponent<Script.IHM.NoteItemListBehaviour>()).gameObject);
        foreach (string field in new[] { "m_contentTransform", "m_toggleTicket", "m_toggleAnnotation", "m_toggleAudio" })
            Child(list, field);
        Transform delete = Child(list, "m_deleteConfirmationPrefab").transform;
        Child(list, "m_deleteConfirmationPrefabAcceptButton", delete);
        Child(list, "m_deleteConfirmationPrefabCancelButton", delete);
        delete.gameObject.SetActive(false);
        Child(list, "m_exportConfirmationPrefab").gameObject.SetActive(false);
    }

    /// <summary> The annotation tablet: its chooser, which the ticket list (laid out before it, beside it) and it point at
    /// each other; the panel of the program's annotation images, each a miniature (its sprite, highlight and background) that
    /// places the scene's annotation; the note form (its title and content fields with the texts they display, its texts, its
    /// type and urgency lists with their colliders, its buttons, the ticket it places) and its edit tab, closed. </summary>
    private static void AnnotationsTablet(GameObject tablet)
    {
        var chooser = tablet.AddComponent<AnnotationChooserBehaviour>();
        var list = tablet.transform.parent.GetComponentInChildren<TicketMenuBehaviour>(true);
        Set(chooser, "m_ticketMenuBehaviour", list);
        Set(list, "m_annotationChooserBehaviour", chooser);
        var panel = NewChild("Images", tablet.transform, typeof(RectTransform), typeof(HideSpriteOutsideRect)).AddComponent<AnnotationImagePanelBehaviour>();
        Set(panel, "m_annotationChooser", chooser);
        var miniature = Prefab("Annotation miniature", typeof(RectTransform), typeof(SpriteRenderer), typeof(AlwaysFacePlayer), typeof(Rigidbody),
            typeof(Valve.VR.InteractionSystem.Interactable), typeof(DefaultSelectionnable));
        miniature.GetComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        Child(miniature.AddComponent<SelectAnnotationThroughPanel>(), "m_image");
        var annotation = miniature.AddComponent<AnnotationWithOptionalTextBehaviour>();
        Set(annotation, "m_prefab", GlobalManager.Instance.GetResources().annotationPrefab);
        Set(annotation, "m_icon", miniature.GetComponent<SpriteRenderer>());
        Child(annotation, "m_backgroundImage");
        Set(panel, "m_annotationPrefab", miniature);

        var form = (NoteCreation)Child(chooser, "m_noteCreation");
        Set(form, "m_notePrefab", GlobalManager.Instance.GetResources().ticketPrefab);
        Set(form, "m_annotationChooserBehaviour", chooser);
        foreach (var (field, options) in new[] { ("m_typeOfTicket", new List<string> { "Ticket", "Note" }), ("m_urgencyOfTicket", new List<string> { "Faible", "Moyenne", "Elevée" }) })
        {
            var dropdown = (VrDropDown)Child(form, field);
            dropdown.gameObject.AddComponent<BoxCollider>(); // its own, which the palette turns off on the miniature
            dropdown.captionText = NewChild("Caption", dropdown.transform, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            dropdown.AddOptions(options);
        }
        foreach (var (field, text) in new[] { ("m_titleInputField", "m_title"), ("m_contentInputField", "m_content") })
        {
            var input = (TMP_InputField)Child(form, field);
            input.textComponent = (TMP_Text)Child(form, text, input.transform); // the form reads what its fields display
        }
        WithParts(form);
        Child(chooser, "m_editTab").gameObject.SetActive(false);
    }

    /// <summary> A tablet's tabs: the strip of their buttons (the prefab of a button added later: its picture and label) and
    /// the panel of their pages, each an AutoMenu, the first one opened first. </summary>
    private static (Button tab, Transform page)[] Tabs(MenuWithTabsGenerator tabs, params string[] pages)
    {
        Transform strip = Child(tabs, "m_tabsRectTransform").transform, panel = Child(tabs, "m_menuRectTransform").transform;
        Button TabButton(GameObject go)
        {
            var button = go.AddComponent<Button>();
            button.targetGraphic = go.AddComponent<Image>();
            NewChild("Label", go.transform, typeof(RectTransform), typeof(TextMeshProUGUI));
            return button;
        }
        Set(tabs, "m_buttonPrefab", TabButton(Prefab("Tab", typeof(RectTransform))).gameObject);
        var result = pages.Select(page => (TabButton(NewChild(page + " tab", strip, typeof(RectTransform))), NewChild(page, panel, typeof(RectTransform), typeof(AutoMenu)).transform)).ToArray();
        Set(tabs, "m_listOfTabs", result.Select(r => r.Item1).ToList());
        Set(tabs, "m_firstOpenedTab", result[0].Item2.GetComponent<AutoMenu>());
        return result;
    }

    /// <summary> The import menu: its tabs (on its own object, ahead of it, so awake when its first opening lists the documents),
    /// the file browser (the imported documents' list, the path field, the documents' type filters, all on), the preview (the
    /// image, PDF and video viewers) and the placed documents' list. </summary>
    private static void ImportTablet(GameObject tablet)
    {
        var tabs = tablet.AddComponent<MenuWithTabsGenerator>();
        var menu = tablet.AddComponent<Script.Tools.Import.ImportMenuBehaviour>();
        Set(menu, "m_menuWithTabsGenerator", tabs);
        Transform[] pages = Tabs(tabs, "Files", "Visualisation", "Gestion").Select(t => t.page).ToArray();
        Set(menu, "m_fileBrowserParent", pages[0]);
        Set(menu, "m_visualisationUI", pages[1].gameObject);
        Set(menu, "m_gestionUI", pages[2].gameObject);
        Child(menu, "m_contentParentTransform", pages[0]);
        Child(menu, "m_inputField", pages[0]);
        foreach (string filter in new[] { "m_toggleAllFiles", "m_toggleAllImages", "m_toggleAllVideos", "m_toggleAllSounds" })
            ((Toggle)Child(menu, filter, pages[0])).isOn = true;
        var image = Child(menu, "m_imageViewerVR", pages[1]).gameObject.AddComponent<ImagePanelBehaviour>();
        Child(image, "m_imageName");
        Child(image, "m_rawImage");
        Child(menu, "m_pdfViewerVR", pages[1]);
        Child(menu, "m_videoViewerVR", pages[1]);
        Child(menu, "m_gestionTransform", pages[2]);
        Set(menu, "m_worldImageItem", Tile("Placed document", typeof(Script.Tools.Import.AnnotationImportedDocumentVignette)));
    }

    /// <summary> The screens menu: the number of screens (1, 4 or 9), their grid, and the prefab of a screen (its preview, its
    /// list of cameras, its field of view's label and slider, up to 180°, and its full screen and windowed buttons). </summary>
    private static void ScreensTablet(GameObject tablet)
    {
        var menu = tablet.AddComponent<Script.Tools.Ecrans.EcransMenu>();
        var screen = Prefab("Screen", typeof(RectTransform)).AddComponent<Script.Tools.Ecrans.PanelEcranPrefabBehaviour>();
        foreach (string field in new[] { "m_imagePreview", "m_dropDownSelectedCamera", "m_labelFovValue", "m_btnFullScreenGO", "m_btnWindowedScreenGO" })
            Child(screen, field);
        ((Slider)Child(screen, "m_fovSlider")).maxValue = 180;
        Set(menu, "m_panelEcranPrefab", screen.gameObject);
        ((TMP_Dropdown)Child(menu, "m_dropDownSelectionQuantityEcrans")).AddOptions(new List<string> { "1", "4", "9" });
        Child(menu, "m_GridLayoutGroup");
    }

    /// <summary> The dosimeter: its panel and the dosimeter it registers (a box on the player's layer, with its alarm), which
    /// the desktop's panel switches on and off with itself. </summary>
    private static void DosimeterTool(GameObject tool, bool held)
    {
        var panel = tool.AddComponent<Script.Dosimetry.UI.DosimeterToolPanel>();
        var dosimeter = NewChild("Dosimeter", tool.transform, typeof(BoxCollider), typeof(AudioSource)).AddComponent<Script.Dosimetry.Devices.DosimeterBehaviour>();
        dosimeter.gameObject.layer = LayerMask.NameToLayer("Player");
        dosimeter.GetComponent<AudioSource>().clip = AudioClip.Create("Alarm", 1, 1, 44100, false);
        Set(panel, "m_dosimeterBehaviour", dosimeter);
        if (held) Set(panel, "m_toolBehaviour", tool.GetComponent<ToolBehaviour>());
    }

    /// <summary> The video tablet: its decoder, the screen (160 x 90) that shows it through its texture (1920 x 1080), the list
    /// of the imported videos (the prefab of a video's row, its label), the mute buttons, the title, the timeline's slider
    /// (its time and length shown) and the media player's controls (their buttons, and the events that the tablet hooks). </summary>
    private static void VideoTablet(GameObject tablet, bool held)
    {
        var viewer = tablet.AddComponent<VideoPlayerBehaviour>();
        Set(viewer, "m_videoPlayer", tablet.AddComponent<UnityEngine.Video.VideoPlayer>());
        var screen = (RectTransform)Child(viewer, "m_screen");
        screen.gameObject.AddComponent<RawImage>();
        screen.sizeDelta = new Vector2(160f, 90f);
        Set(viewer, "m_screenGameObject", screen.gameObject);
        Child(viewer, "m_contentTransform", Child(viewer, "m_secondaryScreenGameObject").transform);
        var row = Prefab("Video row", typeof(RectTransform)).AddComponent<NameGroupVideo>();
        Child(row, "m_label");
        Set(viewer, "m_nameGroupPrefab", row.gameObject);
        Set(viewer, "m_renderTexture", new RenderTexture(1920, 1080, 0));
        foreach (string field in new[] { "m_muteVideoButton", "m_unmuteVideoButton", "m_videoTitle" })
            Child(viewer, field);
        var slider = (Slider)Child(viewer, "m_slider");
        var timeline = slider.gameObject.AddComponent<TimelineBehaviour>();
        Child(timeline, "m_timeStampTextUGUI");
        Child(timeline, "m_timeMaximumTextUGUI");

        var media = (MediaPlayerBehaviour)Child(viewer, "m_mediaPlayer");
        Set(viewer, "m_controlGameObject", media.gameObject);
        Set(media, "m_slider", slider);
        foreach (FieldInfo field in typeof(MediaPlayerBehaviour).GetFields())
            if (field.FieldType == typeof(GameObject)) Child(media, field.Name);
            else if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(field.FieldType)) field.SetValue(media, Activator.CreateInstance(field.FieldType));
        if (held) Set(media, "m_toolBehaviour", tablet.GetComponent<ToolBehaviour>());
    }

    /// <summary> The formation tablet: its menu, and the navigator of its panels (home, formations, a formation's edition,
    /// episodes, an episode's edition and launch, the elements' grid and list, the elements to add), with the formations',
    /// episodes' and elements' lists in theirs, and the confirmation a tile's delete asks (closed). </summary>
    private static void FormationTablet(GameObject tablet)
    {
        var menu = tablet.AddComponent<Script.Formation.IHM.FormationMenu>();
        var navigator = tablet.AddComponent<Script.Formation.IHM.FormationPanelsNavigator>();
        Set(navigator, "m_formationMenu", menu);
        Set(menu, "m_panelsNavigator", WithParts(navigator));
        Child(menu, "m_formationsListContent", tablet.transform.Find("m_panelFormationsList"));
        Child(menu, "m_episodesListContent", tablet.transform.Find("m_panelEpisodesList"));
        Child(menu, "m_gestionElementsListContent", Child(menu, "m_gestionElementList", tablet.transform.Find("m_panelGestionElementsList")).transform);
        ConfirmationWindow(menu, tablet.transform);
    }

    /// <summary> A tablet's confirmation window (closed), set in its menu's field: its message and its two buttons. </summary>
    private static ConfirmationWindowBehaviour ConfirmationWindow(MonoBehaviour menu, Transform tablet)
    {
        var confirmation = (ConfirmationWindowBehaviour)Child(menu, "m_confirmationWindowBehaviour", tablet);
        foreach (string field in new[] { "m_messageToShow", "m_btnAccept", "m_btnCancel" })
            Child(confirmation, field);
        confirmation.gameObject.SetActive(false);
        return confirmation;
    }

    /// <summary> The info-action tiles' tablet: its tabs, the management (the tiles' list and its empty message) and the
    /// actions (the preview image, which the camera's view reaches, and its empty message), and the camera that films a bubble
    /// for the preview, sized to the bubble. </summary>
    private static void InfoActionsTablet(GameObject tablet)
    {
        var menu = tablet.AddComponent<InfoActionsMenu>();
        var tabs = Tabs((MenuWithTabsGenerator)Child(menu, "m_menuWithTabsGenerator"), "Gestion", "Actions");
        Set(menu, "m_gestionSublet", tabs[0].tab);
        Set(menu, "m_gestionMenuGo", tabs[0].page.gameObject);
        Set(menu, "m_actionsSublet", tabs[1].tab);
        Set(menu, "m_actionsMenuGo", tabs[1].page.gameObject);
        Transform gestion = tabs[0].page, actions = tabs[1].page;
        Child(menu, "m_contentParentTransformOfGestionListe", gestion);
        Child(menu, "m_messageWhenListEmpty", gestion);
        Child(menu, "m_rawImageToProjectInto", actions).gameObject.AddComponent<RawImageCameraRaycasterEvents>();
        Child(menu, "m_messageVisualizationEmpty", actions);
        Set(menu, "m_prefabCameraInfobulleDesktop", Prefab("Info bubble camera", typeof(Camera), typeof(AttachableCameraDrone), typeof(CameraToRawImage), typeof(ResizeCameraViewToFitObjectSize)));
    }

    /// <summary> The segmentation tablet: its tabs (the start, the shapes, the edition, the management and the predefined shapes)
    /// with their menus, the confirmation they ask (closed), the panel telling that the licence lacks segmentation, and the
    /// cut's loading icon and cancel button. </summary>
    private static void SegmentationTablet(GameObject tablet)
    {
        var panel = tablet.AddComponent<PanelSegmentationBehaviour>();
        var generator = (MenuWithTabsGenerator)Child(panel, "m_menuWithTabsGenerator");
        var tabs = Tabs(generator, "Start", "Shape", "Edition", "Management", "Predefined");
        Set(panel, "m_startMenu", tabs[0].page.gameObject);
        foreach (var (field, i) in new[] { ("m_shapeTab", 1), ("m_editionTab", 2), ("m_managementTab", 3), ("m_predefinedTab", 4) })
            Set(panel, field, tabs[i].tab);
        // The edition of an envelope: its name and rename button, the data it cuts, how its cut shows, its envelope's and
        // content's switches, the cut's button and label, and the warning that another envelope isolates.
        var edition = tabs[2].page.gameObject.AddComponent<SegmentationEditionMenuBehaviour>();
        foreach (string field in new[] { "m_renameInputField", "m_renameBtn", "m_models3dToggleBtn", "m_cloudToggleBtn", "m_isolationToggleBtn", "m_exclusionToggleBtn",
                     "m_segmentationBtn", "m_segmentationBtnText", "m_warningText", "m_shapeDisplayToggleBtn", "m_contentDisplayToggleBtn" })
            Child(edition, field);
        foreach (var (field, key) in new[] { ("m_labelApplySegmentation", "EditionSegmentationApply"), ("m_labelCancelSegmentation", "EditionSegmentationCancel"), ("m_labelCancelConfirmation", "EditionSegmentationCancelConfirmation") })
            Set(edition, field, key); // the cut button's labels and the cancel's question, keys of the "TabletteSegmentation" table
        var confirmation = ConfirmationWindow(edition, tablet.transform);
        Set(panel, "m_editionMenu", edition);
        // The shapes: their toggles in their holder, the create button, the envelopes' prefab and the preview's material.
        var shapes = tabs[1].page.gameObject.AddComponent<SegmentationShapesMenuBehaviour>();
        Transform holder = Child(shapes, "m_buttonsHolder").transform;
        foreach (string toggle in new[] { "m_cubeToggleBtn", "m_sphereToggleBtn", "m_cylinderToggleBtn" })
            Child(shapes, toggle, holder);
        Child(shapes, "m_createButton");
        Set(shapes, "m_prefabSegmentationItem", Script.General.Managers.GlobalManager.Instance.GetResources().SegmentationItemPrefab);
        Set(shapes, "m_temporaryMaterial", new Material(Shader.Find("Standard")) { name = "Envelope preview" });
        // The management: the envelopes' and their cuts' list, its display filter.
        var management = tabs[3].page.gameObject.AddComponent<SegmentationGestionMenuBehaviour>();
        Child(management, "m_gestionTransform");
        Child(management, "m_filterDropDown");
        Set(management, "m_confirmationWindowBehaviour", confirmation);
        Set(edition, "m_menuTabs", generator);
        foreach (MonoBehaviour menu in new MonoBehaviour[] { shapes, management })
        {
            Set(menu, "m_tabsMenu", generator);
            Set(menu, "m_editionMenu", edition);
        }
        Child(panel, "m_noLicensePanel");
        Child(panel, "m_loadingIcon", Child(panel, "m_loading").transform);
        Child(panel, "m_cancelBtn", tablet.transform.Find("loading"));
    }
}
