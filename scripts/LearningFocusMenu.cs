/*
 * Shows one learning pack: its title, one UI entry per step under the learning flow, and an edit
 * badge and add-step button that depend on the pack's access mode. LearningMenu activates this
 * menu and calls FocusOn. Back destroys the generated entries and returns to the main menu, so
 * each FocusOn starts from an empty list. Selecting a step hides this menu and opens that step in
 * the StepEditionMenu found on the miniature object.
 */
using TMPro;
using UnityEngine;
using VS.Util;
using Script.Util;
using Script.Learning.Data;
using UnityEngine.UI;
using Script.Learning;
using Script.Licensing.Cryptlex;


public class LearningFocusMenu : MonoBehaviour
{

    [SerializeField] GameObject m_stepPrefab;
    [SerializeField] GameObject m_stepTransition;
    [SerializeField] LearningMenu m_mainMenu;
    [SerializeField] GameObject m_stepEditionMenu;
    [SerializeField] GameObject m_miniature;
    [SerializeField] Transform m_learningFlow;
    [SerializeField] Transform m_backlog;
    [SerializeField] TextMeshProUGUI m_title;
    private LearningPack m_learning;

    [SerializeField] private Button m_addStepButton;
    [SerializeField] private Image m_editableGameObjectImage;
    [SerializeField]
    private Color m_editableColor = Color.green;
    [SerializeField]
    private Color m_readOnlyColor = new(1f, 0.46f, 0.008f);
    [SerializeField] private Sprite m_editableSprite;
    [SerializeField] private Sprite m_readOnlySprite;

    public void FocusOn(LearningPack learning)
    {
        m_learning = learning;

        m_title.SetText(learning.Name);

        foreach (var step in m_learning.Steps)
        {
            LoadStep(step);
        }

        ChangeUiDependingOnAccessRights();
    }

    public GameObject CreateNewStepUI()
    {
        return Instantiate(m_stepPrefab, m_learningFlow);
    }

    public void OnSelection(LearningStep step)
    {
        gameObject.SetActive(false);
        m_stepEditionMenu.gameObject.SetActive(true);
        Debug.Log(m_miniature);
        Debug.Log(m_miniature.GetComponent<StepEditionMenu>());
        Debug.Log(step);
        // The StepEditionMenu is taken from m_miniature, while m_stepEditionMenu is only
        // activated.
        m_miniature.GetComponent<StepEditionMenu>().Open(step);
    }

    public void LoadStep(LearningStep step)
    {
        var go = CreateNewStepUI();
        go.name = step.Name;
        // The prefab's components receive the step and this menu together as one tuple through a
        // ParameterStep message.
        go.SendMessage("ParameterStep", (step, this));
    }

    public void CreateNewStep()
    {
        // Only ReadAndWrite mode may add steps; any other mode shows a three-second notification
        // and leaves the pack unchanged.
        if (m_learning.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite)
        {
            Debug.Log("[DEBUG VRL] ReadAndWrite Access denied :: Creating new step");
            NotificationManager
                .Get()
                .CreateTemporaryNotification("Vous ne pouvez pas faire cette action car vous n'avez pas accès en écriture au Learning concerné.", 3f);
            return;
        }

        var newStep = m_learning.CreateStep(0);
        LoadStep(newStep);
        // The creation metric is counted only after the step exists and its entry is shown.
        LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.VrlCreate);
    }

    public void CreateTemporaryStepInBacklog()
    {
        Instantiate(m_stepPrefab, m_backlog);
    }

    public void Back()
    {
        // Clearing the entries first keeps the next FocusOn from adding a second copy of every
        // step.
        Clean();

        gameObject.SetActive(false);
        m_mainMenu.gameObject.SetActive(true);
    }

    private void Clean()
    {
        foreach (Transform v in m_learningFlow)
            GameObjectUtil.Destroy(v.gameObject);

        foreach (Transform v in m_backlog)
            GameObjectUtil.Destroy(v.gameObject);
    }

    public void DeleteStep(LearningStep step)
    {
        m_learning.DestroyStep(step);
    }

    private void ChangeUiDependingOnAccessRights()
    {
        if (m_learning.OpeningMode == LearningManager.LearningAccessMode.ReadAndWrite)
        {
            m_editableGameObjectImage.sprite = m_editableSprite;
            m_editableGameObjectImage.color = m_editableColor;
            m_addStepButton.gameObject.SetActive(true);
                
        }
        else
        {
            m_editableGameObjectImage.sprite = m_readOnlySprite;
            m_editableGameObjectImage.color = m_readOnlyColor;
            m_addStepButton.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        // The miniature is destroyed along with this menu if it still exists.
        if (m_miniature)
            Destroy(m_miniature);
    }
}
