using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Script.IHM;
using Script.Network.Voice;
using Nova;
using Script;
using Script.General.Managers;
using Script.IHM.Desktop.Toolbar;
using Script.Licensing.Cryptlex;
using Script.Interaction.UI;
using Script.Tools.InfobulleNova;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Valve.VR;
using Xunit;
using static Tests.P03EquipmentTests;

namespace Tests
{
    /// <summary>The info bubble of a 3D model, on the desktop: the laser's pick opens it, behind the licence gate.</summary>
    public class P12InfoBubbleTests
    {
        /// <summary>The prefabs, under an inactive holder as assets that never wake.</summary>
        internal static Transform Assets
        {
            get
            {
                if (s_assets) return s_assets;
                var assets = new GameObject("Assets");
                assets.SetActive(false);
                return s_assets = assets.transform;
            }
        }

        private static Transform s_assets;

        /// <summary>The main scene, its player started on desktop (or in VR) and standing at the origin.</summary>
        internal static void Scene(bool vr = false)
        {
            EngineLoop.Reset();
            P13PlayerTests.ForgetSingletons();
            MainScene.Build();
            P09AvatarTests.PlayerRig(VSPlayer.Instance, vr);
        }

        /// <summary>A model as the import places it: a box on the models' layer.</summary>
        internal static Model3DInfo Model(string name, Vector3 position)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(BoxCollider));
            Renderer(go, Color.grey);
            go.layer = LayerMask.NameToLayer("3D_Models_World");
            go.transform.position = position;
            return go.AddComponent<Model3DInfo>();
        }

        private static readonly FieldInfo s_notifications = typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>The notification manager, as the start makes it, and the queue of its temporary (or lasting) notices.</summary>
        internal static Queue<NotificationBehaviour.NotificationStruct> Notifications(bool temporary = true)
        {
            var manager = new NotificationManager(false, null);
            s_notifications.SetValue(null, manager);
            return (Queue<NotificationBehaviour.NotificationStruct>)typeof(NotificationManager)
                .GetField(temporary ? "m_pileOfTemporaryNotification" : "m_pileOfNotification", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        }

        internal static void NotificationsOff() => s_notifications.SetValue(null, null);

        /// <summary>The desktop hand's laser over the player's info bubbles, aimed at a model 5 m ahead.</summary>
        private static Model3DInfo DesktopLaserOnAModel()
        {
            Scene();
            var model = Model("Pump", new Vector3(0, 0, 5));
            var laser = VSPlayer.Instance.leftHand.GetComponentInChildren<LaserPointerDesktop>();
            laser.SetOrigin(Vector3.zero);
            laser.SetDirection(Vector3.forward);
            EngineLoop.RunFrame();
            return model;
        }

        /// <summary>The left button pressed, held the given time while the mouse moves, and released.</summary>
        private static void Click(float held = 1f / 60f, float moved = 0f)
        {
            Input.mousePosition = new Vector3(100, 100, 0);
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.RunFrame();
            Input.mousePosition += new Vector3(moved, 0, 0);
            Input.SetKey(KeyCode.Mouse0, false);
            EngineLoop.RunFrame(held);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void AShortClickOfTheDesktopLaserOnAModelOpensItsBubbleWithItsName()
        {
            var model = DesktopLaserOnAModel();
            Click();

            var bubble = Object.FindObjectOfType<Tooltip3D>();
            Assert.NotNull(bubble);
            Assert.EndsWith(">Pump", bubble.GetName());

            // The stand-in licence has no Gestion3DModels flag: hiding the model is refused with its notification.
            var pile = Notifications();
            typeof(LaunchingBehaviour).GetProperty("InitialLoadingEnded").SetValue(null, true);
            var hide = bubble.GetComponentsInChildren<CustomButtonBoolean>().Single(b => b.name == "m_hideOrShowButton");
            hide.SetState(true); // the click flips the button before its handler runs
            bubble.SwitchVisibilityMode();
            Assert.False(hide.State);
            Assert.True(model.GetComponent<Renderer>().enabled);
            Assert.Equal(LocalizationUtil.GetLocalizedString("Infobulle Nova", "NoGestion3DModelsLicense"), pile.Single().Text);
            typeof(LaunchingBehaviour).GetProperty("InitialLoadingEnded").SetValue(null, false);
            NotificationsOff();
        }
            [Fact]
        public void ALongPressADragOrTheToolbarUnderTheMouseOpenNoBubbleAndASecondClickReplacesTheFirst()
        {
            DesktopLaserOnAModel();
            Click(held: 0.3f);
            Click(moved: 20f);
            VSPlayer.Instance.GetDesktopToolbar().IsHovering = true;
            Click();
            Assert.Null(Object.FindObjectOfType<Tooltip3D>());

            VSPlayer.Instance.GetDesktopToolbar().IsHovering = false;
            Click();
            var first = Object.FindObjectOfType<Tooltip3D>();
            Click();
            Tooltip3D second = Assert.Single(Object.FindObjectsOfType<Tooltip3D>());
            Assert.NotSame(first, second);
        }
    }
}
