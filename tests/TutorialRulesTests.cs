using System.Reflection;
using Script;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// The rules the home tutorial rests on (its job is TutorialTests'): a start with no instance, an
    /// instance with no manager, the warning on leaving the checkpoint with no scenario.
    /// </summary>
    public class TutorialRulesTests
    {
        private readonly GlobalManager m_global;
        private readonly Transform m_head;
        private readonly NORRINOTutorialMenu m_menu;
        private int m_externalStarts, m_instanceStarts;

        public TutorialRulesTests()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            m_global = MainScene.Build();
            // The notification overlay without its scene canvases.
            typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new NotificationManager(false, null));
            // The start parks the player away until a project is loaded: the user stands at the origin here.
            EngineLoop.RunFrame();
            VSPlayer.Instance.transform.position = Vector3.zero;
            m_head = VSPlayer.Instance.GetMainVrCamera().transform;
            m_head.localPosition = new Vector3(0f, 1.7f, 0f);
            m_menu = Make<NORRINOTutorialMenu>("Tutorial menu", m =>
            {
                Set(m, "m_description", Make<TextMeshPro>("Description", null, m.transform));
                Set(m, "m_confirmationButton", Make<Button>("Confirm", null, m.transform));
            });
            m_menu.gameObject.SetActive(false);
        }

        /// <summary> A tutorial instance whose start actions are counted. </summary>
        private GameObject Instance(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<TutorialInstanceBehaviour>().internalActionOnStart = new UnityEvent();
            go.GetComponent<TutorialInstanceBehaviour>().internalActionOnStart.AddListener(() => m_instanceStarts++);
            return go;
        }

        /// <summary> The home scene's manager, its first instance in its children, and the instance prefab. </summary>
        private HomeTutorialManager Manager(bool withInstance = true)
        {
            var assets = new GameObject("Assets");
            assets.SetActive(false);
            GameObject prefab = Instance("Tutorial", assets.transform);
            return Make<HomeTutorialManager>("Home tutorial", m =>
            {
                var start = new GameObject("Start anchor").transform;
                start.position = new Vector3(5f, 0f, 2f);
                var quit = new GameObject("Quit anchor").transform;
                quit.position = new Vector3(-3f, 0f, 8f);
                Set(m, "m_startTutoAnchor", start);
                Set(m, "m_quitTutoAnchor", quit);
                Set(m, "m_tutorialMenu", m_menu);
                m.m_tutorialPrefab = prefab;
                if (withInstance) Instance("Tutorial", m.transform);
                // The scene's serialized events.
                m.externalActionOnStart = new UnityEvent();
                m.externalActionOnStart.AddListener(() => m_externalStarts++);
                m.uiCommandConfirmationButton = new Button.ButtonClickedEvent();
            });
        }

        [Fact]
        public void AStartWithoutAnInstanceRunsTheExternalActionButLeavesTheUserWhereHeIs()
        {
            HomeTutorialManager manager = Manager(withInstance: false);
            EngineLoop.RunFrame();
            manager.StartHomeTutorial();
            Assert.Equal((1, 0), (m_externalStarts, m_instanceStarts));
            Assert.Equal(new Vector3(0f, 1.7f, 0f), m_head.position);

            // An instance outside any manager finds none and does nothing.
            TutorialInstanceBehaviour stray = Instance("Stray", new GameObject("Elsewhere").transform).GetComponent<TutorialInstanceBehaviour>();
            EngineLoop.RunFrame();
            stray.RestartTutorial();
            stray.QuitTutorial();
            Assert.Equal((1, 0), (m_externalStarts, m_instanceStarts));
            Assert.Equal(new Vector3(0f, 1.7f, 0f), m_head.position);
        }

        [Fact]
        public void LeavingTheCheckpointWithoutAScenarioWarnsOnce()
        {
            HomeTutorialManager manager = Manager();
            EngineLoop.RunFrame();
            TutorialInstanceBehaviour instance = manager.GetComponentInChildren<TutorialInstanceBehaviour>();
            var pile = (System.Collections.ICollection)typeof(NotificationManager)
                .GetField("m_pileOfPermanentNotification", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(NotificationManager.Get());
            instance.NoScenarioWarningNotificationOnExitingCheckpoint();
            Assert.Single(pile);

            m_global.InteractivityManager.currentScenario = new Script.Interaction.InteractiveSystem.Scenario.Scenario("Home");
            instance.NoScenarioWarningNotificationOnExitingCheckpoint();
            Assert.Single(pile);
        }
    }
}
