// The main scene's prefabs and resources: the resources asset's prefabs (the primitives' meshes, the
// model, group, line, point and ticket prefabs, the annotations, tooltips, notices, API sensors and
// signal, strokes, fire and collision markers), and the assets the build packs in its Resources,
// which the code loads by name (the pilotable objects' label and axis arrows, the question panel of
// the scenarios, the wheel's and the panoramas' materials, the file browsers, the resize label…).
// The art is not here: each is a blank placeholder carrying the components the code reads.
using System;
using System.Linq;
using Nova;
using Nova.TMP;
using Script;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interaction.UI;
using Script.Serialization.Objects;
using Script.Tools.Measures;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class MainScene
{
    /// <summary> The resources asset's prefabs, and the build's Resources that the code loads by name. </summary>
    private static void ResourcesPrefabs(GlobalResources resources)
    {
        resources.m_primitivesTab = Enum.GetValues(typeof(PrimitiveType)).Cast<PrimitiveType>().Select(PrimitiveMesh).ToList();
        // An imported model's part (its mesh and renderer, its info and the older wheel's item; the model builders add its colliders), and a group.
        resources.default3DModelPrefab = Prefab("Model", typeof(MeshFilter), typeof(MeshRenderer), typeof(Model3DInfo), typeof(VSItemBehaviour));
        resources.default3DModelPrefab.layer = LayerMask.NameToLayer("3D_Models_World");
        resources.default3DModelPrefab.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        resources.defaultGroup3DModelPrefab = Prefab("Group", typeof(GroupModel3dInfo));
        // A measured line: its segments' collider, its length labels and its axes; and its points.
        var segment = Prefab("Segment", typeof(CapsuleCollider), typeof(LineCollider), typeof(ActionMenuGenerator));
        segment.layer = LayerMask.NameToLayer("Measures");
        segment.GetComponent<CapsuleCollider>().radius = 0.02f;
        Set(segment.GetComponent<LineCollider>(), "m_collider", segment.GetComponent<CapsuleCollider>());
        var label = Prefab("Length label", typeof(UIBlock2D));
        PrefabPart<TextMeshPro>(label, "Text").gameObject.AddComponent<TextBlock>();
        var line = Prefab("Line", typeof(SerializableObjectBehaviour)).AddComponent<LineDrawer>();
        Set(line, "m_lineMaterial", new Material(Shader.Find("Standard")));
        Set(line, "m_lineOverlayMaterial", new Material(Shader.Find("Standard")));
        Set(line, "m_serializable", line.GetComponent<SerializableObjectBehaviour>());
        Set(line, "m_lineColliderPrefab", segment);
        Set(line, "m_lineLabelPrefab", label);
        Set(line, "m_axisRendererPrefab", Prefab("Axes", typeof(AxisRendererBehaviour)));
        resources.linePrefab = line.gameObject;
        resources.VSPointPrefab = Prefab("Point", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(VSDottedLine), typeof(VSPointBehaviour), typeof(ActionMenuGenerator));
        resources.VSPointPrefab.GetComponent<MeshFilter>().sharedMesh = resources.m_primitivesTab[(int)PrimitiveType.Sphere];
        resources.VSPointPrefab.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        resources.VSPointPrefab.transform.localScale = Vector3.one * 0.05f;
        // Its visuals (first child, which the measures' overlay moves to its layer), and the point as the key plan's
        // camera sees it, shown while its line lies on the floor shown there.
        NewChild("Visuals", resources.VSPointPrefab.transform);
        var keyPlanPoint = NewChild("Key plan point", resources.VSPointPrefab.transform, typeof(MeshFilter), typeof(MeshRenderer));
        keyPlanPoint.layer = LayerMask.NameToLayer("Keyplan");
        keyPlanPoint.GetComponent<MeshFilter>().sharedMesh = resources.m_primitivesTab[(int)PrimitiveType.Sphere];
        Set(resources.VSPointPrefab.GetComponent<VSPointBehaviour>(), "m_keyPlanVisual", keyPlanPoint);
        // The desktop menus of a segment and of a point, which their generators make on the desktop overlay.
        var collider = segment.GetComponent<LineCollider>();
        ActionMenu(segment.GetComponent<ActionMenuGenerator>(), "Sélection d'une polyligne", "Êtes-vous sûr de vouloir supprimer la polyligne entière ?",
            ("Commencer une mesure", collider.ForceCreatePoint, false), ("Subdiviser le segment (BETA)", collider.SubdivideSegment, false),
            ("Extrusion de la polyligne (BETA)", collider.Extrude, false), ("Supprimer la polyligne", collider.DeleteCompleteLine, true));
        var point = resources.VSPointPrefab.GetComponent<VSPointBehaviour>();
        ActionMenu(resources.VSPointPrefab.GetComponent<ActionMenuGenerator>(), "Sélection d'un point", "Êtes-vous sûr de vouloir supprimer le point sélectionné ?",
            ("Modification du point", point.ModifyPoint, false), ("Supprimer le point", point.DeletePoint, true));
        // A ticket: a grabbable note with its title, text, priority and background.
        var ticket = Prefab("Ticket", typeof(BoxCollider), typeof(Rigidbody), typeof(DefaultSelectionnable)).AddComponent<Script.IHM.TicketBehaviour>();
        Set(ticket, "m_title", PrefabPart<TextMeshProTextBlock>(ticket.gameObject, "Title"));
        Set(ticket, "m_content", PrefabPart<TMP_InputField>(ticket.gameObject, "Content"));
        Set(ticket, "m_priority", PrefabPart<TextMeshProTextBlock>(ticket.gameObject, "Priority"));
        Set(ticket, "m_background", PrefabPart<UIBlock2D>(ticket.gameObject, "Background"));
        resources.ticketPrefab = ticket.gameObject;
        // An icon annotation: it faces the user; its menu (the lock and unlock buttons of its facing and verticality) and its confirmation, each on its canvas.
        var annotation = Annotation<AnnotationWithOptionalTextBehaviour>("Annotation", typeof(AlwaysFacePlayer));
        var menu = PrefabPart<Canvas>(annotation.gameObject, "Menu");
        Set(annotation, "m_menuCanvas", menu);
        Set(annotation, "m_confirmationCanvas", PrefabPart<Canvas>(annotation.gameObject, "Confirmation"));
        foreach (string field in new[] { "m_lockVerticalityButton", "m_unlockVerticalityButton", "m_lockRotationButton", "m_unlockRotationButton" })
            Set(annotation, field, PrefabPart<Transform>(menu.gameObject, field).gameObject);
        resources.annotationPrefab = annotation.gameObject;
        var document = Annotation<Script.Tools.Annotation.AnnotationImportedDocument>("Imported document annotation", typeof(AlwaysFacePlayer), typeof(RescalableWithoutUI));
        GameObject Holder(string field, Transform parent = null)
        {
            var part = new GameObject(field);
            part.transform.SetParent(parent ?? document.transform, false);
            Set(document, field, part);
            return part;
        }
        document.GetIcon.transform.SetParent(Holder("m_imageGO").transform, false);
        foreach (string field in new[] { "m_pdfGO", "m_videoGO", "m_lockVerticalityButton", "m_unlockVerticalityButton", "m_lockRotationButton",
            "m_unlockRotationButton", "m_showAsMiniatureButton", "m_dontShowAsMiniatureButton" })
            Holder(field);
        Transform miniature = Holder("m_miniatureHolderGO").transform;
        foreach (string field in new[] { "m_miniatureFileNotFoundGO", "m_miniatureImageGO", "m_miniaturePdfGO", "m_miniatureVideoGO" })
            Holder(field, miniature);
        resources.AnnotationImportedDocumentPrefab = document.gameObject;
        resources.AnnotationVocal = Prefab("Vocal annotation", typeof(BoxCollider), typeof(AudioSource), typeof(NORRINO.Scripts.AnnotationAudioBehavior));
        resources.POVKeyplanPrefab = Prefab("Station on key plan", typeof(RectTransform), typeof(Script.POI.POIBehaviour));
        resources.POIKeyplanPrefab = Prefab("POI on key plan", typeof(RectTransform), typeof(Script.POI.POIBehaviour));
        resources.MiniaturePOIOnPlan = Prefab("POI miniature on plan", typeof(RectTransform));
        // The question to the user on joining again: its text and yes/no buttons, following the user's gaze.
        var notice = Prefab("Notification 3D", typeof(Script.Interaction.FollowPlayerDependingOnAngle)).AddComponent<Script.IHM.Notification3D>();
        Set(notice, "m_text", PrefabPart<TextMeshPro>(notice.gameObject, "Text"));
        Set(notice, "m_yesBtn", PrefabPart<VRButton>(notice.gameObject, "Yes"));
        Set(notice, "m_noBtn", PrefabPart<VRButton>(notice.gameObject, "No"));
        resources.notification3D = notice.gameObject;
        // The title shown beside a model reached through the wheel, and the desktop's tooltip.
        var highlight = Prefab("Highlight tooltip", typeof(TextBlock), typeof(LineRenderer)).AddComponent<Tooltip3DHighlight>();
        Set(highlight, "m_title", highlight.GetComponent<TextBlock>());
        Set(highlight, "m_lineRenderer", highlight.GetComponent<LineRenderer>());
        resources.tooltipHighlight = highlight.gameObject;
        var tooltip = Prefab("Canvas tooltip", typeof(RectTransform), typeof(Canvas));
        var tooltipText = PrefabPart<TextMeshProUGUI>(tooltip, "Text");
        var tooltipBackground = PrefabPart<RectTransform>(tooltip, "Background");
        foreach (MonoBehaviour script in new MonoBehaviour[] { tooltip.AddComponent<Script.CanvasToolTip>(), tooltip.AddComponent<Script.IHM.Desktop.CanvasToolTip>() })
        {
            Set(script, "m_toolTipTmp", tooltipText);
            Set(script, "m_backgroundTransform", tooltipBackground);
        }
        // The text's localisation, which the tooltips fill from their table and key.
        Set(tooltip.GetComponent<Script.IHM.Desktop.CanvasToolTip>(), "m_localizeStringEvent", tooltipText.gameObject.AddComponent<UnityEngine.Localization.Components.LocalizeStringEvent>());
        resources.canvasTooltip = tooltip;
        foreach (var (shape, field) in new[] { (PrimitiveType.Cube, "APISensorCube"), (PrimitiveType.Cylinder, "APISensorCylinder"), (PrimitiveType.Sphere, "APISensorSphere") })
        {
            var sensor = Prefab(field, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(DefaultSelectionnable)).AddComponent<Script.ViSuAPI.APISensor>();
            sensor.GetComponent<MeshFilter>().sharedMesh = resources.m_primitivesTab[(int)shape];
            Set(sensor, "m_tmpTitle", PrefabPart<TextMeshPro>(sensor.gameObject, "Title"));
            Set(sensor, "m_tmpValue", PrefabPart<TextMeshPro>(sensor.gameObject, "Value"));
            Set(sensor, "m_defaultSelectionnable", sensor.GetComponent<DefaultSelectionnable>());
            typeof(GlobalResources).GetField(field).SetValue(resources, sensor.gameObject);
        }
        var signal = Prefab("API signal", typeof(BoxCollider), typeof(DefaultSelectionnable)).AddComponent<Script.ViSuAPI.APISignal>();
        Set(signal, "m_confirmationWindowBehaviour", PrefabPart<ConfirmationWindowBehaviour>(signal.gameObject, "Confirmation"));
        Set(signal, "m_tmpTitle", PrefabPart<TextMeshPro>(signal.gameObject, "Title"));
        Set(signal, "m_tmpDescription", PrefabPart<TextMeshPro>(signal.gameObject, "Description"));
        Set(signal, "m_selectionnable", signal.GetComponent<DefaultSelectionnable>());
        Set(signal, "m_buttonTransform", PrefabPart<Transform>(signal.gameObject, "Button"));
        resources.APISignal = signal.gameObject;
        // A drawn stroke: its line, its selection and network parts, and its highlight.
        var stroke = Prefab("Stroke", typeof(LineRenderer), typeof(Rigidbody), typeof(DefaultSelectionnable), typeof(SerializableObjectBehaviour)).AddComponent<Script.Creation.Stroke>();
        stroke.GetComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Set(stroke, "m_serializableObjectBehaviour", stroke.GetComponent<SerializableObjectBehaviour>());
        Set(stroke, "m_highlightFilter", PrefabPart<MeshFilter>(stroke.gameObject, "Highlight"));
        resources.Stroke = stroke.gameObject;
        resources.FirePrefab = Prefab("Fire", typeof(Script.Fx.SpreadingFire));
        resources.SphereCollisionPrefab = Prefab("Collision sphere", typeof(MeshFilter), typeof(MeshRenderer));
        resources.CloneForCollisionPrefab = Prefab("Collision clone", typeof(MeshFilter), typeof(MeshRenderer));
        resources.LowFrictionMaterial = new PhysicMaterial { name = "Low friction" };
        resources.HighFrictionMaterial = new PhysicMaterial { name = "High friction" };
        resources.DefaultShader = Shader.Find("Standard");

        // The build's Resources: the pilotable objects' label and axis arrows, the scenarios' question panel (its
        // question, four answer buttons and numpad field), the older wheel's and the panoramas' materials, the
        // remote hands' ray, the file browsers, the resize label, the force-hover indicator and the hand label.
        Resources.Add("Etiquette", Prefab("Etiquette"));
        Resources.Add("UI/fleche", Prefab("fleche", typeof(MeshFilter), typeof(MeshRenderer)));
        foreach (string name in new[] { "Materials/Axis/AxisX", "Materials/Axis/AxisY", "Materials/Axis/AxisZ", "Roue_platine_enfant", "Roue_platine_enfant_Selected",
            "Roue_platine_parent", "Roue_platine_parent_Selected", "SteamVR_HoverHighlight", "6Sided", "Cubemap" })
            Resources.Add(name, new Material(Shader.Find("Standard")) { name = name.Substring(name.LastIndexOf('/') + 1) });
        var panel = Prefab("QcmPrefab").AddComponent<QuestionAndAnswersBehaviour>();
        Set(panel, "m_questionGameObject", PrefabPart<TextMeshProUGUI>(PrefabPart<Transform>(panel.gameObject, "Question").gameObject, "Label").transform.parent.gameObject);
        var answers = PrefabPart<Transform>(panel.gameObject, "Answers");
        for (int i = 0; i < 4; i++)
        {
            var button = PrefabPart<Transform>(answers.gameObject, "Button" + i).gameObject;
            button.SetActive(false);
            PrefabPart<TextMeshPro>(button, "Text");
        }
        Set(panel, "m_qcmAnswersGameObject", answers.gameObject);
        var input = PrefabPart<Transform>(panel.gameObject, "Input").gameObject;
        Set(panel, "m_inputAnswerGameObject", input);
        Set(panel, "m_inputFieldText", PrefabPart<Text>(input, "Field"));
        Set(panel, "m_inputFieldPlaceHolder", PrefabPart<Text>(input, "Placeholder"));
        Resources.Add("NORRINOScenario/QcmPrefab", panel.gameObject);
        var ray = Prefab("Raycast pointer", typeof(MeshFilter), typeof(MeshRenderer));
        ray.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Resources.Add("UserMulti/RaycastPointerPrefab", ray);
        Resources.Add("UserMulti/RaycastContactSpherePrefab", Prefab("Raycast contact sphere", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Add("UI/FileBrowser/SimpleFileBrowserCanvas WorldVariant", Prefab("File browser world", typeof(RectTransform), typeof(Canvas), typeof(SimpleFileBrowser.FileBrowser), typeof(Script.IHM.SimpleFileBrowser.VsFileBrowser)));
        Resources.Add("UI/FileBrowser/SimpleFileBrowserCanvas WorldVariant ResizableVariant", Prefab("File browser world resizable", typeof(RectTransform), typeof(Canvas), typeof(SimpleFileBrowser.FileBrowser), typeof(Script.IHM.SimpleFileBrowser.VsFileBrowser)));
        Resources.Add("UI/FileBrowser/SimpleFileBrowserWithBackground", Prefab("File browser overlay", typeof(RectTransform), typeof(Canvas), typeof(SimpleFileBrowser.FileBrowser)));
        var resize = Prefab("ResizeUI");
        PrefabPart<TextMeshPro>(resize, "Label");
        PrefabPart<UIBlock2D>(resize, "Line");
        Resources.Add("ResizeUI/ResizeUI", resize);
        Resources.Add("UI/Force/ForceHoverIndicator", Prefab("Force hover indicator"));
        Resources.Add("SparkleSystemDestroy", Prefab("Sparkles", typeof(ParticleSystem)));
        var handLabel = Prefab("Hand label");
        PrefabPart<TextMeshProUGUI>(handLabel, "Text");
        Resources.Add("UI/HandEtiquette", handLabel);
    }

    /// <summary> An annotation: grabbable, selectable and saved, with its icon and its text field and background. </summary>
    private static T Annotation<T>(string name, params Type[] components) where T : AnnotationWithOptionalTextBehaviour
    {
        var annotation = Prefab(name, new[] { typeof(Rigidbody), typeof(Valve.VR.InteractionSystem.Interactable), typeof(DefaultSelectionnable), typeof(SerializableObjectBehaviour) }
            .Concat(components).ToArray()).AddComponent<T>();
        Set(annotation, "m_prefab", annotation.gameObject);
        var icon = PrefabPart<SpriteRenderer>(annotation.gameObject, "Icon");
        icon.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        Set(annotation, "m_icon", icon);
        var text = PrefabPart<Transform>(annotation.gameObject, "m_textGameObject");
        Set(annotation, "m_textGameObject", text.gameObject);
        Set(annotation, "m_tmpInputField", PrefabPart<TMP_InputField>(text.gameObject, "Text"));
        Set(annotation, "m_textBackground", PrefabPart<Image>(text.gameObject, "Background"));
        return annotation;
    }

    /// <summary> An action menu generator's menu and its actions, each calling the prefab's own method, as the scene
    /// file holds them; an action asked for first has the generator's ControlledByConfirmationMenu as second listener. </summary>
    private static void ActionMenu(ActionMenuGenerator generator, string header, string confirmation, params (string name, UnityAction action, bool confirmed)[] actions)
    {
        var (menu, button) = SelectionMenu(generator.name + " menu");
        Set(generator, "m_contextMenuHolder", menu.gameObject);
        Set(generator, "m_buttonPrefab", button);
        Set(generator, "m_menuHeader", header);
        Set(generator, "m_confirmationText", confirmation);
        Set(generator, "m_ListActions", actions.Select(a =>
        {
            var onClick = new Button.ButtonClickedEvent();
            onClick.AddPersistentListener(a.action);
            if (a.confirmed) onClick.AddPersistentListener(generator.ControlledByConfirmationMenu);
            return new ContextMenuButton { actionName = a.name, actionEvent = onClick };
        }).ToList());
    }

    /// <summary> A selection menu (its header, its buttons' panel and closing button, its buttons sized with their collider, its
    /// confirmation with its question and accept button, hidden), and the prefab of its buttons. </summary>
    private static (Script.IHM.SelectionSubMenuBehaviour menu, GameObject button) SelectionMenu(string name)
    {
        var menu = Prefab(name, typeof(RectTransform)).AddComponent<Script.IHM.SelectionSubMenuBehaviour>();
        var button = Prefab(name + " button", typeof(RectTransform), typeof(Image), typeof(BoxCollider), typeof(Button));
        PrefabPart<TextMeshProUGUI>(button, "Label");
        Set(menu, "m_buttonPrefab", button);
        Set(menu, "m_header", PrefabPart<TextMeshProUGUI>(menu.gameObject, "Header"));
        var main = PrefabPart<RectTransform>(menu.gameObject, "Main");
        Set(menu, "m_mainPanelGameObject", main.gameObject);
        Set(menu, "m_buttonPanelRectTransform", PrefabPart<RectTransform>(main.gameObject, "Buttons"));
        Set(menu, "m_closeButton", PrefabPart<Button>(menu.gameObject, "Close"));
        var question = PrefabPart<RectTransform>(menu.gameObject, "Confirmation").gameObject;
        question.SetActive(false);
        Set(menu, "m_confirmationGameObject", question);
        Set(menu, "m_confirmationText", PrefabPart<TextMeshProUGUI>(question, "Question"));
        Set(menu, "m_acceptConfirmationButton", PrefabPart<Button>(question, "Accept"));
        return (menu, button);
    }

    /// <summary> A part of a prefab: a child of that name carrying the component. </summary>
    private static T PrefabPart<T>(GameObject prefab, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(prefab.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary> A primitive's mesh, as the engine's built-in ones (in PrimitiveType's order): the box of its size. </summary>
    private static Mesh PrimitiveMesh(PrimitiveType type)
    {
        Vector3 size = type switch
        {
            PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(1, 2, 1),
            PrimitiveType.Plane => new Vector3(10, 0, 10),
            PrimitiveType.Quad => new Vector3(1, 1, 0),
            _ => Vector3.one
        };
        var corners = Enumerable.Range(0, 8).Select(i => Vector3.Scale(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f), size)).ToArray();
        int[] faces = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        return new Mesh { name = type.ToString(), vertices = corners, normals = corners.Select(c => c.normalized).ToArray(), triangles = faces };
    }
}
