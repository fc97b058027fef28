using System.Collections.Generic;
using System.Linq;
using CYLARIA.Interaction;
using Script;
using Script.Interaction.SelectionSystem;
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;
using Xunit;
using static Tests.P03EquipmentTests;

namespace Tests
{
    /// <summary>The VR tool palette: its category lays out the tools' miniatures; the licence decides what a grip on one makes.</summary>
    public class P12PaletteTests
    {
        /// <summary>A shape with a mesh of the given size, as the art would give it.</summary>
        private static GameObject Shape(string name, float size, Transform parent)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.GetComponent<MeshFilter>().sharedMesh.bounds = new Bounds(Vector3.zero, Vector3.one * size);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>The palette UserManager spawned under the player from the scene's prefab, its one category given the
        /// measuring tool's prefab and a slot for it, as the art would.</summary>
        private static Palette Palette(GameObject palette, out GameObject tool)
        {
            var prefab = tool = Shape("MeasureToolPrefab", 0.3f, P12InfoBubbleTests.Assets);
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<DefaultSelectionnable>();
            prefab.AddComponent<ToolBehaviour>().DisplayableName = "Mètre";

            var category = palette.GetComponentInChildren<Category>(true);
            Set(category, "m_tools", new List<GameObject> { prefab });
            Shape("Slot", 0.1f, category.transform.Find("slotRoot"));
            Set(palette.GetComponent<Palette>(), "m_toolBehaviours", new ToolBehaviour[1]);
            return palette.GetComponent<Palette>();
        }

        [Fact]
        public void TheCategoryLaysOutAMiniatureAndAGripOnItIsRefusedWithoutTheLearningLicence()
        {
            P12InfoBubbleTests.Scene(vr: true);
            var hand = (VSHand)VSPlayer.Instance.rightHand;
            var palette = Palette(UserManager.GetInstanceOfPalette().gameObject, out var tool);
            palette.gameObject.SetActive(true);
            EngineLoop.RunFrames(3);

            ToolBehaviour miniature = palette.GetCurrentToolBehaviours()[0];
            Assert.True(miniature && miniature.m_isMiniature);
            Assert.Same(tool, miniature.m_currentToolPrefab);
            Assert.Equal("Slot", miniature.transform.parent.name);
            Assert.Equal(0.1f / 0.3f, miniature.transform.localScale.x, 3); // shrunk to fit its slot
            Assert.All(miniature.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));

            var pile = P12InfoBubbleTests.Notifications();
            miniature.OnGrip(hand);
            Assert.Equal(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), pile.Single().Text);
            Assert.DoesNotContain(VSPlayer.Instance.GetComponentsInChildren<ToolBehaviour>(), t => !t.m_isMiniature);
            Assert.Null(hand.currentAttachedObject);
            P12InfoBubbleTests.NotificationsOff();
        }
            [Fact]
        public void TheDesktopMirrorGreysTheUnlicensedToolAndRefusesToCreateIt()
        {
            P12InfoBubbleTests.Scene(vr: true);
            var palettePrefab = (GameObject)typeof(UserManager).GetField("m_palettePrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(Script.General.Managers.GlobalManager.Instance.UserManager);
            Palette(UserManager.GetInstanceOfPalette().gameObject, out var tool);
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

            var pile = P12InfoBubbleTests.Notifications();
            button.Create();
            Assert.Equal(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), pile.Single().Text);
            Assert.DoesNotContain(Object.FindObjectsOfType<ToolBehaviour>(), t => t.name == "MeasureToolPrefab");
            P12InfoBubbleTests.NotificationsOff();
        }
            [Fact]
        public void TheDesktopToolbarGreysTheUnlicensedToolsCellsAndRefusesToOpenThem()
        {
            P12InfoBubbleTests.Scene(vr: false);
            var toolbar = VSPlayer.Instance.GetDesktopToolbar();
            toolbar.GetComponentInChildren<ToolBox>().OnClicked(); // its category of cells unfolded
            EngineLoop.RunFrame();
            Assert.All(toolbar.GetComponentsInChildren<DesktopToolBarCell>(), c => Assert.Equal(Color.grey, c.m_cellImage.color));

            var cell = toolbar.GetToolbarElementByName("Mesureur").m_toolGameObject.GetComponent<DesktopToolBarCell>();
            var pile = P12InfoBubbleTests.Notifications();
            cell.OnClick();
            Assert.Equal(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), pile.Single().Text);
            Assert.False(cell.m_instanceOfCell.activeSelf);
            Assert.False(cell.m_subMenu.activeSelf);
            Assert.Equal(Color.black, cell.m_borderImage.color);
            Assert.Null(toolbar.m_cellInstancied);
            P12InfoBubbleTests.NotificationsOff();
        }
    }
}
