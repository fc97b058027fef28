/*
 * Relays the toggle's events to every IMultipleSelectable under the vignettes holder, showing or
 * hiding their check boxes and selecting or clearing them all, and opens or closes the actions
 * window. Children are looked up again on each event, so vignettes added later are included.
 */
using System.Collections.Generic;
using System.Linq;
using Script.AbstractClasses;
using UnityEngine;
using UnityEngine.Events;

namespace Components.MultiChoices
{
    public class MultiChoicesBehaviour : MonoBehaviour
    {
        [SerializeField] private MultiChoicesToggle m_multipleSelection;
        [SerializeField] private MultiChoicesWindowBehaviour m_multipleChoicesWindow;
        [SerializeField] private Transform m_vignettesHolder;

        public bool isMultipleSelectionActive => m_multipleSelection.IsActive;
        /// <summary>
        /// Rebuilt on each read by searching the holder's children; returns an empty list when
        /// nothing is selected.
        /// </summary>
        public List<IMultipleSelectable> SelectedOptions => m_vignettesHolder.GetComponentsInChildren<IMultipleSelectable>()
            .Where(x => x.IsSelected).ToList();

        private void OnEnable()
        {
            m_multipleSelection.OnValueChanged.AddListener(OnToggleChange);
            m_multipleSelection.OnSelectionChanged.AddListener(OnSelectionChanged);

            // When enabled with the toggle off, check boxes are hidden to match it; when the
            // toggle is on they are left as they are.
            if (!isMultipleSelectionActive)
            {
                var multiChoicesElements = m_vignettesHolder.GetComponentsInChildren<IMultipleSelectable>();
                foreach (var element in multiChoicesElements)
                {
                    element.DisplayCheckBox(false);
                }
            }
        }

        private void OnDisable()
        {
            m_multipleSelection.OnValueChanged.RemoveListener(OnToggleChange);
            m_multipleSelection.OnSelectionChanged.RemoveListener(OnSelectionChanged);
        }

        private void OnToggleChange(bool value)
        {
            var multiChoicesElements = m_vignettesHolder.GetComponentsInChildren<IMultipleSelectable>();
            foreach (var element in multiChoicesElements)
            {
                element.DisplayCheckBox(value);
            }
        }
        private void OnSelectionChanged(bool value)
        {
            var multiChoicesElements = m_vignettesHolder.GetComponentsInChildren<IMultipleSelectable>();
            foreach (var element in multiChoicesElements)
            {
                element.SelectCheckBox(value);
            }
        }

        /// <summary>
        /// Shows the window and rebuilds its buttons from the choices; a choice with a null Action
        /// gets a hidden, non-interactable button.
        /// </summary>
        public void OpenWindow(List<ContextualAction> choices)
        {
            m_multipleChoicesWindow.gameObject.SetActive(true);
            m_multipleChoicesWindow.SetDialogBox(choices);
        }

        public void CloseWindow()
        {
            m_multipleChoicesWindow.gameObject.SetActive(false);
        }
    }
}
