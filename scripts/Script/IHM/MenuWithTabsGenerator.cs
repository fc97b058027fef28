/*
 * Builds and runs a tabbed menu: a strip of tab buttons under m_tabsRectTransform, each paired by
 * list position with a menu panel under m_menuRectTransform. m_listOfTabs and the base class's
 * m_listOfMenu act as parallel lists, so entry i of one is expected to match entry i of the other,
 * and add, remove and navigate all rely on that pairing. Awake rewires each tab's click listener
 * to its panel, lays out and colors the strip, then hides every panel. A click goes through
 * OnClickAction, which either refuses a blocked tab, with an optional localized notification, or
 * asks the base class to navigate and restyles all tabs. Tabs can also be added at runtime, where
 * a GameObject without an IMenu gets an AutoMenu component.
 */
using System;
using System.Collections.Generic;
using NORRINO.Scripts;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WebSocketSharp;

namespace Script.IHM
{
    public class MenuWithTabsGenerator : MenuGenerator
    {
        /// <summary>
        /// When true, Awake still hides every panel but skips the base class Awake call.
        /// </summary>
        [SerializeField] protected bool m_firstTabOpenedIsControlledSomewhereElse = false;

        [SerializeField] private RectTransform m_tabsRectTransform;
        [SerializeField] protected RectTransform m_menuRectTransform;
        [SerializeField] private GameObject m_buttonPrefab;
        [SerializeField] protected GameObject m_panelPrefab;
        [SerializeField] private Image m_backgroundImage;

        [SerializeField] private Color m_colorOfButtonImageWhenTabSelected = Color.grey;
        [SerializeField] private Color m_colorOfButtonImageWhenTabNotSelected = Color.white;
        [SerializeField] private Color m_colorOfButtonTextWhenTabSelected = Color.white;
        [SerializeField] protected Color m_colorOfButtonTextWhenTabNotSelected = Color.black;
        [SerializeField] private Color m_colorOfTabsButtonWhenHovering = Color.green;
        [SerializeField] private Color m_colorOfBackground = Color.white;
        /// <summary>
        /// Tab buttons in strip order; entry i is the tab for m_listOfMenu[i].
        /// </summary>
        [SerializeField] protected List<Button> m_listOfTabs = new List<Button>();
        /// <summary>
        /// Position in m_listOfTabs of the tab last opened through OnClickAction; stays -1 until
        /// one is opened, and RedefineColorsOfObjects then styles every tab as not selected.
        /// </summary>
        private int m_indexOfSelectedTab = -1;
        
        /// <summary>
        /// Tabs that refuse clicks. The two strings are passed to
        /// LocalizationUtil.GetLocalizedString for the notification; if either is empty, the click
        /// is refused with no notification.
        /// </summary>
        private Dictionary<Button, (string,string)> m_dictBlockedTabsMessages = new Dictionary<Button, (string,string)>();
        public int TabsCount => m_listOfTabs.Count;
        
        /// <summary>
        /// Links and graphics are rebuilt first, then all panels are deactivated, and only after
        /// that does the base Awake run, or nothing more when the flag is set.
        /// </summary>
        protected override void Awake()
        {
            RebuildLinksBetweenButtonsAndMenus();
            RebuildGraphics();
            foreach (var menu in m_listOfMenu)
            {
                menu.gameObject.SetActive(false);
            }

            if (m_firstTabOpenedIsControlledSomewhereElse)
                return;

            base.Awake();
        }

        private void RebuildGraphics()
        {
            RecalculateTabsDisplay();
            RedefineColorsOfObjects();
        }

