/*
 * One row of the scenario list: it shows the scenario name and forwards toggle changes to its
 * AllScenariosMenu.
 */
using Script.My4D.Refacto;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_tmpUI;
    
    [SerializeField]
    private Toggle m_toggle;

    public AllScenariosMenu Menu { get; set; }

    private void Start()
    {
        if (!m_toggle)
        {
            m_toggle = this.GetComponentInChildren<Toggle>();
        }
        
        if (!m_toggle)
        {
            Debug.LogError("ScenarioUI :: Start :: No Toggle found.");
            return;
        }

        // Scenario must be set before Start runs, since Start reads IsLoaded. The toggle is set
        // before the listener is added, so this initial state does not call back into the menu.
        m_toggle.isOn = _scenario.IsLoaded;
        m_toggle.onValueChanged.AddListener(OnSelectOrDeselectScenario);
    }

    private Scenario4D _scenario = null;
    public Scenario4D Scenario
    {
        get { return _scenario; }
        set
        {
            _scenario = value;
            // m_tmpUI must be assigned, because setting Scenario writes the name straight into it.
            m_tmpUI.text = _scenario.Name;
        }
    }

    private void Update()
    {
    }

    private void OnSelectOrDeselectScenario(bool value)
    {
        if (!Menu)
        {
            Debug.LogError("OnSelectOrDeselectScenario :: No Menu found.");
            return;
        }
        
        Menu.OnScenarioToggleChanged( this, value, m_toggle);
    }

    private void OnDestroy()
    {
        if (m_toggle)
        {
            // Removing the listener on destruction stops the toggle from calling into this object.
            m_toggle.onValueChanged.RemoveListener(OnSelectOrDeselectScenario);
        }
    }
}
