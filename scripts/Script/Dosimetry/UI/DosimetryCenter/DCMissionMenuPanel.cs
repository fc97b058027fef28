/*
 * Lists the mission manager's missions as buttons and shows the chosen mission's graphs and
 * properties. OnEnable builds one button per mission, and OnDisable destroys them and resets the
 * properties, so the list is rebuilt each time the panel opens. A click looks the mission up by
 * name and passes it to DisplayMission. DisplayMission plots the mission or shows an unreadable
 * message, toggles the simulated-step button, and remembers the mission for the CSV report, the
 * simulated-step panel and re-display after a locale change.
 */
using Cryptlex;
using Script.Dosimetry.Mission;
using Script.Dosimetry.UI.GraphChartAdapter;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class DCMissionMenuPanel : MonoBehaviour
    {
        [SerializeField] private GameObject m_missionListScrollViewContent;
        [SerializeField] private GameObject m_missionContent;
        [SerializeField] private GameObject m_missionButtonPrefab;
        [SerializeField] private GameObject m_missionPropertiesPanelGo;
        [SerializeField] private GameObject m_doseRateGraph;
        [SerializeField] private GameObject m_accDoseGraph;
        [SerializeField] private GameObject m_simulatedStepPanel;
        [SerializeField] private Button m_SimulatedStepB;

        private DCMissionPropertiesPanel m_dcMissionPropertiesPanel;
        private DosimetryModuleManager m_dmm;
        /// <summary>
        /// Last mission passed to DisplayMission, or null when none is shown; OnDisable clears it.
        /// </summary>
        private Mission.Mission m_displayedMission;

        private void Awake()
        {
            m_dcMissionPropertiesPanel = m_missionPropertiesPanelGo.GetComponent<DCMissionPropertiesPanel>();
            m_dmm = GlobalManager.Instance.DosimetryModuleManager;
            m_displayedMission = null;
            // Hidden until a displayed mission has at least one simulated step.
            m_SimulatedStepB.gameObject.SetActive(false);

            m_dcMissionPropertiesPanel.ResetProperties();
            // Clears any children already under the list content, so only buttons built by
            // OnEnable remain.
            UnLoadMissionScrollViewContent();

            // Subscribed for the object's lifetime and removed in OnDestroy. While the panel is
            // disabled the handler finds no displayed mission and does nothing.
            LocalizationSettings.SelectedLocaleChanged += TranslateMissionDisplay;
        }

        private void OnEnable()
        {
            LoadMissionListScrollViewContent();
            // The dose-rate graph is visible only while this panel is enabled; OnDisable hides it
            // again.
            m_doseRateGraph.SetActive(true);
        }

        private void OnDisable()
        {
            UnLoadMissionScrollViewContent();
            m_dcMissionPropertiesPanel.ResetProperties();
            m_doseRateGraph.SetActive(false);

            m_displayedMission = null;
        }

        private void OnDestroy()
        {
            LocalizationSettings.SelectedLocaleChanged -= TranslateMissionDisplay;
        }

        private void LoadMissionListScrollViewContent()
        {
            foreach (var mission in m_dmm.MissionManager.AllMissions) 
            {
                var newMissionButton = Instantiate(m_missionButtonPrefab, m_missionListScrollViewContent.transform);
                // The button prefab must hold a TMP_Text on its first child for the mission name.
                newMissionButton.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = mission.Name;
                // The click resolves the mission by name through GetMission at click time rather
                // than keeping the object.
                newMissionButton.GetComponent<VRButton>().onClick.AddListener(() => { OnMissionButtonClick(mission.Name); });
            }
        }
        private void UnLoadMissionScrollViewContent()
        {
            foreach (Transform child in m_missionListScrollViewContent.transform)
            {
                // Unity's Destroy is deferred to the end of the frame, so children can be
                // destroyed while the transform is being iterated.
                Destroy(child.gameObject);
            }
        }

        private void OnMissionButtonClick(string mName)
        {
            DisplayMission(m_dmm.MissionManager.GetMission(mName));
        }

        public void DisplayMission(Mission.Mission mission)
        {
            if (mission.CanBeRead)
            {
                DrawGraphs(mission);
                m_dcMissionPropertiesPanel.SetProperties(mission);
            }
            else
            {
                // For an unreadable mission, the graphs are not redrawn and keep whatever they
                // last showed; the fields show zeros and an empty description.
                m_dcMissionPropertiesPanel.SetProperties("[Dosimetry] Impossible de lire " + mission.Name, 0, 0, 0, "");
            }
            // Runs for readable and unreadable missions alike.
            ToggleSimulatedStepB(mission);

            m_displayedMission = mission;
        }

        private void ToggleSimulatedStepB(Mission.Mission mission)
        {
            int count = mission.SimulatedSteps.Count;
            // For example, a count of 0 hides the button and a count of 3 shows it.
            m_SimulatedStepB.gameObject.SetActive(count>0);
        }

        private void DrawGraphs(Mission.Mission mission)
        {
            GraphFeeder doseRateGraphFeeder = m_doseRateGraph.GetComponent<GraphFeeder>();
            GraphFeeder accDoseGraphFeeder = m_accDoseGraph.GetComponent<GraphFeeder>();
            mission.Plot(doseRateGraphFeeder, accDoseGraphFeeder);
        }

        public void OnSimulatedStepBClick()
        {
            m_simulatedStepPanel.SetActive(true);
            m_missionContent.SetActive(false);
            // Hands over the mission from the last DisplayMission; the button is hidden until one
            // has been displayed.
            m_simulatedStepPanel.GetComponent<DCSimulatedStepPanel>().LoadSimulatedStepListScrollViewContent(m_displayedMission);
        }

        public void OnGenerateCSVReportBClick()
        {
            // Requires a displayed mission. The field is null before the first display and after
            // OnDisable.
            m_displayedMission.CreateCsvReport();
        }

        /// <summary>
        /// Runs DisplayMission again so the properties panel fetches its localized labels for the
        /// new locale.
        /// </summary>
        private void TranslateMissionDisplay(Locale loc)
        {
            if (m_displayedMission != null)
            {
                DisplayMission(m_displayedMission);
            }
        }
    }
    
}
