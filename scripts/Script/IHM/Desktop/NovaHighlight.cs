/*
 * Swaps a button's normal colour between a highlight colour and the colour it had at Start, and
 * can deactivate its own GameObject when that button is clicked. Disabling or destroying this
 * component always restores the standard colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM.Desktop
{
    public class NovaHighlight : MonoBehaviour
    {
        [SerializeField] private Button m_targetedButton;

        [SerializeField] private Color m_targetHighlightColor;

        [SerializeField] private bool m_changeTargetColor = true;

        /// <summary>
        /// Captured once in Start; if ChangeColorStandard runs before Start, it writes the default
        /// Color, which is transparent black.
        /// </summary>
        private Color m_targetStandardColor;

        [SerializeField] private bool m_disableOnButtonPress;

        void Start()
        {
            if (m_targetedButton)
            {
                m_targetStandardColor = m_targetedButton.colors.normalColor;
            }

            if (m_disableOnButtonPress)
            {
                // Start runs once per component, so after DisableSelf removes this listener, a
                // later re-enable does not add it back.
                m_targetedButton?.onClick.AddListener(DisableSelf);
            }
        }

        #region UserCommands

        public void ChangeColorHighlight()
        {
            if (!m_changeTargetColor || !m_targetedButton)
            {
                return;
            }

            // ColorBlock is a struct, so the copy must be edited and assigned back for the button
            // to change.
            var tempColor = m_targetedButton.colors;
            tempColor.normalColor = m_targetHighlightColor;
            m_targetedButton.colors = tempColor;
        }

        public void ChangeColorStandard()
        {
            if (!m_changeTargetColor || !m_targetedButton)
            {
                return;
            }

            var tempColor = m_targetedButton.colors;
            tempColor.normalColor = m_targetStandardColor;
            m_targetedButton.colors = tempColor;
        }

        public void DisableTooltipUserCommands()
        {
            // Disabling the component alone leaves activeSelf true, so this also deactivates the
            // GameObject; after SetActive(false) the check skips the call.
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        private void DisableSelf()
        {
            gameObject.SetActive(false);
            m_targetedButton.onClick.RemoveListener(DisableSelf);
        }

        #endregion

        #region MonoBehaviours

        void OnDisable()
        {
            ChangeColorStandard();
            DisableTooltipUserCommands();
        }

        void OnDestroy()
        {
            ChangeColorStandard();
        }

        #endregion
    }
}
