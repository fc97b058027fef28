/*
 * Lets a hand-menu button pick a navigation mode. SetNavigationMode stores the mode in the
 * configuration for the hand that owns the button, and copies the button's icon onto its parent
 * button with sub-buttons, if one is set.
 */
using Script.General.Managers;
using UnityEngine;

namespace Script.Tools
{
    public class HandMenuMovement : MonoBehaviour
    {
        [SerializeField] private HandMenuButton m_handMenuButton;
        [SerializeField] private Script.UserMovement.MoveManager.MovementMode m_navigationMode = Script.UserMovement.MoveManager.MovementMode.None;
        [SerializeField] private HandMenuButtonWithSubButtons m_handMenuButtonWithSubButtons;

        public void SetNavigationMode()
        {
            // None counts as no selection, so nothing changes.
            if (m_navigationMode != Script.UserMovement.MoveManager.MovementMode.None)
            {
                SetParentImage();
                
                // Any hand other than the left writes the right-hand setting.
                if (m_handMenuButton.GetHand().handType == Valve.VR.SteamVR_Input_Sources.LeftHand)
                {
                    GlobalManager.Instance.ConfigManager.NavigationMode = m_navigationMode;
                }
                else
                {
                    GlobalManager.Instance.ConfigManager.NavigationModeRightHand = m_navigationMode;
                }
            }
        }

        public void SetParentImage()
        {
            if (m_handMenuButtonWithSubButtons != null)
            {
                m_handMenuButtonWithSubButtons.GetIconBlock().SetImage(m_handMenuButton.GetIconBlock().Texture);
            }
        }
    }
}
