/*
 * Switches the advanced dosimeter's screen between four panels. Each public button handler passes
 * its panel to DisplayPanel, which hides every panel in the list built in Awake and then activates
 * the requested one. Awake must therefore run before any click.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Dosimetry.UI.AdvancedDosimeter
{
    public class ADFeaturePanels : MonoBehaviour
    {
        [SerializeField] private GameObject m_menuPanel;
        [SerializeField] private GameObject m_missionPanel;
        [SerializeField] private GameObject m_thresholdPanel;
        [SerializeField] private GameObject m_sourcesPanel;

        private List<GameObject> m_panels;

        private void Awake()
        {
            // The list order is not used by DisplayPanel; the index comments are labels only.
            m_panels = new List<GameObject>
            {
                m_menuPanel,        //0
                m_missionPanel,     //1
                m_thresholdPanel,   //2
                m_sourcesPanel      //3
            };
        }

        public void MissionMenuBClick()
        {
            DisplayPanel(m_missionPanel);
        }

        public void HomeBClick()
        {
            DisplayPanel(m_menuPanel);
        }

        public void ThresholdBClick()
        {
            DisplayPanel(m_thresholdPanel);
        }

        public void SourcesBClick()
        {
            DisplayPanel(m_sourcesPanel);
        }

        private void DisplayPanel(GameObject panelToDisplay)
        {
            foreach (GameObject panel in m_panels)
            {
                panel.SetActive(false);
            }

            // Activating after the loop keeps the chosen panel visible even though the loop just
            // turned it off.
            panelToDisplay.SetActive(true);
        }
    }
}
