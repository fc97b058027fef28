using System.Collections.Generic;
using System.Linq;
using CYLARIA.Interaction;
using Script;
using Script.Interaction.SelectionSystem;
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The VR tool palette: its category lays out the tools' miniatures; the licence decides what a grip on one makes.</summary>
    public class PaletteTests
    {
        /// <summary>The host's palette tool of the given name, as a grip on its miniature makes it once the licence grants the tool's
        /// permit (the licence stand-in refuses it): a copy of the category's prefab under the player, held in the hand (its grip kept pressed).</summary>
        internal static GameObject TakeTool(string name, Valve.VR.InteractionSystem.Hand hand)
        {
            GameObject prefab = UserManager.GetInstanceOfPalette().GetComponentInChildren<Category>(true).GetTools().Single(t => t.name == name);
            GameObject tool = Object.Instantiate(prefab, hand.transform.position, prefab.transform.rotation, VSPlayer.Instance.transform);
            tool.name = prefab.name;
            tool.GetComponent<Rigidbody>().useGravity = false;
            var behaviour = tool.GetComponent<ToolBehaviour>();
            behaviour.AddToListOfCurrentTools();
            hand.grabGripAction.SetStatePowerwall(hand.handType, true);
            hand.AttachObject(tool, Valve.VR.InteractionSystem.GrabTypes.Grip, behaviour.attachmentFlags);
            return tool;
        }

        [Fact]
        public void TheCategoryLaysOutTheToolsMiniaturesAndTheLicenceRefusesTheToolsFromThePaletteAndTheToolbar()
        {
            InfoBubbleTests.Scene(vr: true);
            var hand = (VSHand)VSPlayer.Instance.rightHand;
            Palette palette = UserManager.GetInstanceOfPalette();
            List<GameObject> tools = palette.GetComponentInChildren<Category>(true).GetTools();
            palette.gameObject.SetActive(true);
            var console = System.Console.Out;
            var log = new System.IO.StringWriter();
            System.Console.SetOut(log);
            try { ScenarioTests.RunFramesUntil(() => palette.GetCurrentToolBehaviours().All(t => t)); }
            finally { System.Console.SetOut(console); }
            Assert.DoesNotContain("[Exception]", log.ToString());

            ToolBehaviour[] miniatures = palette.GetCurrentToolBehaviours();
            Assert.Equal(tools, miniatures.Select(m => m.m_currentToolPrefab));
            Assert.All(miniatures, m => Assert.True(m.m_isMiniature));
            Assert.Equal(tools.Select((_, i) => "Slot " + (i + 1)), miniatures.Select(m => m.transform.parent.name));
            Assert.Equal(0.1f / 0.3f, miniatures[0].transform.localScale.x, 3); // shrunk to fit its slot
            // (the annotation tablet's image panel adds their own to its images afterwards)
            Assert.All(miniatures.SelectMany(m => m.GetComponentsInChildren<Collider>()).Where(c => !c.GetComponent<SelectAnnotationThroughPanel>()), c => Assert.False(c.enabled));

            // A hand on the camera's miniature hovers its slot's collider (not the annotation tablet's lists beside it); its grip reaches the tool's licence check, which refuses it.
            var pile = InfoBubbleTests.Notifications();
            hand.transform.position = miniatures[1].transform.position;
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second
            for (int i = 0; i < 12; i++, EngineLoop.RunFrame())
                Assert.Same(miniatures[1].transform.parent, hand.hoveringInteractable.transform.parent);
            GrabTests.Grip(hand, true);
            Assert.Equal(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), pile.Single().Text);
            Assert.DoesNotContain(VSPlayer.Instance.GetComponentsInChildren<ToolBehaviour>(), t => !t.m_isMiniature);
            Assert.Null(hand.currentAttachedObject);

            // The desktop tool bar's cells, unfolded, are greyed; a click on one leaves its tool closed and tells why.
            var toolbar = VSPlayer.Instance.GetDesktopToolbar();
            toolbar.GetComponentInChildren<ToolBox>().OnClicked();
            EngineLoop.RunFrame();
            Assert.All(toolbar.GetComponentsInChildren<DesktopToolBarCell>(), c => Assert.Equal(Color.grey, c.m_cellImage.color));
            var cell = toolbar.GetToolbarElementByName("Mesureur").m_toolGameObject.GetComponent<DesktopToolBarCell>();
            pile.Clear();
            cell.OnClick();
            Assert.Equal(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), pile.Single().Text);
            Assert.False(cell.m_instanceOfCell.activeSelf);
            Assert.False(cell.m_subMenu.activeSelf);
            Assert.Equal(Color.black, cell.m_borderImage.color);
            Assert.Null(toolbar.m_cellInstancied);
            InfoBubbleTests.NotificationsOff();
        }
            [Fact]
        public void TheDesktopMirrorGreysTheUnlicensedToolAndRefusesToCreateIt()
        {
            InfoBubbleTests.Scene(vr: true);
            var palettePrefab = (GameObject)typeof(UserManager).GetField("m_palettePrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(Script.General.Managers.GlobalManager.Instance.UserManager);
            GameObject tool = UserManager.GetInstanceOfPalette().GetComponentInChildren<Category>(true).GetTools().First();
            var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            sprite.name = "MeasureToolPrefab";
            var panel = new GameObject("Virtual palette");
            panel.SetActive(false);
            var virtualPalette = panel.AddComponent<VirtualPaletteBehaviour>();
            Image Image(string name)
            {
                var image = new GameObject(name).AddComponent<Image>();
                image.transform.SetParent(panel.transform, false);
                image.material = new Material(Shader.Find("UI/Default"));
                return image;
            }
            var toolImage = Image("Tool slot");
            var button = toolImage.gameObject.AddComponent<VirtualToolButton>();
            Set(button, "m_image", toolImage);
            Set(button, "m_virtualPalette", virtualPalette);
            var category = Image("Category").gameObject.AddComponent<VirtualCategory>();
            Set(category, "m_image", category.GetComponent<Image>());
            Set(category, "m_virtualPalette", virtualPalette);
            Set(category, "m_images", new List<Image> { toolImage });
            Set(category, "m_tools", new List<GameObject> { tool });
            category.Sprites = new List<Sprite> { sprite };
            Set(virtualPalette, "m_virtualCategories", new List<VirtualCategory> { category });
            Set(virtualPalette, "m_palettePrefab", palettePrefab);
            panel.SetActive(true);
            EngineLoop.RunFrame();

            Assert.Same(sprite, toolImage.sprite);
            Assert.Equal(Color.gray, toolImage.material.color);
            Assert.Equal(VirtualCategory.s_ActivatedCategoryColor, category.GetComponent<Image>().material.color);

            var pile = InfoBubbleTests.Notifications();
            button.Create();
            Assert.Equal(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), pile.Single().Text);
            Assert.DoesNotContain(Object.FindObjectsOfType<ToolBehaviour>(), t => t.name == "MeasureToolPrefab");
            InfoBubbleTests.NotificationsOff();
        }
    }
}
