/*
 * Switches a three-tab panel: each public method shows one tab body with its matching indicator
 * and hides the other two pairs, so after any call exactly one body and one indicator are active.
 * The methods share no state beyond the six serialized blocks, so they can be called in any order,
 * but every field must be assigned, since an unset one throws on first use.
 */
using UnityEngine;
using Nova;

namespace Script.Tools.InfobulleNova
{
    public class ChangingTabs : MonoBehaviour
    {
        [SerializeField] private UIBlock2D m_tab1;
        [SerializeField] private UIBlock2D m_tab2;
        [SerializeField] private UIBlock2D m_tab3;
        [SerializeField] private UIBlock2D m_indicatortab1;
        [SerializeField] private UIBlock2D m_indicatortab2;
        [SerializeField] private UIBlock2D m_indicatortab3;

        public void OpenTab1Body()
        {
            // Body and indicator are toggled together so the lit indicator always matches the
            // visible tab.
            m_tab1.gameObject.SetActive(true);
            m_tab2.gameObject.SetActive(false);
            m_tab3.gameObject.SetActive(false);
            m_indicatortab1.gameObject.SetActive(true);
            m_indicatortab2.gameObject.SetActive(false);
            m_indicatortab3.gameObject.SetActive(false);
        }
        
        public void OpenTab2Body()
        {
            m_tab1.gameObject.SetActive(false);
            m_tab2.gameObject.SetActive(true);
            m_tab3.gameObject.SetActive(false);
            m_indicatortab1.gameObject.SetActive(false);
            m_indicatortab2.gameObject.SetActive(true);
            m_indicatortab3.gameObject.SetActive(false);
        }
        
        public void OpenTab3Body()
        {
            m_tab1.gameObject.SetActive(false);
            m_tab2.gameObject.SetActive(false);
            m_tab3.gameObject.SetActive(true);
            m_indicatortab1.gameObject.SetActive(false);
            m_indicatortab2.gameObject.SetActive(false);
            m_indicatortab3.gameObject.SetActive(true);
        }
    }
}
