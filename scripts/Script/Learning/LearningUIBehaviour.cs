/*
 * List entry UI: it shows a name in a label and, when focused, asks its LearningMenu to select the
 * entry at its stored index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Script.Learning
{
    public class LearningUIBehaviour : MonoBehaviour
    {
        private int index;

        [SerializeField] private LearningMenu m_menu;
        
        [SerializeField] private TextMeshProUGUI m_label;

        public void SetName(string name)
        {
            m_label.text = name;
        }

        /// <summary>
        /// Sets index and menu together from one tuple; Focus does nothing while the menu reference
        /// is null.
        /// </summary>
        public void ParameterGroup((int, LearningMenu) parameters)
        {
            index = parameters.Item1;
            m_menu = parameters.Item2;
        }

        public void Focus()
        {
            m_menu?.SelectLearning(index);
        }
    }
}
