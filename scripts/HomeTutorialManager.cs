using Script.Didacticiel;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Manages the overall tutorial workflow, coordinating between tutorial instances,
/// menu interactions, and user positioning for both scenario and UI interaction guidance.
/// </summary>
public class HomeTutorialManager : MonoBehaviour
{
    [SerializeField] public UnityEvent externalActionOnStart;
    [SerializeField] private Transform m_startTutoAnchor;
    [SerializeField] private Transform m_quitTutoAnchor;
    public GameObject m_tutorialPrefab;
    /// <summary>
    /// Found in children on first start when left empty, and replaced on reinstantiate.
    /// </summary>
    public TutorialInstanceBehaviour m_currentTutorialInstance;

    [SerializeField] public Button.ButtonClickedEvent uiCommandConfirmationButton;
    [SerializeField] public Button.ButtonClickedEvent maquetteInteractionConfirmationButton;
    
    [SerializeField] private NORRINOTutorialMenu m_tutorialMenu;

    string m_uiCommandDescription =
        "Afin d'interagir avec les IHM, pointez la manette vers l'élément avec lequel vous voulez interagir jusqu'à ce qu'une ligne apparaisse.<br><br>Lorsque l'on survole un bouton avec cette ligne, celui-ci se met en surbrillance.<br><br>Pour cliquer sur le bouton, appuyez sur la gâchette de l'index de votre manette.";

    string m_maquetteInteractionDescription =
        "Afin d'interagir avec les maquettes, placez vos mains dans la maquette et appuyez sur la gâchette latérale de votre manette.<br><br>Pour tourner la maquette, utilisez une seule main.<br><br>Pour redimensionner la maquette, utilisez vos deux mains en les écartant ou en les rapprochant.";

    private bool m_isUiInteractionUnderstood;
    private bool m_isMaquetteInteractionUnderstood;

    /// <summary>
    /// Clears the current interactivity scenario and shows the UI commands tutorial information.
    /// </summary>
    private void Start()
    {
        // The scenario is cleared only after the interactivity manager is ready, so home starts
        // with no active scenario.
        if (GlobalManager.Instance.InteractivityManager.Initialized)
        {
            GlobalManager.Instance.InteractivityManager.ClearScenario();
        }

        SetUICommandsInformationTuto();
    }

    /// <summary>
    /// Find the <see cref="TutorialInstanceBehaviour"/> component and move the user to the start anchor <see cref="m_startTutoAnchor"/>. Also execute a given action.
    /// </summary>
    public void StartHomeTutorial()
    {
        // The external action runs before the instance lookup, even if that lookup then fails.
        externalActionOnStart.Invoke();
        if (!m_currentTutorialInstance)
            m_currentTutorialInstance = GetComponentInChildren<TutorialInstanceBehaviour>();

        if (!m_currentTutorialInstance)
        {
            Debug.LogError(
                "HomeTutorialManager: StartHomeTutorial(): No 'TutorialInstanceBehaviour' found in children");
            return;
        }

        m_currentTutorialInstance.StartTutorial();

        // The user is moved only after the tutorial has started.
        UserManager.SetUserHMDPositionToSpecificPosition(m_startTutoAnchor.position);
    }

    /// <summary>
    /// Reload the interactivities of the home screen to remove scenario past interaction or badges.
    /// </summary>
    public void ReloadHomeInteractivities()
    {
        GlobalManager.Instance.InteractivityManager.ReloadSceneInteractivities(SceneManager.GetActiveScene());
    }

    /// <summary>
    /// Restart the home tutorial, good for the external script if the user fails the Didacticiel.
    /// </summary>
    public void RestartHomeTutorial()
    {
        // A fresh instance is made first so the restart does not carry over state from the failed
        // run.
        ReinstantiateHomeTutorial();
        StartHomeTutorial();
    }

    /// <summary>
    /// Destroy the current instance of the tutorial and recreate a new one.
    /// Needed if the tutorial is restarted and want a fresh tutorial instance.
    /// </summary>
    private void ReinstantiateHomeTutorial()
    {
        if (m_currentTutorialInstance)
            Destroy(m_currentTutorialInstance.gameObject);

        // The prefab must have TutorialInstanceBehaviour on its root, or this is null.
        m_currentTutorialInstance = Instantiate(m_tutorialPrefab, transform).GetComponent<TutorialInstanceBehaviour>();
    }

    /// <summary>
    /// Reinstantiate the current tutorial and teleport the user to the quit anchor, good for external script to teleport the user.
    /// </summary>
    public void QuitHomeTutorial()
    {
        ReinstantiateHomeTutorial();
        // The scenario is cleared before the user leaves, so nothing from the tutorial stays
        // active.
        GlobalManager.Instance.InteractivityManager.ClearScenario();
        UserManager.SetUserHMDPositionToSpecificPosition(m_quitTutoAnchor.position);
    }

    public void SetUICommandsInformationTuto()
    {
        // Once confirmed, this panel is not shown again for the life of the manager.
        if (m_isUiInteractionUnderstood)
            return;

        // The menu is locked first, then its text and confirm action are replaced.
        m_tutorialMenu.Lock();
        m_tutorialMenu.ChangeInformationTutorialDescription(m_uiCommandDescription);
        m_tutorialMenu.SetConfirmationButtonAction(uiCommandConfirmationButton);
    }

    public void SetMaquetteInteractionsTuto()
    {
        if (m_isMaquetteInteractionUnderstood)
            return;

        m_tutorialMenu.Lock();
        m_tutorialMenu.ChangeInformationTutorialDescription(m_maquetteInteractionDescription);
        m_tutorialMenu.SetConfirmationButtonAction(maquetteInteractionConfirmationButton);
    }

    public void CreateNoScenarioWarningNotificationOnExitingCheckpoint()
    {
        // Warns only when no scenario was chosen before leaving the checkpoint.
        if (GlobalManager.Instance.InteractivityManager.currentScenario == null)
        {
            // The notification is skipped when no NotificationManager exists.
            NotificationManager.Get()?.CreatePermanentNotification(
                "Attention vous n'avez pas lancé de scénario. Allez au point de repère précédent et cliquez sur le bouton 'Commencer'.");
        }
    }

    public void UiInteractionIsUnderstood()
    {
        m_isUiInteractionUnderstood = true;
    }

    public void MaquetteInteractionUnderstood()
    {
        m_isMaquetteInteractionUnderstood = true;
    }
}
