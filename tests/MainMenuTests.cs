/*
 * Drives IHMMenu, the top menu, with simulated left clicks and the H key. The menu is wired by
 * reflection to panels under one shared parent and to its buttons. Build either takes the VR main
 * scene from InfoBubbleTests or creates a bare GlobalManager, InputManager and VSPlayer. In both
 * cases it forces the player's private initialization state to HasInitialized and then attaches
 * the menu. The tests cover one panel open at a time, the desktop and VR switches under the
 * licence, and the information panel before and after a project is read.
 */
using System;
using System.IO;
using System.Reflection;
using Script.General.Project;
using Script.Pov.IO;
using TMPro;
using UnityEngine.Localization.Components;
using Script;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The top menu as the scene holds it, behind the licence gate: its panels share one parent.</summary>
    public class MainMenuTests
    {
        /// <summary>
        /// A single left-button event is built with no EventSystem and reused for every click.
        /// </summary>
        private static readonly PointerEventData s_leftClick = new PointerEventData(null) { button = PointerEventData.InputButton.Left };

        private GameObject m_shared, m_info, m_config, m_quit, m_training;
        private Button m_infoButton, m_configButton, m_quitButton, m_desktopButton, m_vrButton;

        /// <summary>The main scene's player (started, in VR) and the top menu with its four panels; or, for the menu's
        /// branch without a licence manager (the main scene always has one), a GlobalManager, InputManager and player of the test's own.</summary>
        private void Build(bool mainScene = true)
        {
            // Reads the private field's type so that "HasInitialized" is parsed into that enum
            // without naming it; Enum.Parse throws if the name is absent.
            object started = Enum.Parse(typeof(VSPlayer).GetField("m_initializationState", BindingFlags.Instance | BindingFlags.NonPublic).FieldType, "HasInitialized");
            if (mainScene)
            {
                InfoBubbleTests.Scene(vr: true);
                Set(VSPlayer.Instance, "m_initializationState", started);
            }
            else
            {
                // The main-scene branch gets its scene from InfoBubbleTests.Scene, so only this
                // branch resets the loop before building its own objects.
                EngineLoop.Reset();
                new GameObject("GlobalManager").AddComponent<GlobalManager>();
                Make<InputManager>("InputManager");
                Make<VSPlayer>("Player", p =>
                {
                    p.trackingOriginTransform = p.transform;
                    Set(p, "m_initializationState", started);
                });
            }
            // One frame runs before the menu is created and another after it, so each set of new
            // components passes through the loop before any click.
            EngineLoop.RunFrame();

            m_shared = new GameObject("Parameters and info");
            GameObject Panel(string name)
            {
                var panel = new GameObject(name);
                panel.transform.SetParent(m_shared.transform, false);
                // Panels start inactive; activeInHierarchy is true only when both the panel and
                // m_shared are active, which is why the tests check both.
                panel.SetActive(false);
                return panel;
            }
            Button NewButton(string name) => new GameObject(name).AddComponent<Button>();
            (m_info, m_config, m_quit, m_training) = (Panel("Info"), Panel("Config"), Panel("Quit"), Panel("Training"));
            (m_infoButton, m_configButton, m_quitButton, m_desktopButton, m_vrButton) =
                (NewButton("i"), NewButton("config"), NewButton("quit"), NewButton("desktop"), NewButton("vr"));
            // Set and Make come from EquipmentTests through the static using; each menu field is
            // assigned by its name.
            Make<IHMMenu>("Top menu", m =>
            {
                Set(m, "m_parametersAndInfoMainObject", m_shared);
                Set(m, "m_infoButton", m_infoButton); Set(m, "m_infoTarget", m_info);
                Set(m, "m_config", m_configButton); Set(m, "m_configTarget", m_config);
                Set(m, "m_applicationQuitButton", m_quitButton); Set(m, "m_applicationQuitTarget", m_quit);
                Set(m, "m_buttonFormationPilote", NewButton("training")); Set(m, "m_buttonFormationPiloteTarget", m_training);
                Set(m, "m_desktopButton", m_desktopButton); Set(m, "m_vrButton", m_vrButton);
                Set(m, "m_connectionIcon", new GameObject("API connected"));
                Set(m, "m_scriptIHMVRButtonIcon", Make<IHMVRButtonIcon>("icon", i => Set(i, "m_imageComponent", i.gameObject.AddComponent<Image>())));
            });
            EngineLoop.RunFrame();
        }

        [Fact]
        public void InfoConfigAndQuitOpenOnePanelAtATimeAndTheHKeyTogglesTheConfiguration()
        {
            Build();

            m_infoButton.OnPointerClick(s_leftClick);
            Assert.True(m_info.activeInHierarchy);

            m_configButton.OnPointerClick(s_leftClick);
            Assert.True(m_config.activeInHierarchy);
            Assert.False(m_info.activeSelf);

            // The key is held for exactly one frame, which closes the configuration panel and its
            // shared parent.
            Input.SetKey(KeyCode.H, true);
            EngineLoop.RunFrame();
            Input.SetKey(KeyCode.H, false);
            Assert.False(m_config.activeSelf);
            Assert.False(m_shared.activeSelf);

            // The quit prompt stands alone: it shows under the shared parent, the others close.
            m_infoButton.OnPointerClick(s_leftClick);
            m_quitButton.OnPointerClick(s_leftClick);
            Assert.True(m_quit.activeInHierarchy);
            Assert.False(m_info.activeSelf);
            // A second click on quit closes the quit panel and also its shared parent.
            m_quitButton.OnPointerClick(s_leftClick);
            Assert.False(m_quit.activeSelf || m_shared.activeSelf);
        }

        [Fact]
        public void InVrOnlyTheDesktopSwitchShowsAndTheRefusedLicenceBlocksIt()
        {
            Build();
            // In VR only the desktop switch is shown and the VR switch is hidden.
            Assert.True(m_desktopButton.gameObject.activeSelf);
            Assert.False(m_vrButton.gameObject.activeSelf);
            // The licence stand-in refuses: no desktop feature, so neither switch can be pressed.
            Assert.False(LicenseGlobalManager.Instance.FeaturesManager.DesktopFlag);
            Assert.False(m_desktopButton.interactable || m_vrButton.interactable);

            // Without a licence manager, a branch that the main scene (which always has one) does not reach, both can be pressed.
            Build(mainScene: false);
            Assert.True(m_desktopButton.interactable && m_vrButton.interactable);
        }

        [Fact]
        public void TheInformationPanelShowsTheVersionAndTheLoadedProjectsNameAndPath()
        {
            // A unique temp folder whose name starts with "info-", deleted in finally.
            string project = Directory.CreateTempSubdirectory("info-").FullName;
            try
            {
                Directory.CreateDirectory(Path.Combine(project, "DATA"));
                // The project file gives the name "Projet B", and DATA holds a site structure with
                // a zero origin and a project.conf.
                File.WriteAllText(Path.Combine(project, "ViSu.vyp"), "<NorbeLor VYPversion=\"5\"><Project><name>Projet B</name></Project></NorbeLor>");
                File.WriteAllText(Path.Combine(project, "DATA", "Site_Structure.xml"), "<SiteStructure><origin>0 0 0</origin></SiteStructure>");
                File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), "FileVersion::1\n");
                Build();
                TMP_Text Text(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();
                TMP_Text version = Text("version"), name = Text("name"), location = Text("location");
                // This LocalizeStringEvent is checked at the end: it is disabled once a project is
                // read, so the project name is not replaced by the localized text.
                var localized = name.gameObject.AddComponent<LocalizeStringEvent>();
                name.text = "Nom du projet";
                location.text = "?";
                // The third argument parents the info content under m_info, so it comes into view
                // when the info panel opens.
                var panel = Make<InfomationMenu>("Info content", i =>
                {
                    Set(i, "m_versionNumber", version); Set(i, "m_projectName", name); Set(i, "m_projectLocation", location);
                }, m_info.transform);
                m_infoButton.OnPointerClick(s_leftClick);
                Assert.Equal(Application.version, version.text);
                Assert.Equal("Nom du projet", name.text); // no project yet: the name keeps its localized text
                // With no project read, the location is emptied even though it was set to "?"
                // beforehand.
                Assert.Equal("", location.text);

                GlobalManager global = GlobalManager.Instance;
                global.ProjectReader = new ProjectReader(new DirectoryInfo(project));
                // The window-title hook calls Windows (user32/Kernel32) when a project is read: no such window here.
                typeof(ProjectRoot).GetField(nameof(ProjectRoot.OnProjectRootCreated), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                Assert.True(global.TourManager.ReadProject(project));
                // The first click closes the panel opened earlier and the second opens it again,
                // so its texts are filled from the project just read.
                m_infoButton.OnPointerClick(s_leftClick);
                m_infoButton.OnPointerClick(s_leftClick);
                Assert.Equal("Projet B", name.text);
                Assert.Equal(project, location.text);
                Assert.False(localized.enabled);
            }
            finally
            {
                Directory.Delete(project, true);
            }
        }
    }
}
