/*
 * A desktop toolbar sub-button that knows its parent. The parent registers itself through
 * SetParentButton while laying out its children, and OnClick uses it to play the parent's close
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools
{
    public class ToolbarDesktopButton : Button
    {
        [SerializeField] private Image m_image;
        private ToolbarDesktopButtonWithSubButtons m_toolbarDesktopButtonWithSubButtons;
        
        public void OnClick()
        {
            if (m_toolbarDesktopButtonWithSubButtons)
            {
                m_toolbarDesktopButtonWithSubButtons.CloseMenuWithAnimation();
            }
        }

        public void SetParentButton(ToolbarDesktopButtonWithSubButtons parent)
        {
            m_toolbarDesktopButtonWithSubButtons = parent;
        }

        public Sprite GetSprite()
        {
            return m_image.sprite;
        }
    }
}
