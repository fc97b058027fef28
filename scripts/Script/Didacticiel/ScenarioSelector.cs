/*
 * Fills a confirmation panel with a scenario's name and description and binds its launch button.
 * After a press, the panel shows its loading object and hides both buttons until
 * InitializeScenarioSelector is called again, which restores them.
 */
using Script.Interaction.InteractiveSystem.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Didacticiel
{
    public class ScenarioSelector : MonoBehaviour
    {
        [SerializeField] private VRButton m_launchSelectedScenarioButton;
        [SerializeField] private VRButton m_returnButton;
        [SerializeField] private TextMeshProUGUI m_selectedScenarioName;
        [SerializeField] private TextMeshProUGUI m_selectedScenarioDescription;
        [SerializeField] private GameObject  m_loadingGameObject;
        public void InitializeScenarioSelector(Script.Interaction.InteractiveSystem.Scenario.Scenario scenario, UnityAction onClickAction)
        {
            m_launchSelectedScenarioButton.gameObject.SetActive(true);
            m_returnButton.gameObject.SetActive(true);
            m_loadingGameObject.SetActive(false);
            m_launchSelectedScenarioButton.onClick.RemoveAllListeners();
            // Listeners are cleared first so that only the action from the latest initialisation
            // runs on press.
            m_launchSelectedScenarioButton.onClick.AddListener(() => LaunchScenario(onClickAction));
            m_selectedScenarioName.text = scenario.Name;
            m_selectedScenarioDescription.text = scenario.Description;
        }
        private void LaunchScenario(UnityAction action)
        {
            // The caller's action runs before the panel switches to its loading state.
            action.Invoke();
            m_loadingGameObject.SetActive(true);
            
            m_launchSelectedScenarioButton.gameObject.SetActive(false);
            m_returnButton.gameObject.SetActive(false);
        }
    }
}
