/*
 * Holds one visibility choice: SetDisplayMode makes it UserManager's current visibility, and
 * GetVisibility lets toolbar code match buttons to the current setting. The manager is looked up
 * in Start, so SetDisplayMode relies on Start having run.
 */
using Script.General.Managers;
using UnityEngine;

namespace Script.Tools.NovaHand
{
    public class HandMenuDisplay : MonoBehaviour
    {
        [SerializeField] private UserManager.Visibility m_visibility;
        private UserManager m_userManager;

        public void Start()
        {
            m_userManager = GlobalManager.Instance.UserManager;
        }

        public void SetDisplayMode()
        {
            m_userManager.CurrentVisibility = m_visibility;
        }

        public UserManager.Visibility GetVisibility()
        {
            return m_visibility;
        }
    }
}
