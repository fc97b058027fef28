/*
 * Switches the dosimetry center's feature area between dosimeter, radiation and mission panels.
 * Each button handler calls DisplayPanel, which deactivates every panel in the list built in Awake
 * and then activates the requested one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class DCFeaturesMenuPanel : MonoBehaviour
    {
        private Dictionary<string, GameObject> m_featureDict;

        [SerializeField] private GameObject m_dosimeterPanel;
        [SerializeField] private GameObject m_radiationPanel;
        [SerializeField] private GameObject m_missionPanel;

        private List<GameObject> m_panels;

        private void Awake()
        {
            m_panels = new List<GameObject>
            {
                m_dosimeterPanel,//0
                m_radiationPanel,//1
                m_missionPanel,//2
            };
        }

        public void DosimeterBClick()
        {
            DisplayPanel(m_dosimeterPanel);
        }

        public void RadiationBClick()
        {
            DisplayPanel(m_radiationPanel);
        }

        public void MissionBClick()
        {
            DisplayPanel(m_missionPanel);
        }

        /// <summary>
        /// Public, so other code can pick a panel. A panel outside the list is still shown, and all
        /// three listed panels are hidden.
        /// </summary>
        public void DisplayPanel(GameObject panelToDisplay)
        {
            foreach(GameObject panel in m_panels)
            {
                panel.SetActive(false);
            }
            panelToDisplay.SetActive(true);
        }
    }
}
