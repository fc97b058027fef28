/*
 * Drives one hand-menu button in VR. A click either acts on its parent category or plays a sound.
 * OpenMenu toggles a world-space parameter panel that is spawned in front of the headset and
 * stored in the IHM manager. Switching to desktop clears that panel through an event that is
 * subscribed in Awake and released in OnDestroy.
 */
using Nova;
using Script.General.Managers;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using VS;
using Random = UnityEngine.Random;

namespace Script.Tools
{
    public class HandMenuButton : HandMenuVisual
    {
        [SerializeField]
        private GameObject m_gameObjectToCreate;

        [SerializeField]
        private HandMenuButtonWithSubButtons m_handMenuButtonWithSubButtons;

        [SerializeField]
        private UIBlock2D m_iconBlock;

        private GlobalManager m_globalManager;

        /// <summary>
        /// Fills in the audio source and the global manager if they are not set. It captures the
        /// border colour so OnEnable can restore it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            if (!m_audioSource)
            {
                m_audioSource = GetComponent<AudioSource>();
            }

            if (!m_globalManager)
            {
                m_globalManager = GlobalManager.Instance;
            }

            m_originalColor = m_backgroundBlock.Border.Color;
            
            // Subscribes to a static event, so OnDestroy must unsubscribe to stop callbacks to a
            // destroyed button.
            VSPlayer.OnAfterSwitchingToDesktop += DestroyVRIhm;
        }

        public UIBlock2D GetIconBlock()
        {
            return m_iconBlock;
        }

        public Sprite GetSprite()
        {
            return GetIconBlock().Sprite;
        }

        /// <summary>
        /// Clears the world parameter panel only if one exists.
        /// </summary>
        private void DestroyVRIhm()
        {
            if (!m_globalManager.IHMManager.GetWorldMainParameterUi())
            {
                return;
            }

            m_globalManager.IHMManager.SetWorldMainParameterUi(null);
        }
        
        /// <summary>
        /// With a parent category, the click is passed to it and its menu closes with animation,
        /// with no sound. Without one, the clip is played.
        /// </summary>
        public void OnClick()
        {
            if (m_handMenuButtonWithSubButtons)
            {
                m_handMenuButtonWithSubButtons.OnClickedParentCategory();
                m_handMenuButtonWithSubButtons.CloseMenuWithAnimation();
            }
            else
            {
                m_audioSource.PlayOneShot(m_audioSource.clip);
            }
        }

        public void SetParentButton(HandMenuButtonWithSubButtons parent)
        {
            m_handMenuButtonWithSubButtons = parent;
        }

        /// <summary>
        /// Shows the pressed colour for one second, then restores the colour read when the
        /// coroutine started.
        /// </summary>
        IEnumerator ChangeColorButtonOnClick(UIBlock2D uiBlock2D)
        {
            Color originalColor = uiBlock2D.Border.Color;

            uiBlock2D.Border.Color = m_colorForPressedButton;
            yield return new WaitForSeconds(1);
            uiBlock2D.Border.Color = originalColor;
        }

        /// <summary>
        /// Toggles the panel. With none present, it creates one under the VR root. Otherwise it
        /// clears the stored panel.
        /// </summary>
        public void OpenMenu()
        {
            m_audioSource.PlayOneShot(m_audioSource.clip);
            
            if (!m_globalManager.IHMManager.GetWorldMainParameterUi())
            {
                Transform target = VSPlayer.Instance.hmdTransform;
                GameObject newGameObject = Instantiate(m_gameObjectToCreate, VSPlayer.Instance.GetVrMainGameObject().transform);
                // Flattening the head's forward vector onto the horizontal plane keeps the panel
                // upright whatever the head pitch.
                Vector3 forward = Vector3.ProjectOnPlane(target.forward, Vector3.up).normalized;
                // Places the panel 0.45 ahead of the head on the flattened direction and 0.25
                // below it. For example, a head at (0, 1.7, 0) facing +Z gives (0, 1.45, 0.45).
                Vector3 position = target.position - Vector3.up * 0.25f + forward * 0.45f;
                
                newGameObject.transform.position = position;
                newGameObject.transform.rotation = Quaternion.LookRotation(forward);
                m_globalManager.IHMManager.SetWorldMainParameterUi(newGameObject);
            }
            else
            {
                m_globalManager.IHMManager.SetWorldMainParameterUi(null);
            }
        }

        /// <summary>
        /// Awake runs before the first OnEnable, so m_originalColor is already captured here.
        /// </summary>
        private void OnEnable()
        {
            m_backgroundBlock.Border.Color = m_originalColor;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            VSPlayer.OnAfterSwitchingToDesktop -= DestroyVRIhm;
        }

        public void LobbySiteTeleportation()
        {
            m_audioSource.PlayOneShot(m_audioSource.clip);
            // The teleport is skipped when no configuration menu is returned.
            m_globalManager.ConfigManager.VSConfigurationIhmManager.GetConfigurationMenu()?.TeleportToProjectOrToHomeViSu();

        }
    }
}
