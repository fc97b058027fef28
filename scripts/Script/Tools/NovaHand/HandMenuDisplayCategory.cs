/*
 * Keeps a hand-menu category icon showing the sub-button whose HandMenuDisplay visibility equals
 * the user manager's current visibility. SetImageAtStart does this once on m_iconBlock, and
 * SetCurrentImage repeats it on the category button's own icon block whenever the
 * visibility-changed event fires. Awake caches the user manager so that Start subscribes to it and
 * OnDestroy unsubscribes from the same instance.
 */
using Nova;
using Script.General.Managers;
using UnityEngine;
using VS.Interaction;

namespace Script.Tools.NovaHand
{
    public class HandMenuDisplayCategory : HandMenuImage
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
            m_userManager.OnVisibilityChanged.AddListener(SetCurrentImage);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the first matching sub-button is used; if none matches, the icon stays as it was. A
        /// missing texture is logged but still passed to SetImage.
        /// </summary>
        public override void SetImageAtStart(VSHand hand)
        {
            base.SetImageAtStart(hand);
        
            // Requires m_handMenuButtonWithSubButtons to be assigned, whereas SetCurrentImage
            // skips when it is null.
            foreach (var currentSubButton in m_handMenuButtonWithSubButtons.GetSubButtons())
            {
                var currentHandMenuDisplay = currentSubButton.GetComponent<HandMenuDisplay>();

                if (currentHandMenuDisplay && m_userManager.CurrentVisibility == currentHandMenuDisplay.GetVisibility())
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
        /// Event handler. It writes to the category button's icon block rather than m_iconBlock,
        /// and does nothing when no button is assigned or no sub-button matches.
        /// </summary>
        private void SetCurrentImage()
        {
            if (m_handMenuButtonWithSubButtons != null)
            {
                foreach (var currentSubButton in m_handMenuButtonWithSubButtons.GetSubButtons())
                {
                    var currentHandMenuDisplay = currentSubButton.GetComponent<HandMenuDisplay>();

                    if (currentHandMenuDisplay && currentHandMenuDisplay.GetVisibility() == m_userManager.CurrentVisibility)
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
        /// Unsubscribes from the manager cached in Awake, so the event no longer calls a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            m_userManager.OnVisibilityChanged.RemoveListener(SetCurrentImage);
        }

        #endregion
    }
}