        /// <summary>
        /// Makes each tab's onClick open the menu at the same index. If the lists differ in length,
        /// the menu list is refilled from the direct children of m_menuRectTransform that carry an
        /// IMenu, in hierarchy order; if the counts still differ, it logs and leaves every tab
        /// unwired.
        /// </summary>
        private void RebuildLinksBetweenButtonsAndMenus()
        {
            if (m_listOfTabs.Count != m_listOfMenu.Count)
            {
                m_listOfMenu.Clear();
                var panelTransform = m_menuRectTransform.transform;
                for (var i = 0; i < panelTransform.childCount; i++)
                {
                    var menu = panelTransform.GetChild(i).gameObject.GetComponent<IMenu>();
                    if (menu != null)
                    {
                        m_listOfMenu.Add(menu);
                    }
                }

                if (m_listOfTabs.Count != m_listOfMenu.Count)
                {
                    Debug.LogError("[MenuWithTabs] Error while rebuilding links between tabs and menus. The lists are not of same length.");
                    return;
                }
            }

            // When the first stored menu reads as null, each entry is replaced by the child menu
            // at the same position, keeping the list length, so this step needs at least as many
            // IMenu children as stored entries.
            if (m_listOfMenu.Count > 0 && m_listOfMenu[0] == null)
            {
                var panelTransform = m_menuRectTransform.transform;
                var newList = new List<IMenu>();
                for (var i = 0; i < panelTransform.childCount; i++)
                {
                    var menu = panelTransform.GetChild(i).gameObject.GetComponent<IMenu>();
                    if (menu != null)
                    {
                        newList.Add(menu);
                    }
                }

                for (int i = 0; i < m_listOfMenu.Count; i++)
                {
                    m_listOfMenu[i] = newList[i];
                }
            }

            // Pairing is purely by index; m_listOfMenu must hold at least as many entries as
            // m_listOfTabs at this point.
            for (var i = 0; i < m_listOfTabs.Count; i++)
            {
                var button = m_listOfTabs[i];
                var menu = m_listOfMenu[i];

                // We first remove it just in case we have added it before
                RemoveLinActionBetweenTabButtonAndMenu(menu, button);
                // We then add the link action
                AddLinkActionBetweenTabButtonAndMenu(menu, button);
            }
        }

        /// <summary>
        /// Refills the menu list from every IMenu under m_menuRectTransform, including inactive,
        /// nested ones and the panel object itself, then rewires the tabs.
        /// </summary>
        private void GetAllMenus()
        {
            m_listOfMenu.Clear();
            var listMenusFetched = m_menuRectTransform.GetComponentsInChildren<IMenu>(true);
            foreach (var menu in listMenusFetched)
            {
                m_listOfMenu.Add(menu);
            }

            RebuildLinksBetweenButtonsAndMenus();
        }

        /// <summary>
        /// Creates a tab button and its panel for the base class add path. The button joins
        /// m_listOfTabs here and the menu is returned to the caller; null is returned before any
        /// panel exists when no button could be created.
        /// </summary>
        protected override IMenu MenuAddFunction()
        {
            if (!CreateButton(out var button))
            {
                return null;
            }

            // Normal is for unselected tabs, highlighted for hovering and selected for the open
            // tab; OnClickAction reads these colors back from the button.
            var colorBlock = button.colors;
            colorBlock.normalColor = m_colorOfButtonImageWhenTabNotSelected;
            colorBlock.highlightedColor = m_colorOfTabsButtonWhenHovering;
            colorBlock.selectedColor = m_colorOfButtonImageWhenTabSelected;
            button.colors = colorBlock;

            // Uses the panel prefab when one is set, otherwise the base class way of creating a
            // menu.
            var menu = m_panelPrefab ? Instantiate(m_panelPrefab).GetComponent<IMenu>() : base.MenuAddFunction();
            AdjustNewlyCreatedMenuToMenuPanel(menu.gameObject);

            AddLinkActionBetweenTabButtonAndMenu(menu, button);
            m_listOfTabs.Add(button);

            RecalculateTabsDisplay();
            return menu;
        }

