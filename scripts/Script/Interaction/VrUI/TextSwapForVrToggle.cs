/*
 * Keeps a localized label in step with a Toggle. When the toggle's value changes, and again each
 * time this component is enabled, the label's string reference is pointed at the on or off key of
 * one table and refreshed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace Script.Interaction.VrUI
{
    [RequireComponent(typeof(VrToggle))]
    public class TextSwapForVrToggle : MonoBehaviour
    {
        [SerializeField]
        private string m_localizeTable;
        [SerializeField]
        private string m_onLocalizeString;
        [SerializeField]
        private string m_offLocalizeString;
        [SerializeField]
        private LocalizeStringEvent m_toggleLocalizedString;
        [SerializeField]
        private Toggle m_toggleBtn;

        // Start is called before the first frame update
        void Start()
        {
            m_toggleBtn.onValueChanged.AddListener(OnToggleChange);
        }

        void OnDestroy()
        {
            m_toggleBtn.onValueChanged.RemoveListener(OnToggleChange);
        }

        private void OnEnable()
        {
            // OnEnable runs before Start on the first activation, so this sets the initial label
            // before the listener exists.
            OnToggleChange(m_toggleBtn.isOn);
        }
        void OnToggleChange(bool isOn)
        {
            m_toggleLocalizedString.StringReference.SetReference(m_localizeTable, isOn ? m_onLocalizeString : m_offLocalizeString);
            m_toggleLocalizedString.StringReference.RefreshString();
        }
    }
}
