/*
 * Lists a mission's simulated steps as buttons, shows the selected step in the properties panel,
 * and writes an edited step back into the mission after confirmation. DCMissionMenuPanel opens it
 * through LoadSimulatedStepListScrollViewContent. While it is enabled the tab buttons are not
 * interactable, and on disable it clears the title, the list and the mission. After a confirmed
 * edit, a coroutine replaces the step, writes and rereads the mission, updates the mission
 * manager's list and has the mission menu redraw it.
 */
using System.Collections;
using System.Collections.Generic;
using Script.Dosimetry.Mission;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class DCSimulatedStepPanel : MonoBehaviour
    {
        [SerializeField] private GameObject m_simulatedStepScrollViewContent;
        [SerializeField] private GameObject m_simulatedStepButtonPrefab;

        [SerializeField] TabSystem m_tabSystem;
        [SerializeField] private TMP_Text m_title;

        [SerializeField] private GameObject m_calculateMissionValidationPanel;

        [SerializeField] private DCMissionMenuPanel m_dcMissionMenuPanel;
        [SerializeField] private GameObject m_missionContent;

        private MissionManager m_missionManager;
        private Mission.Mission m_displayedMission;
        /// <summary>
        /// Used directly as an index into SimulatedSteps, so each step's ID must equal its position
        /// in that list.
        /// </summary>
        private int m_displayedSimulatedStepID;

        [SerializeField] DCSimulatedStepPropertiesPanel m_simulatedStepPropertiesPanel;

        private void Start()
        {
            // Fetched in Start; only the save coroutine uses it.
            m_missionManager = GlobalManager.Instance.DosimetryModuleManager.MissionManager;
        }

        public void LoadSimulatedStepListScrollViewContent(Mission.Mission mission)
        {
            // Removes the buttons of a previously shown mission first.
            UnLoadSimulatedStepListScrollViewContent();

            m_displayedMission = mission;
            m_title.text = mission.Name;

            foreach (var ss in mission.SimulatedSteps)
            {
                // Steps without a timeline reference get no button.
                if (ss.HasTimeLineReference)
                {
                    var newSimulatedStepButton = Instantiate(m_simulatedStepButtonPrefab, m_simulatedStepScrollViewContent.transform);
                    // The button prefab must hold the ID text on its second child.
                    newSimulatedStepButton.transform.GetChild(1).gameObject.GetComponent<TMP_Text>().text = ss.ID.ToString();
                    Button.ButtonClickedEvent simulatedStepBtnEvent = newSimulatedStepButton.GetComponent<VRButton>().onClick;
                    simulatedStepBtnEvent.AddListener(() => { OnSimulatedStepBClick(ss.ID); });
                    // Invoking step 0's click selects it as soon as the list opens. If step 0 has
                    // no timeline reference, no step is selected.
                    if (ss.ID == 0)
                    {
                        simulatedStepBtnEvent.Invoke();
                    }
                }
            }
        }

        private void UnLoadSimulatedStepListScrollViewContent()
        {
            foreach (Transform child in m_simulatedStepScrollViewContent.transform)
            {
                Destroy(child.gameObject);
            }
        }

        private void OnEnable()
        {
            // Blocks switching tabs while a step is shown or edited.
            m_tabSystem.ToggleInteractability(false);
        }

        private void OnDisable()
        {
            m_tabSystem.ToggleInteractability(true);
            
            m_displayedMission = null;
            m_title.text = "";
            UnLoadSimulatedStepListScrollViewContent();
        }

        public void OnReturnBClick()
        {
            // Deactivating triggers OnDisable, which clears this panel before the mission content
            // returns.
            this.gameObject.SetActive(false);
            m_missionContent.SetActive(true);
        }

        public void OnSimulatedStepBClick(int iD)
        {
            m_displayedSimulatedStepID = iD;

            // For example, ID 2 reads SimulatedSteps[2].
            SimulatedStep ss = m_displayedMission.SimulatedSteps[iD];
            
            m_simulatedStepPropertiesPanel.SetInitProperties(ss);
        }

        public void DisplayValidationPanel()
        {
            m_calculateMissionValidationPanel.SetActive(true);
        }
        public void HideValidationPanel()
        {
            m_calculateMissionValidationPanel.SetActive(false);
        }

        public void OnValidationPanelNoBClick()
        {
            // Answering No puts the initial values back into the fields.
            m_simulatedStepPropertiesPanel.ResetToInitProperties();
            m_calculateMissionValidationPanel.SetActive(false);
        }

        public void OnValidationPanelYesBClick()
        {
            SimulatedStep ss = m_simulatedStepPropertiesPanel.GetUpdatedSimulatedStep();
            // Replaces the step at the ID selected by the last step click.
            m_displayedMission.SimulatedSteps[m_displayedSimulatedStepID] = ss;
            StartCoroutine(WaitForOneSec());
        }

        private IEnumerator WaitForOneSec()
        {
            // Writes first, then reads back, so the mission is reloaded from the data just
            // written. Each step is followed by a 0.1 s pause.
            m_displayedMission.WriteSimulatedStepData();
            yield return new WaitForSeconds(0.1f);
            m_displayedMission.ReadMission();
            yield return new WaitForSeconds(0.1f);
            int index = m_missionManager.GetMissionIndex(m_displayedMission.Name);
            // Puts the updated object into the manager's list at the index found by name.
            m_missionManager.AllMissions[index] = m_displayedMission; //mise a jour du listing du MissionManager

            // Redraws graphs and properties with the reloaded values.
            m_dcMissionMenuPanel.DisplayMission(m_displayedMission);

            m_calculateMissionValidationPanel.SetActive(false);
        }
    }
}
