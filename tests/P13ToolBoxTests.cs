using System;
using System.Collections.Generic;
using System.Reflection;
using Script;
using Script.General.Managers;
using Script.IHM.Desktop.Toolbar;
using Script.Licensing.Cryptlex;
using Script.Network.Voice;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The tool box of the tablet and the desktop tool bar's cells, behind the licence gate (the licence stand-in refuses).</summary>
    public class P13ToolBoxTests : IDisposable
    {
        public P13ToolBoxTests()
        {
            EngineLoop.Reset();
            P13PlayerTests.ForgetSingletons();
            P13PlayerTests.ForgetPlayerEvents();
            MainScene.Build();
            EngineLoop.RunFrame();
        }

        public void Dispose() => P13PlayerTests.ForgetPlayerEvents();

        private static T Ui<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void TheToolBoxUnfoldsItsCategoriesAndACategoryFoldsItsTools()
        {
            var box = Ui<Image>("Tool box");
            var categoryGo = Ui<Image>("Measures", box.transform).gameObject;
            categoryGo.SetActive(false);
            var tool = Ui<Image>("Tape measure", categoryGo.transform);
            var pressed = new Color(0.2f, 0.6f, 1f);
            ToolBox toolBox = P03EquipmentTests.Make<ToolBox>("Tool box button", t =>
            {
                P03EquipmentTests.Set(t, "m_currentObj", box.GetComponent<RectTransform>());
                P03EquipmentTests.Set(t, "m_image", box);
                P03EquipmentTests.Set(t, "m_categories", new List<GameObject> { categoryGo });
                P03EquipmentTests.Set(t, "m_layout", box.gameObject.AddComponent<HorizontalLayoutGroup>());
                P03EquipmentTests.Set(t, "m_pressedColor", pressed);
                P03EquipmentTests.Set(t, "m_defaultColor", Color.white);
            });
            ToolBoxCategory category = categoryGo.AddComponent<ToolBoxCategory>();
            category.m_containerRect = category.m_currentObjRect = category.m_parentObjRect = categoryGo.GetComponent<RectTransform>();
            P03EquipmentTests.Set(category, "m_text", Ui<TextMeshProUGUI>("Label", categoryGo.transform));
            P03EquipmentTests.Set(category, "m_containerImage", categoryGo.GetComponent<Image>());
            P03EquipmentTests.Set(category, "m_tools", new List<GameObject> { tool.gameObject });
            P03EquipmentTests.Set(category, "m_inactiveColor", Color.gray);
            P03EquipmentTests.Set(category, "m_activeColor", Color.black);

            toolBox.OnClicked();
            Assert.True(categoryGo.activeSelf);
            Assert.Equal(pressed, box.color);
            Assert.Equal(5, box.GetComponent<HorizontalLayoutGroup>().padding.right);

            // A category starts unfolded: a click folds its tools, another unfolds them.
            category.OnClicked();
            Assert.False(tool.gameObject.activeSelf);
            Assert.Equal(Color.gray, categoryGo.GetComponentInChildren<TextMeshProUGUI>().color);
            category.OnClicked();
            Assert.True(tool.gameObject.activeSelf);

            toolBox.OnClicked();
            Assert.False(categoryGo.activeSelf);
            Assert.Equal(Color.white, box.color);
            Assert.Equal(0, box.GetComponent<HorizontalLayoutGroup>().padding.right);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void TheToolBoxButtonHoveredShowsItsLocalizedNameInTheSharedTooltipUntilTheMouseLeavesIt()
        {
            P09AvatarTests.PlayerRig(VSPlayer.Instance, false); // started on desktop, whose overlay canvas holds the button
            var button = new GameObject("Tool box button", typeof(RectTransform));
            button.transform.SetParent(VSPlayer.Instance.GetOverlayCameraDesktopCanvas().transform, false);
            button.SetActive(false);
            ToolBox toolBox = button.AddComponent<ToolBox>();
            P03EquipmentTests.Set(toolBox, "m_tableName", "Toolbar");
            P03EquipmentTests.Set(toolBox, "m_tableKey", "Tool box");
            button.SetActive(true);

            toolBox.OnMouseEnterCell();
            EngineLoop.RunFrame();
            // The scene has no tooltip of its own: the resources asset's is cloned, put on the button and shown.
            CanvasToolTip tooltip = CanvasToolTip.Instance;
            Assert.Same(button.transform, tooltip.transform.parent);
            Assert.True(tooltip.gameObject.activeSelf);
            Assert.Equal("Tool box", tooltip.GetComponentInChildren<TextMeshProUGUI>().text);

            toolBox.OnMouseExitCell();
            Assert.False(tooltip.gameObject.activeSelf);
        }

        [Fact]
        public void WithoutTheLicencesPermitATablettesToolIsGreyedAndTheDesktopCellDoesNotOpenItsToolAndTellsTheUser()
        {
            // The tablet's tool item: greyed and its button switched off from its start on.
            var image = Ui<Image>("Dosimeter item");
            var button = image.gameObject.AddComponent<Button>();
            var panel = Ui<Image>("Dosimeter tool").gameObject;
            panel.SetActive(false);
            P03EquipmentTests.Make<ToolBoxItem>("Dosimeter", item =>
            {
                P03EquipmentTests.Set(item, "m_image", image);
                P03EquipmentTests.Set(item, "m_button", button);
                P03EquipmentTests.Set(item, "m_tool", panel);
                P03EquipmentTests.Set(item, "m_tableKey", "Dosimeter Tool");
            });
            EngineLoop.RunFrame();
            Assert.Equal(Color.grey, image.color);
            Assert.False(button.enabled);

            // The desktop tool bar's cell: a click leaves its tool closed and notifies.
            DesktopToolBar bar = VSPlayer.Instance.GetDesktopToolbar();
            var cellGo = new GameObject("Measure cell", typeof(RectTransform));
            cellGo.SetActive(false);
            cellGo.transform.SetParent(bar.transform, false);
            for (int i = 0; i < 4; i++) Ui<Image>("Part " + i, cellGo.transform);
            var cell = cellGo.AddComponent<DesktopToolBarCell>();
            var tool = Ui<Image>("MeasureToolPanel").gameObject;
            tool.SetActive(false);
            cell.m_instanceOfCell = tool;
            cell.m_cellImage = cellGo.transform.GetChild(0).GetComponent<Image>();
            cell.m_subMenu = Ui<Image>("Sub menu", cellGo.transform).gameObject;
            cell.m_subCellPrefab = Ui<Image>("Sub cell").gameObject;
            cellGo.SetActive(true);
            EngineLoop.RunFrame();
            Assert.Same(bar, cell.m_parentToolBar);
            Assert.Equal(Color.grey, cell.m_cellImage.color);

            cell.OnClick();
            Assert.False(tool.activeSelf);
            Assert.Null(bar.m_cellInstancied);
            NotificationManager.Get().TryEmptyQueue();
            Assert.Contains(Object.FindObjectsOfType<NotificationBehaviour>(), n => n.Text.text == "NoVRLearningLicense");
        }
    }
}
