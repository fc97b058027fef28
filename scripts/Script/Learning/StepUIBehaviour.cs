using Script.Learning.Data;
using TMPro;
using UnityEngine;

namespace Script.Learning
{
    /// <summary>
    /// The row of a step in LearningFocusMenu's flow (its step prefab), the twin of a pack's
    /// LearningUIBehaviour: LoadStep hands it its step and the menu, and its button opens the step.
    /// </summary>
    public class StepUIBehaviour : MonoBehaviour
    {
        private LearningStep m_step;

        [SerializeField] private LearningFocusMenu m_menu;

        [SerializeField] private TextMeshProUGUI m_label;

        public void ParameterStep((LearningStep, LearningFocusMenu) parameters)
        {
            m_step = parameters.Item1;
            m_menu = parameters.Item2;
            m_label.text = m_step.Name;
        }

        public void Focus()
        {
            m_menu?.OnSelection(m_step);
        }
    }
}
