/*
 * Holds a VR button and a TextMeshPro title label assigned in the inspector and exposes both
 * read-only for other code to wire and fill.
 */
using Script.General.Managers;
using Script.Interaction.InteractiveSystem.Scenario;
using TMPro;
using UnityEngine;

namespace Script.Interaction.InteractiveSystem.Scenario
{
    public class ScenarioUiBehaviour : MonoBehaviour
    {
        [SerializeField] 
        VRButton m_button;
        [SerializeField]
        TextMeshProUGUI m_nameText;

        public VRButton VrButton => m_button;
        public TextMeshProUGUI Title => m_nameText;
    }
}
