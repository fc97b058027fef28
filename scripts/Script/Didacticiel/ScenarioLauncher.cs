/*
 * Starts a scenario from a serialized list, picked by index or by name, through the global
 * InteractivityManager, and stops the current one on request or when disabled. m_scenarios and
 * m_actionsOnEnd are read at the same index, so the event at position i becomes the end action of
 * scenario i. Negative or too-large indexes, empty names, an empty list or null entries make the
 * launch calls return silently.
 */
using System.Collections.Generic;
using Script.General.Managers;
using Script.Interaction.InteractiveSystem.Scenario;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using WebSocketSharp;

namespace Script.Didacticiel
{
    public class ScenarioLauncher : MonoBehaviour
    {
        [SerializeField]
        [ReadOnly]
        private List<Script.Interaction.InteractiveSystem.Scenario.Scenario> m_scenarios = new List<Script.Interaction.InteractiveSystem.Scenario.Scenario>();
        [SerializeField] private List<UnityEvent> m_actionsOnEnd = new List<UnityEvent>();
        
        [SerializeField] private Script.Interaction.InteractiveSystem.Scenario.Scenario.Zone m_definedZone;

        public void LaunchScenarioAtIndex(int index)
        {
            if (index < 0)
            {
                return;
            }

            if (m_scenarios.IsNullOrEmpty())
            {
                return;
            }

            if (m_scenarios.Count <= index)
            {
                return;
            }

            var scenario = m_scenarios[index];
            if (scenario == null)
            {
                return;
            }

            // The end event comes from the parallel list at the same index as the scenario.
            GlobalManager.Instance.InteractivityManager.PlayScenario(scenario, m_actionsOnEnd[index]);
        }

        public void LaunchScenarioWithName(string scenarioName)
        {
            if (scenarioName.IsNullOrEmpty())
            {
                return;
            }

            if (m_scenarios.IsNullOrEmpty())
            {
                return;
            }

            // FindIndex returns the first scenario whose Name matches exactly, so with duplicate
            // names the earlier one is played.
            var scenarioIndex = m_scenarios.FindIndex(x => x.Name == scenarioName);

            if (scenarioIndex < 0 )
            {
                return;
            }

            var scenario = m_scenarios[scenarioIndex];
            if (scenario == null)
            {
                return;
            }

            GlobalManager.Instance.InteractivityManager.PlayScenario(scenario, m_actionsOnEnd[scenarioIndex]);
        }


        public void StopCurrentScenario()
        {
            var gm = GlobalManager.Instance;
            // Both checks let OnDisable run harmlessly when the global manager or its
            // InteractivityManager is absent or already destroyed.
            if (gm && gm.InteractivityManager)
            {
                gm.InteractivityManager.StopCurrentScenario(true);
            }
        }

        private void OnDisable()
        {
            StopCurrentScenario();
        }
    }
}
