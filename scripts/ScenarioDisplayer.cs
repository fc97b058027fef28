using System.Collections.Generic;
using Script.Didacticiel;
using Script.General.Managers;
using Script.Interaction.InteractiveSystem.Scenario;
using TMPro;
using UnityEngine;

/// <summary>
/// Responsible for instantiating buttons for each chosen scenario, setting up their appearance
/// and behavior, initializing scenario selectors, and saving the chosen scenario.
/// </summary>
public class ScenarioDisplayer : MonoBehaviour
{
    public GameObject m_scenarioButtonPrefab;
    [SerializeField] private AutoMenu m_scenarioProcede;
    [SerializeField] private AutoMenu m_scenarioChaudiere;
    [SerializeField] private MenuGenerator m_menuGenerator;
    [SerializeField] private ScenarioSelector m_scenarioSelector;
    [SerializeField] private AutoMenu m_loadingScenario;
    private bool isInitialized;

    private List<GameObject> m_scenarios = new List<GameObject>();

    #region Mono

    /// <summary>
    /// Initializes the ScenarioDisplayer upon activation.
    /// </summary>
    private void Awake()
    {
        // Set in Awake so OnEnable, which runs before Start, sees it false the first time.
        isInitialized = false;
    }

    void Start()
    {
        // Falls back to the parent's MenuGenerator; without one, buttons are not wired to open the
        // loading menu.
        if (!m_menuGenerator)
        {
            m_menuGenerator = transform.parent.GetComponent<MenuGenerator>();
        }

        if (!m_menuGenerator)
        {
            Debug.LogError("ScenarioDisplayer: Start(): No 'MenuGenerator' Component on the parent GameObject");
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Creates buttons for every scenario and sets their behaviour.
    /// </summary>
    private void OnEnable()
    {
        // Buttons are built only on the first enable, so re-enabling does not duplicate them.
        if (isInitialized) return;
        var scenarios = GlobalManager.Instance.InteractivityManager.AllScenarios;

        for (int i = 0; i < scenarios.Count; i++)
        {
            var scenarioGameObject = Instantiate(m_scenarioButtonPrefab, transform);
            var scenarioUi = scenarioGameObject.GetComponent<ScenarioUiBehaviour>();
            scenarioGameObject.name = scenarios[i].Name;
            // The list keeps buttons that InitializeScenarioButton later destroys, so it can hold
            // destroyed entries.
            m_scenarios.Add(scenarioGameObject);
            InitializeScenarioButton(scenarioUi, scenarios[i]);
        }

        isInitialized = true;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Creates and configures a scenario button.
    /// Each scenario button is associated with a specific scenario and scene.
    /// </summary>
    /// <param name="scenarioUi">UI element for the scenario.</param>
    /// <param name="scenario">The scenario.</param>
    private void InitializeScenarioButton(ScenarioUiBehaviour scenarioUi, Scenario scenario)
    {
        var vrButton = scenarioUi.VrButton;

        switch (scenario.Scene)
        {
            // Scenarios with no zone, no NORRINO manager, or an unknown zone get no button.
            case Scenario.Zone.None:
                Debug.LogError($"ScenarioDisplayer: InitializeScenarioButton: No Area chosen for this scenario : {scenario.Name}");
                Destroy(scenarioUi.gameObject);
                return;
            
            case Scenario.Zone.Chaudière: 
            case Scenario.Zone.Procédée:
                var norrinoManager = GlobalManager.Instance as NORRINOManager;
                if (!norrinoManager)
                {
                    Destroy(scenarioUi.gameObject);
                    return;
                }

                // Each zone goes under its own menu, and the load action depends on the zone.
                var zoneMenu = scenario.Scene == Scenario.Zone.Chaudière ? m_scenarioChaudiere : m_scenarioProcede;
                scenarioUi.transform.parent = zoneMenu.transform;
                zoneMenu.SetSelectableToCreate(vrButton);
                vrButton.onClick.AddListener(() =>
                {
                    if (m_menuGenerator)
                    {
                        m_menuGenerator.Navigate(m_loadingScenario.gameObject);
                    }
                });

                if (m_scenarioSelector)
                {
                    // With a selector, loading is handed to the selector instead of being bound to
                    // the button.
                    vrButton.onClick.AddListener(() => m_scenarioSelector.InitializeScenarioSelector(scenario,
                        scenario.Scene == Scenario.Zone.Chaudière ?
                            norrinoManager.LoadChaudiere : norrinoManager.LoadProcede));
                    // Leaves the switch so the save listener and title below still apply.
                    break;
                }
                
                vrButton.onClick.AddListener(
                    scenario.Scene == Scenario.Zone.Chaudière
                        ? norrinoManager.LoadChaudiere
                        : norrinoManager.LoadProcede
                );
                break;
            default:
                Debug.LogWarning(
                    $"ScenarioDisplayer: InitializeScenarioButton: Unknown scenario zone for scenario: {scenario.Name}");
                Destroy(scenarioUi.gameObject);
                return;
        }

        // Added last, so it runs after the navigate and load listeners on each click.
        vrButton.onClick.AddListener(() => { SaveCurrentChosenScenario(scenario); });

        scenarioUi.Title.text = scenario.Name;
        
    }

    #endregion

    #region Public

    /// <summary>
    /// Sets the given scenario as the current scenario in the <see cref="GlobalManager"/>
    /// </summary>
    /// <param name="scenario">The chosen scenario.</param>
    public void SaveCurrentChosenScenario(Scenario scenario)
    {
        GlobalManager.Instance.InteractivityManager.currentScenario = scenario;
    }
    #endregion

    private void OnDisable()
    {
    }
}