        /// <summary>
        /// Instantiates m_buttonPrefab under the tab strip. Returns false with button null when
        /// there is no prefab, or when the instance has no Button, in which case the instance is
        /// destroyed at once so it does not linger in the strip.
        /// </summary>
        protected bool CreateButton(out Button button)
        {
            button = null;
            if (!m_buttonPrefab)
            {
                Debug.LogError("[MenuGenerator] No buttonPrefab found");
                return false;
            }

            var go = Instantiate(m_buttonPrefab, m_tabsRectTransform);

            button = go.GetComponent<Button>();
            if (!button)
            {
                Debug.LogError("[MenuGenerator] When adding a new menu, couldn't find a Button component on the buttonPrefab");
                DestroyImmediate(go);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches the menu by reference, removes and destroys the tab at the same index, re-lays
        /// out the strip, then lets the base class remove the menu. If the index has no tab, only
        /// an error is logged and the base removal still runs.
        /// </summary>
        protected override void MenuRemoveFunction(IMenu item)
        {
            var index = m_listOfMenu.FindIndex(menu => ReferenceEquals(menu,item));
            if (index == -1)
            {
                Debug.LogError("[MenuWithTabs] Couldn't find index of " + (item!= null?item.gameObject.name:"Null"));
                return;
            }

            if (index >= m_listOfTabs.Count)
            {
                Debug.LogError("[MenuWithTabs] Index found in the list of menus is out of bounds for the list of tabs" +
                               (item!=null?item.gameObject.name:"Null"));
            }
            else
            {
                var button = m_listOfTabs[index];
                m_listOfTabs.RemoveAt(index);
                // The whole tab object is destroyed so it leaves the strip.
                DestroyImmediate(button.gameObject);
                RecalculateTabsDisplay();
            }
            
            base.MenuRemoveFunction(item);
        }

        public override void Navigate(UnityEngine.Object menu)
        {
            // Finds the menu whose GameObject is the given object and opens it as if its tab at
            // the same index were clicked, so blocking and tab styling apply.
            var index = m_listOfMenu.FindIndex((menu1 => menu1.gameObject!.Equals(menu as GameObject)));
            OnClickAction(m_listOfMenu[index], m_listOfTabs[index]);
        }

        /// <summary>
        /// Tab-driven add: the menu joins m_listOfMenu but the button is not added to m_listOfTabs,
        /// so it is passed to the layout pass to receive the extra last slot. Returns null if no
        /// button could be created.
        /// </summary>
        protected virtual Button MenuAddViaTabsFunction()
        {
            if (!CreateButton(out var button))
            {
                return null;
            }

            var menu = m_panelPrefab ? Instantiate(m_panelPrefab).GetComponent<IMenu>() : base.MenuAddFunction();
            AdjustNewlyCreatedMenuToMenuPanel(menu.gameObject);

            AddLinkActionBetweenTabButtonAndMenu(menu, button);
            m_listOfMenu.Add(menu);

            RecalculateTabsDisplay(button);
            return button;
        }

        /// <summary>
        /// Tab-driven removal: the tab is found by reference, removed, destroyed and the strip
        /// re-laid out, then the menu at the tab's former index goes to the base removal. The index
        /// is read before the tab list shrinks, so it still points at the matching menu.
        /// </summary>
        protected virtual void MenuRemoveViaTabsFunction(Button button)
        {
            var index = m_listOfTabs.FindIndex(tab => tab == button);
            if (index == -1)
            {
                Debug.LogError("[MenuWithTabs] Couldn't find index of " + (button != null?button.gameObject.name:"Null"));
                return;
            }

            if (index >= m_listOfMenu.Count)
            {
                Debug.LogError("[MenuWithTabs] Index found in the list of tabs is out of bounds for the list of menus" +
                               (button != null?button.gameObject.name:"Null"));
                return;
            }

            m_listOfTabs.Remove(button);
            DestroyImmediate(button.gameObject);
            RecalculateTabsDisplay();
            base.MenuRemoveFunction(m_listOfMenu[index]);
        }

        /// <summary>
        /// Fires the tab's onClick listeners as a user click would, so OnClickAction runs through
        /// the listener added in AddLinkActionBetweenTabButtonAndMenu.
        /// </summary>
        public void NavigateViaTabs(UnityEngine.Object tab)
        {
            if (tab is Button button)
            {
                button.onClick?.Invoke();
            }
            else
            {
                Debug.LogError("[NMenuWithTabs] The input object is not of type Button. Object's name = " +
                               (tab != null?tab.name:"Null"));
            }
        }

        /// <summary>
        /// Wires a click on the button to OnClickAction for this menu. A non-empty buttonName
        /// becomes the text of the first TextMeshProUGUI under the button, in the unselected text
        /// color; an empty name leaves the label untouched.
        /// </summary>
        protected virtual void AddLinkActionBetweenTabButtonAndMenu(IMenu menu, Button button, string buttonName = "")
        {
            button.onClick.AddListener(() =>
            {
                OnClickAction(menu, button);
            });

            if (buttonName.IsNullOrEmpty())
                return;
            
            var tmText = button.GetComponentInChildren<TextMeshProUGUI>();
            if (!tmText)
            {
                Debug.LogError("[MenuWithTabs] No textMeshPro found on the button. Can't change its name");
                return;
            }
            tmText.text = buttonName;
            tmText.color = m_colorOfButtonTextWhenTabNotSelected;
        }

        protected virtual void RemoveLinActionBetweenTabButtonAndMenu(IMenu menu, Button button)
        {
            button.onClick.RemoveListener(() =>
            {
                OnClickAction(menu, button);
            });
        }

        /// <summary>
        /// A blocked tab only shows its notification for six seconds and keeps its disabled color;
        /// the open menu does not change. Otherwise the base class navigates, the clicked Button
        /// component is disabled so it cannot be clicked again while open, and every tab is
        /// restyled.
        /// </summary>
        protected virtual void OnClickAction(IMenu menu, Button button)
        {
            if (m_dictBlockedTabsMessages.ContainsKey(button))
            {
                var message = ("", "");
                m_dictBlockedTabsMessages.TryGetValue(button, out message);

                if (!message.Item1.IsNullOrEmpty() && !message.Item2.IsNullOrEmpty())
                {
                    NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString(message.Item1, message.Item2), 6f);
                }
                button.targetGraphic.color = button.colors.disabledColor;
                return;
            }

            base.Navigate(menu.gameObject);
            // Kept so RedefineColorsOfObjects can redraw the selection later; -1 if the button is
            // not in m_listOfTabs.
            m_indexOfSelectedTab = m_listOfTabs.FindIndex(button1 => button1.Equals(button));
            button.enabled = false;
            button.targetGraphic.color = button.colors.selectedColor;
            foreach (var tab in m_listOfTabs)
            {
                var tmText = tab.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                if (tab.Equals(button))
                {
                    if (tmText)
                    {
                        tmText.color = m_colorOfButtonTextWhenTabSelected;
                    }
                }
                else
                {
                    // Re-enables the previously opened tab, which an earlier click had disabled.
                    if (!tab.enabled)
                    {
                        tab.enabled = true;
                    }

                    // Unselected tabs take the clicked button's normal color; blocked ones are
                    // then overridden with the disabled color below.
                    tab.targetGraphic.color = button.colors.normalColor;

                    if (tmText)
                    {
                        tmText.color = m_colorOfButtonTextWhenTabNotSelected;
                    }

                    if (m_dictBlockedTabsMessages.ContainsKey(tab))
                    {
                        tab.targetGraphic.color = button.colors.disabledColor;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the inspector colors into every tab's color block, then redraws label and image
        /// as selected or not from m_indexOfSelectedTab. A tab with no TextMeshProUGUI label also
        /// keeps its current image color, because the continue skips that step too.
        /// </summary>
        private void RedefineColorsOfObjects()
        {
            for (var i = 0; i < m_listOfTabs.Count; i++)
            {
                var button = m_listOfTabs[i];
                var colorBlock = button.colors;
                colorBlock.normalColor = m_colorOfButtonImageWhenTabNotSelected;
                colorBlock.selectedColor = m_colorOfButtonImageWhenTabSelected;
                colorBlock.highlightedColor = m_colorOfTabsButtonWhenHovering;
                button.colors = colorBlock;

                var tmText = button.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                if (!tmText)
                    continue;

                var selected = i == m_indexOfSelectedTab;
                tmText.color = selected ? m_colorOfButtonTextWhenTabSelected : m_colorOfButtonTextWhenTabNotSelected;
                button.targetGraphic.color = selected ? colorBlock.selectedColor : colorBlock.normalColor;
            }

            if (m_backgroundImage)
            {
                m_backgroundImage.color = m_colorOfBackground;
            }
        }

        /// <summary>
        /// Splits the strip width evenly and places buttons left to right around anchored x = 0,
        /// each as tall as the strip. Example: a strip 300 wide with 3 tabs gives buttons 100 wide
        /// at x = (1 - 3) * 100 / 2 = -100, then 0, then 100. A button not yet in m_listOfTabs
        /// counts as one more slot and takes the last position.
        /// </summary>
        protected void RecalculateTabsDisplay(Button buttonAddedButNotInList = null)
        {
            var numberOfMenus = buttonAddedButNotInList != null ? m_listOfTabs.Count + 1 : m_listOfTabs.Count;
            var heightOfTabsPanel = m_tabsRectTransform.rect.height;
            var widthOfTabsPanel = m_tabsRectTransform.rect.width;
            float widthOfButton = widthOfTabsPanel / numberOfMenus;
            float heightOfButton = heightOfTabsPanel;
            var i = 1;
            Vector2 positionOfButton = Vector2.zero;
            Vector2 dimensionsOfButton = new Vector2(widthOfButton, heightOfButton);
            var decalageVectorOfButtons = widthOfButton * Vector2.right;

            foreach (var button in m_listOfTabs)
            {
                var buttonRectTransform = button.GetComponent<RectTransform>();
                // Skipping leaves i and the position unchanged, so the next tab takes this slot.
                if (!buttonRectTransform)
                {
                    Debug.LogError("[MenuWithTabs] No rectTransform found on the button");
                    continue;
                }

                buttonRectTransform.sizeDelta = dimensionsOfButton;
                if (i == 1)
                {
                    positionOfButton = ((i - numberOfMenus) * decalageVectorOfButtons) / 2;
                }
                else
                {
                    positionOfButton += decalageVectorOfButtons;
                }

                buttonRectTransform.anchoredPosition = positionOfButton;

                i += 1;
            }

            if (buttonAddedButNotInList == null)
                return;

            var newButtonRectTransform = buttonAddedButNotInList.GetComponent<RectTransform>();
            if (!newButtonRectTransform)
            {
                Debug.LogError("[MenuWithTabs] No rectTransform found on the button");
                return;
            }

            newButtonRectTransform.sizeDelta = dimensionsOfButton;
            // i is still 1 only when no tab was placed before, such as an empty strip:
            // numberOfMenus is then 1 and the new button gets the full width at x = 0.
            if (i == 1)
            {
                positionOfButton = (i - numberOfMenus) * decalageVectorOfButtons / 2;
            }
            else
            {
                positionOfButton += decalageVectorOfButtons;
            }

            newButtonRectTransform.anchoredPosition = positionOfButton;

        }

        /// <summary>
        /// Parents the panel under m_menuRectTransform and resets its local rotation, scale and
        /// offset; a zero sizeDelta makes the panel exactly the size of its anchor area in the
        /// parent. Without a RectTransform the object is destroyed immediately and nothing is
        /// reset.
        /// </summary>
        protected void AdjustNewlyCreatedMenuToMenuPanel(GameObject go)
        {
            // Assigning parent keeps the world transform, which is why rotation, scale and
            // position are reset right after.
            go.transform.parent = m_menuRectTransform;
            var rectTransform = go.GetComponent<RectTransform>();
            if (!rectTransform)
            {
                Debug.LogError("[MenuWithTabs] Error : not rectTransform component found on the added menu");
                DestroyImmediate(go);
                return;
            }

            rectTransform.localRotation = Quaternion.identity;
            rectTransform.localScale = Vector3.one;
            rectTransform.anchoredPosition3D = Vector3.zero;
            rectTransform.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Adds a tab for an existing GameObject, using its IMenu or adding an AutoMenu when it has
        /// none. On success the menu and button are appended together so index pairing holds, and
        /// the whole strip is laid out and recolored.
        /// </summary>
        public void AddTabRuntime(GameObject menuGo, string buttonName)
        {
            var menu = menuGo.GetComponent<IMenu>() ?? menuGo.AddComponent<AutoMenu>();

            AdjustNewlyCreatedMenuToMenuPanel(menuGo);

            if (!CreateButton(out var button))
            {
                return;
            }

            AddLinkActionBetweenTabButtonAndMenu(menu, button, buttonName);
            m_listOfMenu.Add(menu);
            m_listOfTabs.Add(button);

            RebuildGraphics();
        }

        public RectTransform GetMenuRectTransform()
        {
            return m_menuRectTransform;
        }

        public RectTransform GetTabRectTransform()
        {
            return m_tabsRectTransform;
        }

        /// <summary>
        /// Turns the tab to its disabled color now and makes OnClickAction refuse it; blocking the
        /// same tab again replaces its message.
        /// </summary>
        public void BlockTabAndAddMessageOnClick(Button buttonToBlock, (string, string) message)
        {
            buttonToBlock.targetGraphic.color = buttonToBlock.colors.disabledColor;
            if (m_dictBlockedTabsMessages.ContainsKey(buttonToBlock))
            {
                m_dictBlockedTabsMessages[buttonToBlock] = message;
            }
            else
            {
                m_dictBlockedTabsMessages.Add(buttonToBlock, message);
            }
        }

        /// <summary>
        /// Blocks every tab with an empty message, so each click is refused without a notification.
        /// </summary>
        public void BlockTabs()
        {
            foreach (var t in m_listOfTabs)
            {
                t.targetGraphic.color = t.colors.disabledColor;
                BlockTabAndAddMessageOnClick(t, ("", ""));
            }
        }

        /// <summary>
        /// Restores the normal image color on every tab and forgets all blocks and their messages.
        /// </summary>
        public void UnBLockTabs()
        {
            foreach (var t in m_listOfTabs)
            {
                t.targetGraphic.color = t.colors.normalColor;
            }
            m_dictBlockedTabsMessages.Clear();
        }
    }
}
