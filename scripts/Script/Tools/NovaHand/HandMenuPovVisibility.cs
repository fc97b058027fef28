/*
 * Toggles the visibility of points of view through the display manager and colours the icon
 * background by PanoramicVisibility. The colour is set in Start and refreshed on every
 * OnPanoVisibilityChanged event.
 */
using Nova;
using Script.General.Managers;
using UnityEngine;

namespace Script.Tools.NovaHand
{
    public class HandMenuPovVisibility : MonoBehaviour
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
            m_displayManager.OnPanoVisibilityChanged.AddListener(SetStationVisibility);
            
            SetIconBackgroundColor();
        }
        
        /// <summary>
        /// false selects m_invisibleColor and true selects m_visibleColor; the else-if simply
        /// handles the true case.
        /// </summary>
        private void SetIconBackgroundColor()
        {
            if (!m_displayManager.PanoramicVisibility)
            {
                m_iconBlock.Color = m_invisibleColor;
            }
            else if (m_displayManager.PanoramicVisibility)
            {
                m_iconBlock.Color = m_visibleColor;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Inverts PanoramicVisibility through SetUhdVisibility; the icon updates through the
        /// listener, not directly here.
        /// </summary>
        public void ChangeStationVisibility()
        {
            m_displayManager.SetUhdVisibility(!m_displayManager.PanoramicVisibility);
        }

        private void SetStationVisibility()
        {
            SetIconBackgroundColor();
        }

        #endregion
    }
}
