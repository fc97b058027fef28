using System.Collections.Generic;
using System.Linq;
using Components.MultiChoices;
using Script.AbstractClasses;
using Script.Creation;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Tests.P03EquipmentTests;

namespace Tests
{
    /// <summary>The multi-selection of a tablet menu's vignettes: the switch, select/unselect all, and the actions window.</summary>
    public class P04MultiChoicesTests
    {
        private static T Ui<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>A menu as its prefab holds it: the drawings' vignettes, the multi-selection bar and its (closed) actions window.</summary>
        private static (MultiChoicesBehaviour choices, MultiChoicesToggle bar, Toggle toggle, CreationObjectVignette[] vignettes, Components.MultiChoices.MultiChoicesWindowBehaviour window) Menu()
        {
            EngineLoop.Reset();
            var menu = new GameObject("Drawings menu", typeof(RectTransform));
            menu.SetActive(false);
            var holder = Ui<RectTransform>("Vignettes", menu.transform);
            var vignettes = Enumerable.Range(0, 3).Select(i =>
            {
                var vignette = Ui<CreationObjectVignette>("Drawing " + i, holder);
                Set(vignette, "m_selectBtn", Ui<VRButton>("Select", vignette.transform));
                Set(vignette, "m_deselectBtn", Ui<VRButton>("Deselect", vignette.transform));
                Set(vignette, "m_listButtonsToBlockOnConfirmationWindowPresent", new List<Button>());
                return vignette;
            }).ToArray();

            var bar = Ui<MultiChoicesToggle>("Multi selection", menu.transform);
            var toggle = Ui<Toggle>("Switch", bar.transform);
            Set(bar, "m_toggleButton", toggle);
            foreach (var button in new[] { "m_toggleHandleButton", "m_selectAllButton", "m_unselectAllButton" })
                Set(bar, button, Ui<Button>(button, bar.transform));
            Set(bar, "m_checkBoxes", Ui<RectTransform>("Check boxes", bar.transform).gameObject);
            Set(bar, "m_burger", Ui<RectTransform>("Burger", bar.transform).gameObject);
            bar.OnValueChanged = new UnityEvent<bool>();
            bar.OnSelectionChanged = new UnityEvent<bool>();

            var window = Ui<Components.MultiChoices.MultiChoicesWindowBehaviour>("Actions window", menu.transform);
            window.gameObject.SetActive(false);
            Set(window, "m_messageToShow", Ui<TextMeshProUGUI>("Message", window.transform));
            Set(window, "m_btnCancel", Ui<Button>("Cancel", window.transform));
            Set(window, "m_actionButtonsHolder", Ui<RectTransform>("Actions", window.transform));
            var prefab = new GameObject("Action button", typeof(RectTransform), typeof(Button));
            Ui<TextMeshProUGUI>("Label", prefab.transform);
            Set(window, "m_actionButtonPrefab", prefab);

            var choices = menu.AddComponent<MultiChoicesBehaviour>();
            Set(choices, "m_multipleSelection", bar);
            Set(choices, "m_multipleChoicesWindow", window);
            Set(choices, "m_vignettesHolder", holder);
            menu.SetActive(true);
            EngineLoop.RunFrame();
            return (choices, bar, toggle, vignettes, window);
        }

        private static bool CheckBoxShown(CreationObjectVignette vignette) => vignette.transform.Find("Select").gameObject.activeSelf;

        [Fact]
        public void TheSwitchShowsCheckBoxesSelectAllTicksThemAndTheSelectionIsTheTickedOnes()
        {
            var (choices, bar, toggle, vignettes, _) = Menu();
            Assert.DoesNotContain(vignettes, CheckBoxShown);

            toggle.isOn = true;
            Assert.True(choices.isMultipleSelectionActive);
            Assert.All(vignettes, v => Assert.True(CheckBoxShown(v)));
            Assert.Empty(choices.SelectedOptions);

            vignettes[1].SelectCheckBox(true);
            Assert.Equal(new IMultipleSelectable[] { vignettes[1] }, choices.SelectedOptions);

            bar.SelectAll();
            Assert.Equal(vignettes, choices.SelectedOptions);
            bar.UnselectAll();
            Assert.Empty(choices.SelectedOptions);
        }

        [Fact]
        public void TheActionsWindowHasOneButtonPerActionAndAClickRunsItThenClosesTheWindow()
        {
            var (choices, _, _, _, window) = Menu();
            var ran = new List<string>();
            choices.OpenWindow(new List<ContextualAction>
            {
                new ContextualAction(() => ran.Add("show"), "Show/hide"),
                new ContextualAction(null, "Delete"),
                new ContextualAction(() => ran.Add("teleport"), "Teleport"),
            });
            EngineLoop.RunFrame();
            var actions = window.transform.Find("Actions");
            Assert.Equal(new[] { "Show/hide", "Delete", "Teleport" }, Enumerable.Range(0, actions.childCount).Select(i => actions.GetChild(i).name));
            Assert.Equal("Teleport", actions.GetChild(2).GetComponentInChildren<TextMeshProUGUI>().text);
            // An entry without an action is listed but hidden.
            Assert.False(actions.GetChild(1).gameObject.activeSelf);

            actions.GetChild(2).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { "teleport" }, ran);
            Assert.False(window.gameObject.activeSelf);
        }

        [Fact]
        public void ReopeningWithFewerActionsRebindsTheButtonsAndDropsTheSurplusAndCancelRunsNothing()
        {
            var (choices, _, _, _, window) = Menu();
            var ran = new List<string>();
            choices.OpenWindow(new List<ContextualAction> { new ContextualAction(() => ran.Add("show"), "Show/hide"), new ContextualAction(() => ran.Add("delete"), "Delete") });
            EngineLoop.RunFrame();
            choices.CloseWindow();
            choices.OpenWindow(new List<ContextualAction> { new ContextualAction(() => ran.Add("gravity"), "Gravity") });
            EngineLoop.RunFrame();
            var actions = window.transform.Find("Actions");
            Assert.Equal("Gravity", actions.GetChild(0).name);
            Assert.Equal(1, actions.childCount);

            window.transform.Find("Cancel").GetComponent<Button>().onClick.Invoke();
            Assert.False(window.gameObject.activeSelf);
            choices.OpenWindow(new List<ContextualAction> { new ContextualAction(() => ran.Add("gravity"), "Gravity") });
            actions.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { "gravity" }, ran);
        }
    }
}
