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
    public class ToolBoxTests : IDisposable
    {
        public ToolBoxTests()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            PlayerTests.ForgetPlayerEvents();
            MainScene.Build();
            EngineLoop.RunFrame();
        }

        public void Dispose() => PlayerTests.ForgetPlayerEvents();

        /// <summary>The host's tool of a desktop tool bar item, opened as its cell opens it once the licence grants the tool's
        /// permit (the licence stand-in refuses it): the overlay tools' holder shown, the tool's instance open, on the
        /// desktop (the player started there if he was not).</summary>
        internal static T OpenTool<T>(string item) where T : Component
        {
            if (!VSPlayer.Instance.rig2DFallback.activeSelf) AvatarTests.PlayerRig(VSPlayer.Instance, false);
            DesktopToolBar bar = VSPlayer.Instance.GetDesktopToolbar();
            var cell = bar.GetToolbarElementByName(item).m_toolGameObject.GetComponent<DesktopToolBarCell>();
            bar.ActivateOverlayToolsHolder();
            cell.m_instanceOfCell.SetActive(true);
            bar.m_cellInstancied = cell.gameObject;
            return cell.m_instanceOfCell.GetComponentInChildren<T>();
        }

        private static T Ui<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void TheToolBoxUnfoldsItsCategoriesAndACategoryFoldsItsTools()
        {
            ToolBox toolBox = VSPlayer.Instance.GetDesktopToolbar().GetComponentInChildren<ToolBox>();
            ToolBoxCategory category = toolBox.GetComponentInChildren<ToolBoxCategory>(true);
            var box = toolBox.GetComponent<Image>();
            GameObject cell = VSPlayer.Instance.GetDesktopToolbar().GetToolbarElementByName("Mesureur").m_toolGameObject;
            Assert.False(category.gameObject.activeSelf);

            toolBox.OnClicked();
            Assert.True(category.gameObject.activeSelf);
            Assert.Equal(Color.grey, box.color);
            Assert.Equal(5, toolBox.GetComponent<HorizontalLayoutGroup>().padding.right);

            // A category starts unfolded: a click folds its tools, another unfolds them.
            category.OnClicked();
            Assert.False(cell.activeSelf);
            Assert.Equal(Color.grey, category.GetComponentInChildren<TextMeshProUGUI>().color);
            category.OnClicked();
            Assert.True(cell.activeSelf);

            toolBox.OnClicked();
            Assert.False(category.gameObject.activeSelf);
            Assert.Equal(Color.white, box.color);
            Assert.Equal(0, toolBox.GetComponent<HorizontalLayoutGroup>().padding.right);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void TheToolBoxButtonHoveredShowsItsLocalizedNameInTheSharedTooltipUntilTheMouseLeavesIt()
        {
            AvatarTests.PlayerRig(VSPlayer.Instance, false); // started on desktop
            ToolBox toolBox = VSPlayer.Instance.GetDesktopToolbar().GetComponentInChildren<ToolBox>();

            toolBox.OnMouseEnterCell();
            EngineLoop.RunFrame();
            // The scene has no tooltip of its own: the resources asset's is cloned, put on the button and shown.
            CanvasToolTip tooltip = CanvasToolTip.Instance;
            Assert.Same(toolBox.transform, tooltip.transform.parent);
            Assert.True(tooltip.gameObject.activeSelf);
            Assert.Equal("Tool box", tooltip.GetComponentInChildren<TextMeshProUGUI>().text);

            toolBox.OnMouseExitCell();
            Assert.False(tooltip.gameObject.activeSelf);
        }

        [Fact]
        public void WithoutTheLicencesPermitATablettesToolIsGreyedAndItsButtonOff()
        {
            // The tablet's tool item: greyed and its button switched off from its start on.
            var image = Ui<Image>("Dosimeter item");
            var button = image.gameObject.AddComponent<Button>();
            var panel = Ui<Image>("Dosimeter tool").gameObject;
            panel.SetActive(false);
            EquipmentTests.Make<ToolBoxItem>("Dosimeter", item =>
            {
                EquipmentTests.Set(item, "m_image", image);
                EquipmentTests.Set(item, "m_button", button);
                EquipmentTests.Set(item, "m_tool", panel);
                EquipmentTests.Set(item, "m_tableKey", "Dosimeter Tool");
            });
            EngineLoop.RunFrame();
            Assert.Equal(Color.grey, image.color);
            Assert.False(button.enabled);
        }
    }
}
