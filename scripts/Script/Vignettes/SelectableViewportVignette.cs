/*
 * Base vignette with a two-button checkbox: the select button shows while unselected, the deselect
 * button while selected, and IsSelected is read from the select button's active state.
 */
using Script.AbstractClasses;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Vignettes
{
    public abstract class SelectableViewportVignette : ViewportVignettes, IMultipleSelectable
    {
        [SerializeField] protected VRButton m_selectBtn;
        [SerializeField] protected VRButton m_deselectBtn;
        
        // OPTIONS.
        public bool IsSelected => m_selectBtn.gameObject.activeInHierarchy == false;

        /// <summary>
        /// Showing or hiding always hides the deselect button, so each call resets to the
        /// unselected look; with checkboxes hidden IsSelected reports true.
        /// </summary>
        public void DisplayCheckBox(bool value)
        {
            m_selectBtn.gameObject.SetActive(value);
            m_selectBtn.interactable = value;
            m_deselectBtn.gameObject.SetActive(false);
            m_deselectBtn.interactable = value;
        }
        
        /// <summary>
        /// Swaps which of the two buttons is active; interactable states are left as
        /// DisplayCheckBox set them.
        /// </summary>
        public virtual void SelectCheckBox(bool value)
        {
            m_selectBtn.gameObject.SetActive(!value);
            m_deselectBtn.gameObject.SetActive(value);
        }
        
        public abstract bool EyeIconStatusIsDisplayed();
        public abstract void ForceToggleTargetVisibility(bool b);
    }
}
