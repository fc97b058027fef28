/*
 * Tests of three menu kinds: a contact menu opened by holding a grab on an object until a radial
 * bar fills, an action menu built from a list of named events, and a tab strip filled at run time.
 * Each test builds its own objects from the main scene or from scratch. Private fields are set by
 * name through Set and Make, the way a prefab would hold them. Input is driven by pressing and
 * releasing the grip action of the right hand, and time by running frames of EngineLoop, so the
 * frame counts in the asserts are tied to the hold and fill times set in Build.
 */
using System.Collections.Generic;
using Script;
using Script.IHM;
using Script.Interaction.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>Menus opened by holding a grab on an object, after a progress bar fills.</summary>
    public class ContextualMenuTests
    {
        /// <summary>
        /// Read on each use, so it follows the InputManager of whichever scene the last Build made.
        /// </summary>
        private static SteamVR_Action_Boolean m_grip => InputManager.Instance.GrabGrip;
        private ContactContextualMenu m_contact;
        private Hand m_hand;
        /// <summary>
        /// Counts runs of the contact menu's Action; the listener added in Build increments it.
        /// </summary>
        private int m_actions;

        /// <summary>
        /// An object carrying a contact menu (grip held for 1 s, then a bar filling in 0.5 s) and the main
        /// scene's right hand touching it; the bar and menu prefabs are assets, kept under an inactive root.
        /// </summary>
        private void Build(bool openOnClick = false)
        {
            AvatarTests.StandingPlayer();
            // Prefabs live under an inactive root, so they never run and FindObjectsOfType, which
            // skips inactive objects, doesn't count them; only instantiated copies are seen.
            var assets = new GameObject("Prefabs");
            assets.SetActive(false);
            var bar = new GameObject("Radial bar", typeof(RectTransform));
            bar.transform.SetParent(assets.transform, false);
            var progress = bar.AddComponent<RadialProgressBarBehaviour>();
            Set(progress, "m_image", bar.AddComponent<Image>());
            var text = new GameObject("text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            text.transform.SetParent(bar.transform, false);
            Set(progress, "m_textIndicator", text);
            // The contact menu takes its bar prefab from this resource object, not from a direct
            // field.
            var resources = ScriptableObject.CreateInstance<ProgressBarResources>();
            resources.RadialMenu = bar;
            var menu = new GameObject("Valve menu");
            menu.transform.SetParent(assets.transform, false);

            // Grip grab, time-based filling and a 0.5 s display time; MenuToOpen points at the
            // inactive "Valve menu" asset, whose copies Menus counts.
            m_contact = Make<ContactContextualMenu>("Valve", c =>
            {
                c.gameObject.AddComponent<BoxCollider>();
                c.gameObject.AddComponent<Interactable>();
                Set(c, "m_resources", resources);
                Set(c, "m_grabType", GrabTypes.Grip);
                Set(c, "m_useTimeInsteadOfSpeed", true);
                Set(c, "m_timeOfDisplay", 0.5f);
                Set(c, "m_openOnClick", openOnClick);
                Set(c, "MenuToOpen", menu);
                // The listener counts each run so tests can check the action fires once per opened
                // menu.
                c.Action = new UnityEngine.Events.UnityEvent();
                c.Action.AddListener(() => m_actions++);
            });
            m_hand = VSPlayer.Instance.rightHand;
            // Puts the right hand against the object so the hover search started below finds its
            // collider.
            m_hand.transform.position = new Vector3(0.4f, 0f, 0f);
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second
        }

        /// <summary>
        /// Instantiated copies keep the asset's name plus a suffix, hence the StartsWith match; the
        /// inactive asset itself is left out.
        /// </summary>
        private static int Menus() => System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Valve menu")).Length;

        [Fact]
        public void HoldingTheGrabOpensTheMenuOnceTheBarHasFilled()
        {
            Build();
            // From here the hold time runs: 30 frames must stay under the 1 s hold, 70 must pass
            // it, and 130 must pass the 0.5 s fill as well.
            m_grip.SetStatePowerwall(m_hand.handType, true);
            EngineLoop.RunFrames(30);
            Assert.False(m_contact.IsLoading); // still within the hold time
            // At 70 frames the hold is over and the bar is filling, but no menu exists yet.
            EngineLoop.RunFrames(40);
            Assert.True(m_contact.IsLoading);
            Assert.Equal(0, Menus());

            // The filled bar opens exactly one menu and runs the action once; loading ends.
            EngineLoop.RunFrames(60);
            Assert.Equal(1, Menus());
            Assert.Equal(1, m_actions);
            Assert.False(m_contact.IsLoading);
            Assert.DoesNotContain(Object.FindObjectsOfType<RadialProgressBarBehaviour>(), bar => bar.name.StartsWith("Radial bar")); // the loading screen's stays
        }

        [Fact]
        public void ReleasingTheGrabBeforeTheBarFillsOpensNothing()
        {
            Build();
            m_grip.SetStatePowerwall(m_hand.handType, true);
            EngineLoop.RunFrames(80);
            Assert.True(m_contact.IsLoading);

            // Let go mid-fill: the bar stops and nothing opens, even after well past the fill
            // time.
            m_grip.SetStatePowerwall(m_hand.handType, false);
            EngineLoop.RunFrames(120);
            Assert.False(m_contact.IsLoading);
            Assert.Equal(0, Menus());
            Assert.Equal(0, m_actions);
        }

        [Fact]
        public void AMenuOpenedOnClickOpensAtOnceAndTheNextPressFillsNoBar()
        {
            // With open-on-click set, the press opens the menu within two frames, with no hold and
            // no bar.
            Build(openOnClick: true);
            m_grip.SetStatePowerwall(m_hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.Equal(1, Menus());
            Assert.Equal(1, m_actions);

            m_grip.SetStatePowerwall(m_hand.handType, false);
            EngineLoop.RunFrames(2);
            // A second press while the menu is open starts no loading and opens no second menu.
            m_grip.SetStatePowerwall(m_hand.handType, true);
            EngineLoop.RunFrames(90);
            Assert.False(m_contact.IsLoading);
            Assert.Equal(1, Menus());
        }

        /// <summary>A button prefab: its image, its collider for the VR pointer, and its label under it.</summary>
        private static GameObject ButtonPrefab(Transform assets, string name)
        {
            var button = new GameObject(name, typeof(RectTransform)).AddComponent<Button>();
            button.transform.SetParent(assets, false);
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            button.gameObject.AddComponent<BoxCollider>();
            new GameObject("label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>().transform.SetParent(button.transform, false);
            return button.gameObject;
        }

        /// <summary>
        /// Makes a UI child of the given type with its own RectTransform under the parent, keeping
        /// local layout.
        /// </summary>
        private static T Child<T>(Transform parent, string name) where T : Component
        {
            var child = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
            child.transform.SetParent(parent, false);
            return child;
        }

        /// <summary>A menu prefab: header, button panel, close button, and the confirmation panel (hidden) with its question and yes button.</summary>
        internal static SelectionSubMenuBehaviour MenuPrefab(Transform assets)
        {
            // Built under the inactive assets root so it stays a prefab; internal so other tests
            // can reuse it.
            return Make<SelectionSubMenuBehaviour>("Contextual menu", m =>
            {
                Set(m, "m_buttonPrefab", ButtonPrefab(assets, "Menu button"));
                Set(m, "m_buttonPanelRectTransform", Child<RectTransform>(m.transform, "buttons"));
                Set(m, "m_header", Child<TextMeshProUGUI>(m.transform, "header"));
                Set(m, "m_mainPanelGameObject", Child<RectTransform>(m.transform, "main").gameObject);
                var confirmation = Child<RectTransform>(m.transform, "confirmation").gameObject;
                confirmation.SetActive(false);
                Set(m, "m_confirmationGameObject", confirmation);
                Set(m, "m_confirmationText", Child<TextMeshProUGUI>(confirmation.transform, "question"));
                Set(m, "m_acceptConfirmationButton", Child<Button>(confirmation.transform, "yes"));
                Set(m, "m_closeButton", Child<Button>(m.transform, "close"));
            }, assets);
        }

        [Fact]
        public void TheActionMenuRunsAPlainActionAtOnceAndAsksConfirmationForAScenesOwnAction()
        {
            EngineLoop.Reset();
            MainScene.Build();
            AvatarTests.PlayerRig(VSPlayer.Instance, false); // started on desktop, whose overlay canvas holds the menu
            EngineLoop.RunFrame();
            var assets = new GameObject("Prefabs").transform;
            assets.gameObject.SetActive(false);
            SelectionSubMenuBehaviour holder = MenuPrefab(assets);

            // Counters for the hide event, the delete event and each destroyed menu.
            int hidden = 0, deleted = 0, unselected = 0;
            var hide = new Button.ButtonClickedEvent();
            hide.AddListener(() => hidden++);
            var delete = new Button.ButtonClickedEvent();
            // Two persistent listeners, unlike hide's runtime one, make this the scene's own
            // action; each run adds 2 to deleted.
            delete.AddPersistentListener(() => deleted++);
            delete.AddPersistentListener(() => deleted++);
            var line = Make<ActionMenuGenerator>("Line", g =>
            {
                Set(g, "m_contextMenuHolder", holder.gameObject);
                Set(g, "m_buttonPrefab", ButtonPrefab(assets, "Line button"));
                Set(g, "m_menuHeader", "Ligne");
                Set(g, "m_confirmationText", "Supprimer la ligne ?");
                Set(g, "m_ListActions", new List<ContextMenuButton>
                {
                    new ContextMenuButton { actionName = "Masquer", actionEvent = hide },
                    new ContextMenuButton { actionName = "Supprimer", actionEvent = delete },
                });
            });
            // Fires when a menu is destroyed; the tests treat it as the line being unselected.
            line.OnMenuDestroyed += () => unselected++;
            EngineLoop.RunFrame();

            // On desktop the menu is placed under the player's overlay canvas, with the header and
            // one button per listed action.
            GameObject menu = line.GetContextualMenu();
            Assert.Same(VSPlayer.Instance.GetOverlayCameraDesktopCanvas().transform, menu.transform.parent);
            Assert.Equal("Ligne", menu.transform.Find("header").GetComponent<TextMeshProUGUI>().text);
            Button[] buttons = menu.transform.Find("buttons").GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "Masquer", "Supprimer" }, System.Array.ConvertAll(buttons, b => b.GetComponentInChildren<TextMeshProUGUI>().text));

            // A plain action runs at once, closes the menu and fires the unselect event in the
            // same call.
            buttons[0].onClick.Invoke();
            Assert.Equal(1, hidden);
            Assert.Equal(1, unselected);
            EngineLoop.RunFrame();
            // Destroy takes effect at the frame's end, and a destroyed Unity object only compares
            // equal to null through Unity's operator, hence this form and the frame before it.
            Assert.True(menu == null);

            // The scene's own two-step action asks first, and runs on the answer.
            menu = line.GetContextualMenu();
            // The second button is the delete action; clicking it only swaps the main panel for
            // the confirmation panel.
            menu.transform.Find("buttons").GetComponentsInChildren<Button>()[1].onClick.Invoke();
            Assert.Equal(0, deleted);
            Transform confirmation = menu.transform.Find("confirmation");
            Assert.True(confirmation.gameObject.activeSelf);
            Assert.False(menu.transform.Find("main").gameObject.activeSelf);
            Assert.Equal("Supprimer la ligne ?", confirmation.Find("question").GetComponent<TextMeshProUGUI>().text);
            // The yes button runs both persistent listeners, then the menu closes as before.
            confirmation.Find("yes").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(2, deleted);
            EngineLoop.RunFrame();
            Assert.True(menu == null);

            // A menu opened once more unselects once, as the first one did.
            int unselectedBefore = unselected;
            // A fresh menu must fire the unselect event once more, not twice: the earlier menu's
            // handler must not linger.
            line.GetContextualMenu().transform.Find("buttons").GetComponentsInChildren<Button>()[0].onClick.Invoke();
            Assert.Equal((2, unselectedBefore + 1), (hidden, unselected));
        }

        [Fact]
        public void TabsAddedAtRunTimeShareTheStripAndEachOpensItsOwnMenu()
        {
            EngineLoop.Reset();
            var assets = new GameObject("Prefabs").transform;
            assets.gameObject.SetActive(false);
            var tabs = Make<MenuWithTabsGenerator>("Tool panel", g =>
            {
                // The strip is 300 wide; the tabs split it evenly between them.
                var strip = Child<RectTransform>(g.transform, "tabs");
                strip.sizeDelta = new Vector2(300, 40);
                Set(g, "m_tabsRectTransform", strip);
                Set(g, "m_menuRectTransform", Child<RectTransform>(g.transform, "menus"));
                Set(g, "m_buttonPrefab", ButtonPrefab(assets, "Tab"));
            });
            var measures = new GameObject("Measures", typeof(RectTransform));
            var notes = new GameObject("Notes", typeof(RectTransform));
            // Each call adds a button to the strip and moves the given object under the menus
            // area.
            tabs.AddTabRuntime(measures, "Mesures");
            tabs.AddTabRuntime(notes, "Notes");

            Assert.Equal(2, tabs.TabsCount);
            Button[] buttons = tabs.GetTabRectTransform().GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "Mesures", "Notes" }, System.Array.ConvertAll(buttons, b => b.GetComponentInChildren<TextMeshProUGUI>().text));
            // Two tabs on a 300 wide strip: each 300 / 2 = 150 wide, centred at -150 + 75 = -75
            // and 0 + 75 = 75 from the strip's centre.
            Assert.Equal(new[] { 150f, 150f }, System.Array.ConvertAll(buttons, b => ((RectTransform)b.transform).sizeDelta.x));
            Assert.Equal(new[] { -75f, 75f }, System.Array.ConvertAll(buttons, b => ((RectTransform)b.transform).anchoredPosition.x));
            Assert.Same(tabs.GetMenuRectTransform(), notes.transform.parent);

            // Opening Notes after Measures closes Measures: only one tab's menu is shown at a
            // time.
            buttons[0].onClick.Invoke();
            buttons[1].onClick.Invoke();
            Assert.True(notes.activeSelf);
            Assert.False(measures.activeSelf);
            Assert.False(buttons[1].enabled); // the open tab can't be pressed again
            // The open tab's label turns white, the others black.
            Assert.Equal(Color.white, buttons[1].GetComponentInChildren<TextMeshProUGUI>().color);
            Assert.Equal(Color.black, buttons[0].GetComponentInChildren<TextMeshProUGUI>().color);

            // A blocked tab keeps its menu closed.
            tabs.BlockTabs();
            buttons[0].onClick.Invoke();
            Assert.False(measures.activeSelf);
            // UnBLockTabs is the method's name as it stands; after it, clicks open menus again.
            tabs.UnBLockTabs();
            buttons[0].onClick.Invoke();
            Assert.True(measures.activeSelf);
        }
    }
}
