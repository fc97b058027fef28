/*
 * Cycles through a list of menu objects so that only one is active at a time. Next and Previous
 * wrap around at either end and invoke a change event after each switch.
 */
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Script.IHM
{
    public class SwitchWithinAListOfMenus : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> m_listOfMenus = new ();

        /// <summary>
        /// Index of the shown menu; it starts at 0, which matches the menu Start activates.
        /// </summary>
        private int m_currentMenuIndex;

        [SerializeField]
        private UnityEvent m_onChangeEvent;

        // Start is called before the first frame update
        void Start()
        {
            if (m_listOfMenus.IsNullOrEmpty())
            {
                Debug.LogWarning("SwitchWithinAListOfMenus :: Start : the list of menus is empty");
                return;
            }
            
            // The first menu is shown and every other menu is hidden, whatever the scene had
            // active.
            m_listOfMenus[0].SetActive(true);
            for (int i = 1; i < m_listOfMenus.Count; i++)
            {
                m_listOfMenus[i].SetActive(false);
            }
        }

        public void Next()
        {
            m_listOfMenus[m_currentMenuIndex].SetActive(false);
            // With 3 menus, index 2 wraps to (2+1)%3 = 0.
            m_currentMenuIndex = (m_currentMenuIndex+1) % m_listOfMenus.Count;
            m_listOfMenus[m_currentMenuIndex].SetActive(true);
            // Listeners run after the new menu is already active.
            m_onChangeEvent?.Invoke();
        }
        
        public void Previous()
        {
            m_listOfMenus[m_currentMenuIndex].SetActive(false);
            int newIndex = m_currentMenuIndex - 1;
            // Going back from index 0 with 3 menus gives -1, which wraps to index 2.
            m_currentMenuIndex = newIndex < 0 ? m_listOfMenus.Count - 1 : newIndex;
            m_listOfMenus[m_currentMenuIndex].SetActive(true);
            m_onChangeEvent?.Invoke();
        }
        
    }
}
