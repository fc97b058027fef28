/*
 * Swaps which button of each lock/unlock pair and each expand/shrink pair is visible, and closes
 * the window by destroying a configured object. These methods only change button visibility, and
 * nothing here locks, resizes or moves anything.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Script.IHM
{
    public class RedesignedIHMVR : MonoBehaviour
    {
        [SerializeField] private VRButton m_lockButton;
        [SerializeField] private VRButton m_unlockButton;
        [SerializeField] private VRButton m_expandButton;
        [SerializeField] private VRButton m_shrinkButton;

        /// <summary>
        /// Destroyed by CloseWindow, together with all of its children, including this object if it
        /// lies beneath it.
        /// </summary>
        [SerializeField] private GameObject m_mainGameObject;
        public void ShrinkWindow()
        {
            m_shrinkButton.gameObject.SetActive(false);
            m_expandButton.gameObject.SetActive(true);
        }

        public void ExpandWindow()
        {
            m_expandButton.gameObject.SetActive(false);
            m_shrinkButton.gameObject.SetActive(true);
        }

        public void LockWindow()
        {
            m_lockButton.gameObject.SetActive(false);
            m_unlockButton.gameObject.SetActive(true);
        }
        public void UnlockWindow()
        {
            m_unlockButton.gameObject.SetActive(false);
            m_lockButton.gameObject.SetActive(true);
        }
        
        public void CloseWindow()
        {
            Destroy(m_mainGameObject);
        }
    }
}
