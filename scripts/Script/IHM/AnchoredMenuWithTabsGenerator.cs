/*
 * Extends the tab menu generator so that every menu has a bottom panel shown alongside it. Each
 * panel sits in m_listOfBottomPanels at the same index as its menu in m_listOfMenu and its button
 * in m_listOfTabs. Adding a tab appends to both lists in the same order. Removing a tab uses the
 * tab's index to pick both the menu and the bottom panel. A click hides the previous menu's bottom
 * panel and shows the new one's. The three lists must therefore stay parallel, and a direct change
 * to one must be mirrored in the others.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM
{
    
    public class AnchoredMenuWithTabsGenerator : MenuWithTabsGenerator
    {
        [SerializeField] 
        protected List<GameObject> m_listOfBottomPanels = new List<GameObject>();

        [SerializeField] 
        private GameObject m_bottomGameObject;
        
        [SerializeField] 
        private GameObject m_bottomPanelPrefab;


        protected override void Awake()
        {

            // Every bottom panel starts hidden. Afterwards only the first one is shown, and none
            // at all when another component controls which tab opens first.
            foreach (GameObject panel in m_listOfBottomPanels)
            {
                panel.SetActive(false);
            }

            base.Awake();
            
            if (m_firstTabOpenedIsControlledSomewhereElse)
            {
                return;
            }
            
            if (!m_listOfBottomPanels.IsNullOrEmpty())
            {
                m_listOfBottomPanels[0].SetActive(true);
            }
        }

        protected override Button MenuAddViaTabsFunction()
        {
            Button newButton;
            if (!CreateButton(out newButton))
            {
                return null;
            }

            // A prefab holding an IMenu component takes precedence; MenuAddFunction builds the
            // menu only when no prefab is assigned.
            IMenu newMenu = m_panelPrefab ? Instantiate(m_panelPrefab).GetComponent<IMenu>() : MenuAddFunction();

            GameObject newBottomGameObject = Instantiate(m_bottomPanelPrefab);
            newBottomGameObject.transform.parent = m_bottomGameObject.transform;
            

            AdjustNewlyCreatedMenuToMenuPanel(newMenu.gameObject);
                //linker le bouton et le menu pour le gestionnnaire
            AddLinkActionBetweenTabButtonAndMenu(newMenu, newButton, "");
            m_listOfMenu.Add(newMenu);
            
            // Appended right after the menu, so both lists grow together and share an index.
            m_listOfBottomPanels.Add(newBottomGameObject);

            RecalculateTabsDisplay(newButton);

            return newButton;
        }

        protected override void MenuRemoveViaTabsFunction(Button button)
        {
            // The tab's position is used for all three lists. For example, removing the third tab
            // (index 2) removes m_listOfMenu[2] and m_listOfBottomPanels[2].
            int index = m_listOfTabs.FindIndex(tab => tab == button);
            if (index == -1)
            {
                Debug.LogError("[MenuWithTabs] Couldn't find index of " + ((button != null) ? button.gameObject.name : "Null"));
                return;
            }

            if (index >= m_listOfMenu.Count)
            {
                Debug.LogError("[MenuWithTabs] Index found in the list of tabs is out of bounds for the list of menus" +
                               ((button != null) ? button.gameObject.name : "Null"));
                return;
            }

            m_listOfTabs.Remove(button);
            DestroyImmediate(button.gameObject);
            RecalculateTabsDisplay(null);
            
            MenuRemoveFunction(m_listOfMenu[index]);


            GameObject tmpBottomGameObject = m_listOfBottomPanels[index];
            m_listOfBottomPanels.Remove(tmpBottomGameObject);
            DestroyImmediate(tmpBottomGameObject);
        }

        protected override void OnClickAction(IMenu menu, Button button)
        {
            // Both indexes are found before the base call, so CurrentDisplayedMenu is read as it
            // was before this click. A value of -1 means no match, and the old menu's panel is
            // hidden only when a match was found.
            var indexOfOldMenu = -1;
            var indexOfNewMenu = -1;
            
            for (int i = 0; i < m_listOfMenu.Count; i++)
            {
                var tmpMenu = m_listOfMenu[i];
                if (ReferenceEquals(CurrentDisplayedMenu, tmpMenu))
                {
                    indexOfOldMenu = i;
                }
                if (ReferenceEquals(menu, tmpMenu))
                {
                    indexOfNewMenu = i;
                }

                if (indexOfNewMenu >= 0 && indexOfOldMenu >= 0)
                {
                    break;
                }

            }

            base.OnClickAction(menu, button);

            if (indexOfOldMenu >= 0)
            {
                m_listOfBottomPanels[indexOfOldMenu].SetActive(false);
            }
            m_listOfBottomPanels[indexOfNewMenu].SetActive(true);
        }
    }
}
