// The tools the user takes, as the scene file and the build's prefabs hold them (not here): the desktop tool bar's
// items, each a cell of the tool box's category opening its tool's instance on the desktop overlay, found by their
// names ("Mesureur", "InfoActions", "Segmentation"...). Blank placeholders carrying the tools' components and the
// references the code reads, as the rest of MainScene.
using System;
using System.Collections.Generic;
using System.Linq;
using Script;
using Script.IHM.Desktop.Toolbar;
using Script.InfoActions;
using Script.Segmentation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class MainScene
{
    /// <summary> The tools: the desktop tool bar's item name, its instance's name, and what lays out the tool's parts. </summary>
    private static readonly (string item, string panel, Action<GameObject> parts)[] s_tools =
    {
        ("Mesureur", "MeasureToolPanel", MeasureTool),
        ("InfoActions", "InfoActionsTablet", InfoActionsTablet),
        ("Segmentation", "SegmentationTablet", tablet => WithParts(tablet.AddComponent<PanelSegmentationBehaviour>())),
    };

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

        var items = new List<DesktopToolBarItem>();
        foreach (var (item, panel, parts) in s_tools)
        {
            var instance = NewChild(panel, holder.transform, typeof(RectTransform));
            instance.SetActive(false);
            parts(instance);
            var cell = NewChild(item, category.transform, typeof(RectTransform)).AddComponent<DesktopToolBarCell>();
            cell.m_toolName = item;
            cell.m_parentToolBar = bar;
            cell.m_instanceOfCell = instance;
            cell.m_cellImage = NewChild("Image", cell.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            cell.m_borderImage = NewChild("Border", cell.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            cell.m_subMenu = NewChild("Sub menu", cell.transform, typeof(RectTransform));
            cell.m_subMenu.SetActive(false);
            cell.m_subCellPrefab = Prefab("Sub cell", typeof(RectTransform), typeof(EventTrigger), typeof(DesktopSubCellBehavior));
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = item;
            items.Add(new DesktopToolBarItem { m_toolName = item, m_toolGameObject = cell.gameObject, m_toolMiniature = sprite });
        }
        Set(category, "m_tools", items.Select(i => i.m_toolGameObject).ToList());
        Set(bar, "m_toolbarItems", items);
    }

    /// <summary> The measuring tool: its mode and line style lists (in their enums' order), its X/Y/Z constraint toggles, the
    /// text showing the measure, and the menu of a picked line's point (its header, button panel and button, and its
    /// confirmation), opened at the tool. </summary>
    private static void MeasureTool(GameObject tool)
    {
        var measure = tool.AddComponent<MeasureCreationBehaviour>();
        ((TMP_Dropdown)Child(measure, "m_measureDropdown")).AddOptions(new List<string> { "Tape", "Telemeter", "Angle" });
        ((TMP_Dropdown)Child(measure, "m_lineStyleDropdown")).AddOptions(new List<string> { "Simple", "Multiple" });
        foreach (string toggle in new[] { "m_toggleX", "m_toggleY", "m_toggleZ" })
            Child(measure, toggle);
        Child(measure, "m_desktopScreenDisplayer");
        var menu = Prefab("Selection menu", typeof(RectTransform)).AddComponent<Script.IHM.SelectionSubMenuBehaviour>();
        Set(menu, "m_buttonPrefab", Prefab("Selection menu button", typeof(RectTransform), typeof(BoxCollider), typeof(Button)));
        Child(menu, "m_buttonPanelRectTransform");
        Child(menu, "m_header");
        Child(menu, "m_acceptConfirmationButton", Child(menu, "m_confirmationGameObject").transform);
        Set(measure, "m_selectedLineMenuPrefab", menu.gameObject);
        Set(measure, "m_anchorForSelectionMenu", tool.transform);
    }

    /// <summary> The info-action tiles' tablet: its management and actions tabs with their pages, the management list and
    /// its empty message, the preview image and its empty message, and the camera that films a bubble for the preview. </summary>
    private static void InfoActionsTablet(GameObject tablet)
    {
        var menu = tablet.AddComponent<InfoActionsMenu>();
        foreach (string field in new[] { "m_gestionMenuGo", "m_gestionSublet", "m_contentParentTransformOfGestionListe", "m_messageWhenListEmpty",
                     "m_actionsMenuGo", "m_actionsSublet", "m_rawImageToProjectInto", "m_messageVisualizationEmpty" })
            Child(menu, field);
        Set(menu, "m_menuWithTabsGenerator", WithParts(tablet.AddComponent<Script.IHM.MenuWithTabsGenerator>()));
        Set(menu, "m_prefabCameraInfobulleDesktop", Prefab("Info bubble camera", typeof(Camera), typeof(AttachableCameraDrone)));
    }
}
