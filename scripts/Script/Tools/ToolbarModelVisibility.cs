/*
 * Updates a toolbar button's icon when UserManager's visibility changes. It finds the first
 * sub-button whose HandMenuDisplay holds the current visibility and shows that sub-button's sprite
 * on the parent. The manager is fetched in Awake and the listener added in Start, so the icon only
 * changes on a change event; the listener is removed in OnDestroy.
 */
using Script.General.Managers;
using Script.Tools.NovaHand;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools
{
    public class ToolbarModelVisibility : MonoBehaviour
    {
        private UserManager m_userManager;
        [SerializeField] protected Image m_image;
        [SerializeField] protected ToolbarDesktopButtonWithSubButtons m_toolbarDesktopButtonWithSubButtons;

        private void Awake()
        {
            m_userManager = GlobalManager.Instance.UserManager;
        }

        private void Start()
        {
            m_userManager.OnVisibilityChanged.AddListener(SetCurrentImage);
        }
        
        private void SetCurrentImage()
        {
            if (m_toolbarDesktopButtonWithSubButtons != null)
            {
                foreach (var subButton in m_toolbarDesktopButtonWithSubButtons.GetSubButtons())
                {
                    // Each sub-button needs HandMenuDisplay and ToolbarDesktopButton components;
                    // if none matches, the icon is left as it was.
                    if (subButton.GetComponent<HandMenuDisplay>().GetVisibility() == m_userManager.CurrentVisibility)
                    {
                        var toolbarButton = subButton.GetComponent<ToolbarDesktopButton>();
                        m_toolbarDesktopButtonWithSubButtons.SetImage(toolbarButton.GetSprite());
                        break;
                    }
                }
            }
        }

        private void OnDestroy()
        {
            m_userManager.OnVisibilityChanged.RemoveListener(SetCurrentImage);
        }
    }
}
