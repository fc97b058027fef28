/*
 * Fills a list with one ScenarioUI per scenario known to the global Manager4D and reacts when a
 * scenario's toggle changes. Checking a scenario that is not valid reads it first. Checking a
 * valid scenario that is not loaded loads it. Either way the scenario is then added to the
 * driver's selected list. Unchecking unloads the scenario and removes it from that list.
 */
using Script.General.Managers;
using Script.My4D;
using Script.My4D.Refacto;
using Script.Util;
using UnityEngine;
using UnityEngine.UI;

public class AllScenariosMenu : MonoBehaviour
{
    [SerializeField]
    private ScenarioUI m_scenarioPrefab;
    [SerializeField]
    private Transform m_contentPlaceHolder;

    private Manager4D m_manager4d;
    void Start()
    {
        InitializeList();
    }

    private void InitializeList( )
    {
        m_manager4d = GlobalManager.Instance.Manager4D;
        m_manager4d.Scenarios.ForEach( scn =>
        {
            var scnUi = Instantiate(m_scenarioPrefab, m_contentPlaceHolder);
            scnUi.Scenario = scn;
            scnUi.Menu = this;
        });
    }

    /// <summary>
    /// Does nothing until the manager exists and reports Initialized. For an unread scenario, the
    /// add to the selected list happens in the ReadScenario callback. A scenario that is already
    /// valid and loaded is left as it is.
    /// </summary>
    public void OnScenarioToggleChanged( ScenarioUI scnUI,  bool value , Toggle toggle)
    {
        if (!m_manager4d || !m_manager4d.Initialized || !scnUI.Scenario)
            return;

        if (value)
        {
            if (!scnUI.Scenario.IsValid)
            {
                scnUI.Scenario.ReadScenario(toggle, () =>
                {
                    m_manager4d.ScenarioDriver.AddToSelectedList(scnUI.Scenario);
                });
            }
            else if (!scnUI.Scenario.IsLoaded)
            {
                scnUI.Scenario.LoadScenario();
                m_manager4d.ScenarioDriver.AddToSelectedList(scnUI.Scenario);
            }

        }
        else
        {
            scnUI.Scenario.UnloadScenario();
            m_manager4d.ScenarioDriver.RemoveFromSelectedList(scnUI.Scenario);
        }
    }
}
