/*
 * Builds the home tutorial by hand in the main scene and drives it as a user would, through the
 * information menu's confirmation, the start, a restart and a quit, then checks a tutorial panel's
 * text toggles. Private references are filled by field name through Set, and the events the scene
 * would serialize are created and wired in the test. The home object is kept inactive while
 * assembled, so its components only start once everything is set, on the frame run after it is
 * activated.
 */
using System;
using System.Linq;
using System.Reflection;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// The home tutorial behind the licence gate: its manager, the tutorial instance under it
    /// and the information menu that asks the user to confirm each lesson.
    /// </summary>
    public class TutorialTests
    {

        [Fact]
        public void TheHomeTutorialStartsRestartsWithAFreshInstanceAndQuitsToItsAnchor()
        {
            EngineLoop.Reset();
            // This test builds its own scene, as the class has no constructor to do it.
            GlobalManager global = MainScene.Build();

            // The scene's home tutorial: its anchors, its information menu and its first instance,
            // whose start action the scene sets.
            var home = new GameObject("Home tutorial");
            // Unity runs no Awake on an inactive object, so the manager starts only once every
            // reference below is set.
            home.SetActive(false);
            HomeTutorialManager tutorial = home.AddComponent<HomeTutorialManager>();
            var start = new GameObject("Start anchor").transform;
            start.position = new Vector3(2f, 0f, 3f);
            var quit = new GameObject("Quit anchor").transform;
            quit.position = new Vector3(-4f, 0f, 1f);
            var menu = new GameObject("Information menu").AddComponent<NORRINOTutorialMenu>();
            var description = new GameObject("Description").AddComponent<TextMeshProUGUI>();
            var confirm = new GameObject("Confirm").AddComponent<Button>();
            Set(menu, "m_description", description);
            Set(menu, "m_confirmationButton", confirm);
            menu.gameObject.SetActive(false);
            Set(tutorial, "m_startTutoAnchor", start);
            Set(tutorial, "m_quitTutoAnchor", quit);
            Set(tutorial, "m_tutorialMenu", menu);
            tutorial.uiCommandConfirmationButton = new Button.ButtonClickedEvent();
            // Both listeners on one event, in this order, so a single confirmation marks the UI
            // lesson understood and moves on to the model lesson.
            tutorial.uiCommandConfirmationButton.AddListener(tutorial.UiInteractionIsUnderstood);
            tutorial.uiCommandConfirmationButton.AddListener(tutorial.SetMaquetteInteractionsTuto);
            tutorial.maquetteInteractionConfirmationButton = new Button.ButtonClickedEvent();
            tutorial.externalActionOnStart = new UnityEngine.Events.UnityEvent();
            int started = 0;
            // A prefab: an active object kept out of the scene (under an inactive holder).
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject prefab = new GameObject("Tutorial prefab");
            prefab.transform.SetParent(prefabs.transform, false);
            TutorialInstanceBehaviour prefabInstance = prefab.AddComponent<TutorialInstanceBehaviour>();
            prefabInstance.internalActionOnStart = new UnityEngine.Events.UnityEvent();
            prefabInstance.internalActionOnStart.AddListener(() => started++);
            tutorial.m_tutorialPrefab = prefab;
            // The scene's first instance, made from the same prefab under the home object.
            GameObject first = UnityEngine.Object.Instantiate(prefab, home.transform);
            home.SetActive(true);
            EngineLoop.RunFrame();

            // The first lesson asks to confirm the UI commands; confirming moves on to the model's.
            Assert.True(menu.gameObject.activeSelf);
            string uiCommands = description.text;
            Assert.Contains("IHM", uiCommands);
            confirm.onClick.Invoke();
            Assert.Contains("maquettes", description.text);
            // Asked again for the UI-commands lesson after it was confirmed, the menu stays on the
            // model lesson.
            tutorial.SetUICommandsInformationTuto();
            Assert.Contains("maquettes", description.text);

            tutorial.StartHomeTutorial();
            // Starting runs the instance's start action once and puts the player's head at the
            // start anchor.
            Assert.Equal(1, started);
            Assert.Equal(start.position, Script.VSPlayer.Instance.hmdTransform.position);

            // Restarted from its instance: a fresh instance under the manager, started again.
            first.GetComponent<TutorialInstanceBehaviour>().RestartTutorial();
            EngineLoop.RunFrame();
            Assert.Equal(2, started);
            TutorialInstanceBehaviour fresh = Assert.Single(home.GetComponentsInChildren<TutorialInstanceBehaviour>());
            Assert.NotSame(first.GetComponent<TutorialInstanceBehaviour>(), fresh);

            // Quitting moves the player to the quit anchor and runs no start action, but still
            // leaves a new instance in place of the old one.
            fresh.QuitTutorial();
            EngineLoop.RunFrame();
            Assert.Equal(quit.position, Script.VSPlayer.Instance.hmdTransform.position);
            Assert.Equal(2, started);
            Assert.NotSame(fresh, Assert.Single(home.GetComponentsInChildren<TutorialInstanceBehaviour>()));
            // Clears the managers this scene made, so later tests build their own.
            SessionLibraryTests.LeaveNoManagers();
        }

        [Fact]
        public void ATutorialPanelHidesAndShowsItsTextsWhileStayingUp()
        {
            var panel = new GameObject("Tutorial panel");
            panel.SetActive(false);
            TutorialPanelBehaviour behaviour = panel.AddComponent<TutorialPanelBehaviour>();
            TextMeshProUGUI[] texts = { new GameObject("Page 1").AddComponent<TextMeshProUGUI>(), new GameObject("Page 2").AddComponent<TextMeshProUGUI>() };
            Set(behaviour, "m_texts", texts);
            panel.SetActive(true);

            // Only the texts are disabled; the panel object stays active until DisablePanel.
            behaviour.DisableText();
            Assert.All(texts, t => Assert.False(t.enabled));
            Assert.True(panel.activeSelf);
            behaviour.DisplayText();
            Assert.All(texts, t => Assert.True(t.enabled));
            behaviour.DisablePanel();
            Assert.False(panel.activeSelf);
        }
    }
}
