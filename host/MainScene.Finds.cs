// The main scene's objects that the code finds by itself (FindObjectOfType, GameObject.Find by name): the search
// wheel's manager with its wheel, closed until a menu opens it; the segmentation manager; the environment
// controller on the data root, with the holder its miniature goes to; the home scene's behaviour; and the key
// plan's camera, looking down, which UserManager switches on. Blank placeholders carrying the components and
// references the code reads, as the rest of MainScene.
using Script.General.Managers;
using Script.IHM.WheelBrowser.NewWheel;
using Script.Interaction.SelectionSystem;
using Script.Segmentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
    private static void BuildFinds(GlobalManager manager)
    {
        new GameObject("SegmentationManager").AddComponent<SegmentationManager>();
        SearchWheel();
        var environment = GameObject.Find("Data").AddComponent<EnvironmentControllerBehaviour>();
        var line = new GameObject("Scale line", typeof(LineRenderer));
        line.transform.SetParent(environment.transform, false);
        Set(environment, "m_lineRenderer", line.GetComponent<LineRenderer>());
        Set(environment, "m_scaleInfoPrefab", Prefab("Scale info", typeof(TextMeshPro)));
        Set(manager, "m_miniaturePointCloudTr", new GameObject("Miniature point cloud").transform);
        GameObject.Find("PrefabsFromEltefenWithAvatarsNewHome").AddComponent<SceneHomeBehaviour>();
        // The key plan's camera, on while a key plan screen shows it (UserManager counts them), moved freely, looking
        // straight down on the plans below it (nothing in the code turns it).
        var keyPlan = new GameObject("KeyplanCamera", typeof(Camera)).AddComponent<KeyPlanCameraBehaviour>();
        keyPlan.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        keyPlan.gameObject.SetActive(false);
        keyPlan.m_keyPlanCamera = keyPlan.GetComponent<Camera>();
        keyPlan.m_keyPlanCamera.orthographic = true;
        keyPlan.m_playerCamera = Script.VSPlayer.Instance.GetMainVrCamera();
        keyPlan.CameraMode = KeyPlanCameraBehaviour.OrthoCameraMode.Free;
        Set(manager.UserManager, "m_keyPlanCamera", keyPlan);
    }

    /// <summary> The search wheel, closed: its manager with the miniature holder, the teleport button and the items'
    /// sprites, and the wheel of seven panels round a centred one (each with its label and miniature), the parent
    /// panel, the torus that turns it, and the animator whose select and back states hand over the lists. </summary>
    private static void SearchWheel()
    {
        var root = new GameObject("SearchWheel");
        root.SetActive(false);
        var controller = new RuntimeAnimatorController { name = "Search wheel" };
        var idle = new RuntimeAnimatorController.State { name = "Idle" };
        controller.states.Add(idle);
        foreach (string step in new[] { "Select", "Back" })
        {
            idle.transitions.Add(new RuntimeAnimatorController.Transition { destination = step, parameter = step, trigger = true });
            var state = new RuntimeAnimatorController.State { name = step };
            state.behaviours.Add(ScriptableObject.CreateInstance<ExecuteActionsOnStateMachine>());
            state.transitions.Add(new RuntimeAnimatorController.Transition { destination = "Idle", parameter = step, value = false });
            controller.states.Add(state);
        }
        var wheel = new GameObject("Wheel", typeof(Animator));
        wheel.transform.SetParent(root.transform, false);
        wheel.GetComponent<Animator>().runtimeAnimatorController = controller;
        GameObject Panel(string name)
        {
            var panel = new GameObject(name);
            panel.transform.SetParent(wheel.transform, false);
            new GameObject("Label", typeof(Text)).transform.SetParent(panel.transform, false);
            return panel;
        }
        Image Miniature(GameObject panel)
        {
            var miniature = new GameObject("Miniature", typeof(RectTransform), typeof(Image));
            miniature.transform.SetParent(panel.transform, false);
            return miniature.GetComponent<Image>();
        }
        var behaviour = wheel.AddComponent<SearchWheelBehaviour>();
        GameObject[] panels = new GameObject[7];
        var miniatures = new System.Collections.Generic.List<Image>();
        for (int i = 0; i < panels.Length; i++) miniatures.Add(Miniature(panels[i] = Panel("Panel " + i)));
        Set(behaviour, "m_childrenPanels", panels);
        Set(behaviour, "m_childrenPanelsMiniature", miniatures);
        Set(behaviour, "m_parentPanel", Panel("Parent panel"));
        Set(behaviour, "m_parentPanelMiniature", Miniature(wheel.transform.Find("Parent panel").gameObject));
        var information = new GameObject("Information", typeof(TextMeshPro));
        information.transform.SetParent(wheel.transform, false);
        Set(behaviour, "m_informationTextMeshPro", information.GetComponent<TextMeshPro>());
        // The torus turned by the hand or a click on a panel: a knob about its Z axis, a full turn, that turns the
        // wheel a panel every 15 degrees.
        var torus = new GameObject("Torus", typeof(VSCircularDrive)).AddComponent<TorusWheelInteractionBehaviour>();
        torus.transform.SetParent(wheel.transform, false);
        var drive = torus.GetComponent<VSCircularDrive>();
        (drive.axisOfRotation, drive.minAngle, drive.maxAngle) = (Valve.VR.InteractionSystem.CircularDrive.Axis_t.ZAxis, 0, 360);
        Set(torus, "m_searchWheelBehaviour", behaviour);
        Set(torus, "m_vsCircularDrive", drive);
        Set(behaviour, "m_torusWheelInteractionBehaviour", torus);

        var manager = root.AddComponent<SearchWheelManager>();
        Set(manager, "m_searchWheelBehaviour", behaviour);
        var holder = new GameObject("Miniature holder", typeof(BoxCollider), typeof(ThrowableWithFixPlaceInSpaceBehaviour));
        holder.transform.SetParent(root.transform, false);
        Set(manager, "m_miniaturePlaceHolder", holder.transform);
        var teleport = new GameObject("Teleport button", typeof(RectTransform));
        teleport.transform.SetParent(root.transform, false);
        Set(manager, "m_teleportButton", teleport);
        var boundingBox = Prefab("Transparent bounding box");
        new GameObject("Content", typeof(BoxCollider)).transform.SetParent(boundingBox.transform, false);
        Set(manager, "m_transparentBoundingBoxPrefab", boundingBox);
        foreach (string sprite in new[] { "m_fileSprite", "m_folderSprite", "m_groupItem3dSprite", "m_item3dSprite", "m_unknownItemSprite" })
            Set(manager, sprite, Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
    }
}
