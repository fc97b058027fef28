/*
 * Tags a hand-menu button with one interaction mode. SetDisplayMode applies that mode to the user
 * manager, and the category icon reads it through GetInteractionMode to find the active button.
 */
using Script.General.Managers;
using UnityEngine;

namespace Script.Tools.NovaHand
{
    public class HandMenuInteractionMode : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField]
        private UserManager.InteractionMode m_interactionMode;

        #endregion

        #region Private Fields

        private UserManager m_userManager;

        #endregion
        
        #region Public Methods

        public void Start()
        {
            // Fetched in Start, so SetDisplayMode must not be called before Start has run.
            m_userManager = GlobalManager.Instance.UserManager;
        }

        public void SetDisplayMode()
        {
            m_userManager.CurrentInteractionMode = m_interactionMode;
        }

        public UserManager.InteractionMode GetInteractionMode()
        {
            return m_interactionMode;
        }

        #endregion
    }
}
