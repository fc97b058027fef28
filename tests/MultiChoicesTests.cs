/*
 * Checks the multiple selection of a tablet menu's vignettes by building the menu in code, field
 * by field, as its prefab holds it. Menu keeps the root inactive while it wires the vignettes, the
 * selection bar and the actions window, then turns it on and runs one frame so the components
 * start with every field already set. The tests drive the Toggle, the bar and the window directly
 * and read the results from the objects' active states, names and labels. The last-but-one test
 * builds the library's fixed six-button dialog instead and checks that closing it makes the
 * library's controls usable again.
 */
using System.Collections.Generic;
using System.Linq;
using Components.MultiChoices;
using Script.AbstractClasses;
using Script.Creation;
using Script.Library3d;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The multi-selection of a tablet menu's vignettes: the switch, select/unselect all, and the actions window.</summary>
    public class MultiChoicesTests
    {
        /// <summary>
        /// Makes a child UI object with a RectTransform, keeping local coordinates (SetParent with
        /// false). GetComponent is tried first because the RectTransform already exists, so
        /// Ui&lt;RectTransform&gt; returns it instead of adding a second one.
        /// </summary>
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
            // The root stays inactive until every field is set, so no component's enable or start
            // code runs while its fields are still empty.
            menu.SetActive(false);
            var holder = Ui<RectTransform>("Vignettes", menu.transform);
            var vignettes = Enumerable.Range(0, 3).Select(i =>
            {
                var vignette = Ui<CreationObjectVignette>("Drawing " + i, holder);
                Set(vignette, "m_selectBtn", Ui<VRButton>("Select", vignette.transform));
                Set(vignette, "m_deselectBtn", Ui<VRButton>("Deselect", vignette.transform));
                // An empty list, so a vignette has no buttons to block while a confirmation window
                // is shown.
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
            // The bar gets fresh events so it has something to invoke when the switch or the
            // selection changes.
            bar.OnValueChanged = new UnityEvent<bool>();
            bar.OnSelectionChanged = new UnityEvent<bool>();

            var window = Ui<Components.MultiChoices.MultiChoicesWindowBehaviour>("Actions window", menu.transform);
            // The actions window starts closed, as in the prefab.
            window.gameObject.SetActive(false);
            Set(window, "m_messageToShow", Ui<TextMeshProUGUI>("Message", window.transform));
            Set(window, "m_btnCancel", Ui<Button>("Cancel", window.transform));
            Set(window, "m_actionButtonsHolder", Ui<RectTransform>("Actions", window.transform));
            // The window clones this prefab once per action. It holds the Label child whose text
            // the window sets, as the actions test checks.
            var prefab = new GameObject("Action button", typeof(RectTransform), typeof(Button));
            Ui<TextMeshProUGUI>("Label", prefab.transform);
            Set(window, "m_actionButtonPrefab", prefab);

            var choices = menu.AddComponent<MultiChoicesBehaviour>();
            Set(choices, "m_multipleSelection", bar);
            Set(choices, "m_multipleChoicesWindow", window);
            Set(choices, "m_vignettesHolder", holder);
            // Turning the menu on and running a frame lets the components' start-up run with
            // everything already wired.
            menu.SetActive(true);
            EngineLoop.RunFrame();
            return (choices, bar, toggle, vignettes, window);
        }

        /// <summary>
        /// The Select button's own active state counts as the check box being shown; activeSelf
        /// ignores whether the parents are active.
        /// </summary>
        private static bool CheckBoxShown(CreationObjectVignette vignette) => vignette.transform.Find("Select").gameObject.activeSelf;

        [Fact]
        public void TheSwitchShowsCheckBoxesSelectAllTicksThemAndTheSelectionIsTheTickedOnes()
        {
            var (choices, bar, toggle, vignettes, _) = Menu();
            Assert.DoesNotContain(vignettes, CheckBoxShown);

            // Setting isOn fires the Toggle's change event at once, so the checks below need no
            // frame in between.
            toggle.isOn = true;
            Assert.True(choices.isMultipleSelectionActive);
            Assert.All(vignettes, v => Assert.True(CheckBoxShown(v)));
            Assert.Empty(choices.SelectedOptions);

            // The selection follows the ticks: ticking only vignette 1 selects it alone, and
            // SelectAll then gives all three in the holder's order.
            vignettes[1].SelectCheckBox(true);
            Assert.Equal(new IMultipleSelectable[] { vignettes[1] }, choices.SelectedOptions);

            bar.SelectAll();
            Assert.Equal(vignettes, choices.SelectedOptions);
            bar.UnselectAll();
            Assert.Empty(choices.SelectedOptions);
        }

        [Fact]
        public void ReopeningTheMenuTurnsTheSwitchOffAndHidesTheCheckBoxes()
        {
            var (_, bar, toggle, vignettes, _) = Menu();
            toggle.isOn = true;
            bar.SelectAll();
            Transform menu = bar.transform.parent;
            // Turning the menu off and on again runs its disable and enable handling. Even with
            // everything selected before, the switch must come back off, the check boxes hidden,
            // and only the select-all button shown.
            menu.gameObject.SetActive(false);
            menu.gameObject.SetActive(true);
            Assert.False(toggle.isOn);
            Assert.DoesNotContain(vignettes, CheckBoxShown);
            Assert.True(bar.transform.Find("m_selectAllButton").gameObject.activeSelf);
            Assert.False(bar.transform.Find("m_unselectAllButton").gameObject.activeSelf);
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
            // The action buttons are checked only after a frame has run, so the assertions below
            // do not rely on them existing straight after OpenWindow.
            EngineLoop.RunFrame();
            var actions = window.transform.Find("Actions");
            // Each action gets a button named after its label, in list order, the Delete entry
            // without an action included.
            Assert.Equal(new[] { "Show/hide", "Delete", "Teleport" }, Enumerable.Range(0, actions.childCount).Select(i => actions.GetChild(i).name));
            Assert.Equal("Teleport", actions.GetChild(2).GetComponentInChildren<TextMeshProUGUI>().text);
            // An entry without an action is listed but hidden.
            Assert.False(actions.GetChild(1).gameObject.activeSelf);

            // Clicking Teleport records only "teleport", which shows the click ran that action
            // alone before the window closed.
            actions.GetChild(2).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { "teleport" }, ran);
            Assert.False(window.gameObject.activeSelf);
        }

        [Fact]
        public void TheLibraryDialogShowsOnlyItsGivenActionsAndClosingItGivesTheLibraryItsTabsAndControlsBack()
        {
            EngineLoop.Reset();
            var tool = new GameObject("Tablet tool");
            tool.SetActive(false);
            // The tool stays inactive and is marked as a miniature, the tablet copy whose menu has
            // no list to build.
            var miniature = tool.AddComponent<VS.Interaction.ToolBehaviour>();
            miniature.m_isMiniature = true;
            var library = Make<Library3dMenu>("Library", menu =>
            {
                // The tablet's miniature copy: the same panels, with no list to build.
                Set(menu, "m_toolBehaviour", miniature);
                foreach (var panel in new[] { "m_importMenuGo", "m_bibliotheque3DMenuGo", "m_gestionMenuGo", "m_parametersMenuGo" })
                    Set(menu, panel, Ui<RectTransform>(panel, menu.transform).gameObject);
                foreach (var button in new[] { "m_importSublet", "m_bibliotheque3DSublet", "m_gestionSublet", "m_parametersSublet", "m_buttonSelectAll_fromProject", "m_button3Points_fromImported" })
                    Set(menu, button, Ui<Button>(button, menu.transform));
                Set(menu, "m_toggleActivateMultiSelection_fromProject", Ui<Toggle>("Multi selection", menu.transform));
                Set(menu, "m_importToDropDown", Ui<TMP_Dropdown>("Import to", menu.transform));
                Set(menu, "m_contentParentTransformOfFromProject", Ui<RectTransform>("From project", menu.transform));
                Set(menu, "m_contentParentTransformOfFromImported", Ui<RectTransform>("From imported", menu.transform));
            });
            // Every button and toggle in the library; they are disabled below as if a dialog had
            // locked them, and closing the dialog must give them all back.
            var locked = library.GetComponentsInChildren<Button>().Concat<Selectable>(library.GetComponentsInChildren<Toggle>()).ToList();
            var dialog = Make<MultiChoicesWindowBehaviour>("Library dialog", window =>
            {
                Set(window, "m_messageToShow", Ui<TextMeshProUGUI>("Message", window.transform));
                Set(window, "m_btnCancel", Ui<Button>("Cancel", window.transform));
                // The library dialog has a fixed set of six action buttons, each with a Label
                // child.
                for (int i = 1; i <= 6; i++)
                {
                    Set(window, "m_btnAction" + i, Ui<Button>("Action " + i, window.transform));
                    Set(window, "m_textAction" + i, Ui<TextMeshProUGUI>("Label", window.transform.Find("Action " + i)));
                }
            }, library.transform);
            // Links the dialog to the library whose controls it gives back on closing.
            dialog.SetLibraryMenu(library);
            locked.ForEach(selectable => selectable.interactable = false);

            int shown = 0;
            // After the message come a first callback, then six pairs of an action and its label.
            // Only the first pair has an action, so Action 2, labelled Delete with a null action,
            // stays hidden and BtnAction2 leaves the count at 1.
            dialog.SetDialogBox("2 models", () => { }, () => shown++, "Show/hide", null, "Delete", null, "", null, "", null, "", null, "");
            Assert.Equal("Show/hide", dialog.transform.Find("Action 1/Label").GetComponent<TextMeshProUGUI>().text);
            Assert.True(dialog.transform.Find("Action 1").gameObject.activeSelf);
            Assert.False(dialog.transform.Find("Action 2").gameObject.activeSelf);
            dialog.BtnAction1();
            dialog.BtnAction2();
            Assert.Equal(1, shown);

            // Deactivating the dialog, as closing it does, must make every control that was locked
            // interactable again.
            dialog.gameObject.SetActive(false);
            Assert.All(locked, selectable => Assert.True(selectable.interactable));
        }

        [Fact]
        public void ReopeningWithFewerActionsRebindsTheButtonsAndDropsTheSurplusAndCancelRunsNothing()
        {
            var (choices, _, _, _, window) = Menu();
            var ran = new List<string>();
            choices.OpenWindow(new List<ContextualAction> { new ContextualAction(() => ran.Add("show"), "Show/hide"), new ContextualAction(() => ran.Add("delete"), "Delete") });
            EngineLoop.RunFrame();
            // Closing between the two openings must not leave the earlier Show/hide and Delete
            // buttons behind: the holder keeps one child, Gravity.
            choices.CloseWindow();
            choices.OpenWindow(new List<ContextualAction> { new ContextualAction(() => ran.Add("gravity"), "Gravity") });
            EngineLoop.RunFrame();
            var actions = window.transform.Find("Actions");
            Assert.Equal("Gravity", actions.GetChild(0).name);
            Assert.Equal(1, actions.childCount);

            window.transform.Find("Cancel").GetComponent<Button>().onClick.Invoke();
            Assert.False(window.gameObject.activeSelf);
            // Opened again with no frame run, the existing Gravity button is clicked. ran holds a
            // single "gravity", so Cancel ran nothing and the earlier bindings never fired.
            choices.OpenWindow(new List<ContextualAction> { new ContextualAction(() => ran.Add("gravity"), "Gravity") });
            actions.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { "gravity" }, ran);
        }
    }
}
