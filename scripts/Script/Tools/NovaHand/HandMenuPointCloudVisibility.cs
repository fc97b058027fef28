/*
 * Toggles point cloud visibility through the display manager and shows the state as the icon's
 * background colour. That colour is applied in Start and again whenever OnPointCloudChanged fires.
 */
using Nova;
using Script.General.Managers;
using UnityEngine;

namespace Script.Tools.NovaHand
{
    public class HandMenuPointCloudVisibility : MonoBehaviour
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
            m_displayManager.OnPointCloudChanged.AddListener(SetPointCloudVisibility);
            
            SetIconBackgroundColor();
        }
        
        /// <summary>
        /// A hidden point cloud gives m_invisibleColor, a visible one m_visibleColor; the else-if
        /// only ever sees the true case.
        /// </summary>
        private void SetIconBackgroundColor()
        {
            if (!m_displayManager.PointCloudVisibility)
            {
                m_iconBlock.Color = m_invisibleColor;
            }
            else if (m_displayManager.PointCloudVisibility)
            {
                m_iconBlock.Color = m_visibleColor;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Requests the opposite of the current state; the icon changes only when the change
        /// listener runs.
        /// </summary>
        public void ChangePointCloudVisibility()
        {
            m_displayManager.SetPointCloudVisibility(!m_displayManager.PointCloudVisibility);
        }

        private void SetPointCloudVisibility()
        {
            SetIconBackgroundColor();
        }

        #endregion
    }
}
