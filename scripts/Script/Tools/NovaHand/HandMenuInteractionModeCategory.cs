/*
 * Keeps a hand-menu category icon in sync with the user manager's current interaction mode by
 * showing the texture of the sub-button whose HandMenuInteractionMode matches. SetImageAtStart
 * sets m_iconBlock once, and SetCurrentImage updates the category button's icon block on each
 * interaction-mode change. The manager is cached in Awake, subscribed in Start and unsubscribed in
 * OnDestroy.
 */
using Nova;
using Script.General.Managers;
using UnityEngine;
using VS.Interaction;

namespace Script.Tools.NovaHand
{
    public class HandMenuInteractionModeCategory : HandMenuImage
    {
        #region Private Fields

        private UserManager m_userManager;

        #endregion

        #region Private Methods

        private void Awake()
        {
            m_userManager = GlobalManager.Instance.UserManager;
        }

        private void Start()
        {
            m_userManager.OnInteractionModeChanged.AddListener(SetCurrentImage);
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Stops at the first sub-button whose mode matches; with no match, the icon is left
        /// unchanged. A null texture is logged and still applied.
        /// </summary>
        public override void SetImageAtStart(VSHand hand)
        {
            base.SetImageAtStart(hand);

            // Needs m_handMenuButtonWithSubButtons assigned, while SetCurrentImage checks it for
            // null.
            foreach (var currentSubButton in m_handMenuButtonWithSubButtons.GetSubButtons())
            {
                var currentHandMenuInteractionMode = currentSubButton.GetComponent<HandMenuInteractionMode>();

                if (currentHandMenuInteractionMode && m_userManager.CurrentInteractionMode == currentHandMenuInteractionMode.GetInteractionMode())
                {
                    var newTexture = currentSubButton.GetComponent<HandMenuButton>().GetIconBlock().Texture;
                
                    if (!newTexture)
                    {
                        Debug.LogError("[HandMenu] No texture found on go " + currentSubButton.name);
                    }
                
                    m_iconBlock.SetImage(newTexture);

                    break;
                }
            }
        }

        /// <summary>
        /// Runs on OnInteractionModeChanged and sets the category button's icon block, not
        /// m_iconBlock.
        /// </summary>
        private void SetCurrentImage()
        {
            if (m_handMenuButtonWithSubButtons != null)
            {
                foreach (var currentSubButton in m_handMenuButtonWithSubButtons.GetSubButtons())
                {
                    var currentHandMenuInteractionMode = currentSubButton.GetComponent<HandMenuInteractionMode>();

                    // Sub-buttons without a HandMenuInteractionMode are skipped.
                    if (currentHandMenuInteractionMode && currentHandMenuInteractionMode.GetInteractionMode() == m_userManager.CurrentInteractionMode)
                    {
                        var newTexture = currentSubButton.GetComponent<HandMenuButton>().GetIconBlock().Texture;

                        if (!newTexture)
                        {
                            Debug.LogError("[HandMenu] No texture found on go " + currentSubButton.name);
                        }

                        m_handMenuButtonWithSubButtons.GetIconBlock().SetImage(newTexture);
                        
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Detaches the handler from the manager cached in Awake so that later mode changes do not
        /// reach this destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            m_userManager.OnInteractionModeChanged.RemoveListener(SetCurrentImage);
        }

        #endregion
    }
}
