/*
 * Toggles the 3D models' visibility through the display manager and colours the icon background to
 * match. The colour is set once in Start and again on every OnModelsVisibilityChanged event.
 */
using Nova;
using Script.General.Managers;
using UnityEngine;

namespace Script.Tools.NovaHand
{
    public class HandMenuModelVisibility : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField]
        private UIBlock2D m_iconBlock;
        [SerializeField]
        private Color m_visibleColor;
        [SerializeField]
        private Color m_invisibleColor;
        
        #endregion

        #region Private Fields

        private DisplayManager m_displayManager;

        #endregion
        
        #region Private Methods

        private void Start()
        {
            m_displayManager = GlobalManager.Instance.DisplayManager;
            m_displayManager.OnModelsVisibilityChanged.AddListener(SetModelsVisibility);
            
            SetIconBackgroundColor();
        }

        /// <summary>
        /// false gives m_invisibleColor and true gives m_visibleColor; the else-if covers only the
        /// true case.
        /// </summary>
        private void SetIconBackgroundColor()
        {
            if (!m_displayManager.ModelsVisibility)
            {
                m_iconBlock.Color = m_invisibleColor;
            }
            else if (m_displayManager.ModelsVisibility)
            {
                m_iconBlock.Color = m_visibleColor;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Flips the current state; the icon is recoloured through the change listener, not here.
        /// </summary>
        public void ChangeModelsVisibility()
        {
            m_displayManager.Set3dVisibility(!m_displayManager.ModelsVisibility);
        }

        private void SetModelsVisibility()
        {
            SetIconBackgroundColor();
        }

        #endregion
    }
}
