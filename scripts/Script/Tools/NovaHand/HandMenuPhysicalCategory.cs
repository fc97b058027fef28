/*
 * Shows on a hand-menu category icon the texture of the sub-button whose HandMenuPhysicalMove mode
 * equals the move manager's PhysicalMode. SetImageAtStart writes m_iconBlock once, and
 * SetCurrentImage updates the category button's icon block each time OnPhysicalModeChange fires.
 * The manager is cached in Awake so the same instance is subscribed in Start and unsubscribed in
 * OnDestroy.
 */
using Nova;
using Script.General.Managers;
using Script.UserMovement;
using UnityEngine;
using VS.Interaction;

namespace Script.Tools.NovaHand
{
    public class HandMenuPhysicalCategory : HandMenuImage
    {
        #region Private Fields

        private MoveManager m_moveManager;

        #endregion
        
        #region Private Methods

        private void Awake()
        {
            m_moveManager = GlobalManager.Instance.MovementsManager;
        }

        private void Start()
        {
            m_moveManager.OnPhysicalModeChange += SetCurrentImage;
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Uses only the first matching sub-button and leaves the icon unchanged when none matches.
        /// A missing texture is logged yet still set.
        /// </summary>
        public override void SetImageAtStart(VSHand hand)
        {
            base.SetImageAtStart(hand);
            
            // m_handMenuButtonWithSubButtons must be assigned here; SetCurrentImage instead
            // returns early when it is null.
            foreach (var currentSubButton in m_handMenuButtonWithSubButtons.GetSubButtons())
            {
                var currentHandMenuDisplay = currentSubButton.GetComponent<HandMenuPhysicalMove>();

                if (currentHandMenuDisplay && m_moveManager.PhysicalMode == currentHandMenuDisplay.GetPhysicalMode())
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
        /// Handler for OnPhysicalModeChange; it updates the category button's icon block rather
        /// than m_iconBlock.
        /// </summary>
        private void SetCurrentImage()
        {
            if (m_handMenuButtonWithSubButtons != null)
            {
                foreach (var currentSubButton in m_handMenuButtonWithSubButtons.GetSubButtons())
                {
                    var currentHandMenuDisplay = currentSubButton.GetComponent<HandMenuPhysicalMove>();

                    if (currentHandMenuDisplay && currentHandMenuDisplay.GetPhysicalMode() == m_moveManager.PhysicalMode)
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
        /// A plain C# event keeps a delegate to this object, so the handler is removed when the
        /// object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            m_moveManager.OnPhysicalModeChange -= SetCurrentImage;
        }

        #endregion
    }
}
