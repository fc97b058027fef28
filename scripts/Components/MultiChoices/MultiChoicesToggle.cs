/*
 * Drives the multi-selection controls. The toggle shows or hides the check-box and burger objects
 * and raises OnValueChanged. The select-all and unselect-all buttons swap which of them is visible
 * and raise OnSelectionChanged with true or false.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Components.MultiChoices
{
    public class MultiChoicesToggle : MonoBehaviour
    {
        [SerializeField] private Toggle m_toggleButton;
        [SerializeField] private Button m_toggleHandleButton;
        [SerializeField] private Button m_selectAllButton;
        [SerializeField] private Button m_unselectAllButton;
        [SerializeField] private GameObject m_checkBoxes;
        [SerializeField] private GameObject m_burger;

        public UnityEvent<bool> OnValueChanged;
        public UnityEvent<bool> OnSelectionChanged;

        public bool IsActive => m_toggleButton.isOn;

        private void OnEnable()
        {
            m_selectAllButton.gameObject.SetActive(true);
            m_unselectAllButton.gameObject.SetActive(false);
            m_toggleButton.onValueChanged.AddListener(OnToggleChange);
            // Setting the toggle to off after subscribing runs OnToggleChange(false) if it was on,
            // which hides the check boxes and notifies listeners; if it was already off, no event
            // fires.
            m_toggleButton.isOn = false;
        }

        private void OnDisable()
        {
            m_toggleButton.onValueChanged.RemoveListener(OnToggleChange);
        }

        private void OnToggleChange(bool value)
        {
            m_checkBoxes.SetActive(value);
            m_burger.SetActive(value);
            OnValueChanged?.Invoke(value);
        }


        /// <summary>
        /// Only one of the two buttons is visible at a time; OnEnable starts with select-all shown.
        /// </summary>
        public void SelectAll()
        {
            m_selectAllButton.gameObject.SetActive(false);
            m_unselectAllButton.gameObject.SetActive(true);
            OnSelectionChanged?.Invoke(true);
        }

        public void UnselectAll()
        {
            m_selectAllButton.gameObject.SetActive(true);
            m_unselectAllButton.gameObject.SetActive(false);
            OnSelectionChanged?.Invoke(false);
        }
    }
}
