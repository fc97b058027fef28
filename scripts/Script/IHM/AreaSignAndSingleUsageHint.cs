/*
 * Shows or hides a world-space sign from the player's distance and side, and pairs it with an
 * optional one-time hint object that follows the sign until SetUsedHint consumes it.
 * m_distanceToPlayer, m_distanceToHide and m_angle are inherited fields, and m_isPlayerClose is
 * set just before HideSign so that HideSign can tell a side hide from a distance hide.
 */
using VS.Util;
using UnityEngine;

namespace Script.IHM
{
    public class AreaSignAndSingleUsageHint : World3DSignBehaviour
    {
        [SerializeField] private GameObject m_singleUsageHint;
        [SerializeField] private bool m_wasUsed;
        /// <summary>
        /// True while the player is within hide distance but on the hidden side; HideSign then
        /// leaves the hint as it is.
        /// </summary>
        private bool m_isPlayerClose;
        
        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        protected override void DisplaySignDependingOnPlayerPosition(Vector3 playerPosition, Vector3 thisTrPosition)
        {
            // Dot of the sign's forward axis with the unit direction to the player: 1 when the
            // player lies straight along forward, -1 straight behind. For example, with m_angle at
            // 0 any player on the back half hides the sign.
            float playerIsInFrontOfCanvasOrNot =
                Vector3.Dot(transform.forward, (playerPosition - thisTrPosition).normalized);
            
            // Hide
            if (m_distanceToPlayer > m_distanceToHide)
            {
                m_isPlayerClose = false;
                HideSign();
                return;
            }

            // Player is in front of the area, the 3D sign is inside of it, should not be shown.
            if (playerIsInFrontOfCanvasOrNot < m_angle)
            {
                m_isPlayerClose = true;
                HideSign();
                return;
            }

            ShowSign();
        }

        protected override void HideSign()
        {
            base.HideSign();

            if (m_isPlayerClose)
            {
                return;
            }
            
            if (m_singleUsageHint && !m_wasUsed)
            {
                m_singleUsageHint.SetActive(false);
            }
        }

        protected override void ShowSign()
        {
            base.ShowSign();

            if (m_wasUsed || !m_singleUsageHint)
            {
                return;
            }

            m_singleUsageHint.SetActive(true);
            // Reset so that a later distance hide also hides the hint.
            m_isPlayerClose = false;
        }

        public void SetUsedHint()
        {
            if (!m_singleUsageHint)
            {
                return;
            }
            
            // Once used, the hint object is destroyed, and m_wasUsed stops ShowSign and HideSign
            // from touching it again.
            GameObjectUtil.Destroy(m_singleUsageHint);
            if (m_wasUsed)
            {
                return;
            }
            
            m_wasUsed = true;
        }
    }
}
