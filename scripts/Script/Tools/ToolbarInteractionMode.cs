/*
 * Keeps a toolbar group icon in step with UserManager's interaction mode. The three public setters
 * only write the mode; the redraw happens in OnInteractionModeChange. The manager's change event
 * calls that method, and Start also calls it once so the icon matches before any change. It copies
 * the current mode's option sprite and that image's offsets, so the group icon takes the option's
 * look and place. The listener is removed in OnDestroy.
 */
using Script.General.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Script.Tools
{
    public class ToolbarInteractionMode : MonoBehaviour
    {
        [SerializeField] private Image m_groupImg;
        [SerializeField] private Image m_normalImg;
        [SerializeField] private Image m_hoverImg;
        [SerializeField] private Image m_fastEditImg;
        
        private UserManager m_userManager;

        private void Start()
        {
            m_userManager = GlobalManager.Instance.UserManager;
            
            m_userManager.OnInteractionModeChanged.AddListener(OnInteractionModeChange);
            OnInteractionModeChange();
        }
        
        public void SetModel3dInteractionToNormal()
        {
            m_userManager.CurrentInteractionMode = UserManager.InteractionMode.Normal;
        }
        
        public void SetModel3dInteractionToHover()
        {
            m_userManager.CurrentInteractionMode = UserManager.InteractionMode.Hover;
        }

        public void SetModel3dInteractionToFastEditing()
        {
            m_userManager.CurrentInteractionMode = UserManager.InteractionMode.Manipulation;
        }
        
        private void OnInteractionModeChange()
        {
            var interactionMode = m_userManager.CurrentInteractionMode;

            RectTransform imgRect;

            switch (interactionMode)
            {
                case UserManager.InteractionMode.Normal:
                    m_groupImg.sprite = m_normalImg.sprite;
                    imgRect = m_normalImg.rectTransform;
                    break;
                case UserManager.InteractionMode.Hover:
                    m_groupImg.sprite = m_hoverImg.sprite;
                    imgRect = m_hoverImg.rectTransform;
                    break;
                // Any mode other than Normal and Hover, Manipulation included, shows the fast-edit
                // image.
                default:
                    m_groupImg.sprite = m_fastEditImg.sprite;
                    imgRect = m_fastEditImg.rectTransform;
                    break;
            }
            
            // Copying both offsets gives the group image the same edge distances from its anchors
            // as the chosen option image.
            m_groupImg.rectTransform.offsetMin = imgRect.offsetMin;
            m_groupImg.rectTransform.offsetMax = imgRect.offsetMax;
        }

        private void OnDestroy()
        {
            m_userManager.OnInteractionModeChanged.RemoveListener(OnInteractionModeChange);
        }
    }
}
