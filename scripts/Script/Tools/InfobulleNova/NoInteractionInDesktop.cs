/*
 * Disables and greys out the VR button on this object whenever the player is not in VR mode, and
 * restores its original look in VR mode. Awake caches the original colors and gradient flag and
 * subscribes to both mode-switch events. Start applies the current mode, and OnDestroy
 * unsubscribes.
 */
using Nova;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools.InfobulleNova
{
    public class NoInteractionInDesktop : MonoBehaviour
    {
        private Button m_button;
        private UIBlock2D m_uiBlock2D;
        private ColorBlock m_colorBlock;
        private Color m_normalColor;
        private Color m_blockColor;
        private bool m_gradientEnabled;
    
        void Awake()
        {
            // The component is fetched as VRButton and stored as a Button, so the object must
            // carry a VRButton.
            m_button =  GetComponent<VRButton>();
            m_uiBlock2D = GetComponent<UIBlock2D>();
            m_colorBlock = m_button.colors;
            // The originals are captured in Awake, before Start first greys the button, so the VR
            // branch can always restore them.
            m_normalColor = m_colorBlock.normalColor;
            m_blockColor = m_uiBlock2D.Color;
            m_gradientEnabled = m_uiBlock2D.Gradient.Enabled;
            // One handler serves both events because it checks the current mode itself.
            VSPlayer.OnAfterSwitchingToVr += NoInteractionWithUIInDesktop;
            VSPlayer.OnAfterSwitchingToDesktop += NoInteractionWithUIInDesktop;
        }

        void Start()
        {
            NoInteractionWithUIInDesktop();
        }

        public void NoInteractionWithUIInDesktop()
        {
            if (!VSPlayer.Instance.IsVRMode())
            {
                m_button.interactable = false;
                // A fixed translucent grey is used for both the button's normal color and the
                // block. The gradient is turned off so the grey shows flat.
                m_colorBlock.normalColor = new Color(0.6f, 0.6f, 0.6f, 0.6f);
                m_button.colors = m_colorBlock;
                m_uiBlock2D.Color = m_colorBlock.normalColor;
                m_uiBlock2D.Gradient.Enabled = false;
            }
            else
            {
                m_button.interactable = true;
                m_colorBlock.normalColor = m_normalColor;
                m_button.colors = m_colorBlock;
                m_uiBlock2D.Color = m_blockColor;
                m_uiBlock2D.Gradient.Enabled = m_gradientEnabled;
            }

        }

        private void OnDestroy()
        {
            VSPlayer.OnAfterSwitchingToVr -= NoInteractionWithUIInDesktop;
            VSPlayer.OnAfterSwitchingToDesktop -= NoInteractionWithUIInDesktop;
        }
    }
}
