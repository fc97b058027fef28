/*
 * Shows exactly one of two child objects depending on whether the player is in VR or desktop mode.
 * The choice is applied at Awake if the player is already initialized, then again on each
 * mode-switch event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Script.Environnement
{
    public class ActivateToolForVROrDesktop : MonoBehaviour
    {
        [FormerlySerializedAs("PrefabForVR")] [SerializeField]
        GameObject m_prefabForVR;
        [FormerlySerializedAs("PrefabForDesktop")] [SerializeField]
        GameObject m_prefabForDesktop;

        private void Awake()
        {
            // If the player is not yet initialized, nothing is shown until the first switch event
            // fires.
            if (VSPlayer.Instance.IsInitialized)
            {
                Initialize();
            }

            VSPlayer.OnAfterSwitchingToVr += OnVRActivation;
            VSPlayer.OnAfterSwitchingToDesktop += OnDesktopActivation;
        }

        void Initialize()
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                OnVRActivation();
            }
            else
            {
                OnDesktopActivation();
            }
        }

        void OnVRActivation()
        {
            m_prefabForVR.SetActive(true);
            m_prefabForDesktop.SetActive(false);
        }

        void OnDesktopActivation()
        {
            m_prefabForVR.SetActive(false);
            m_prefabForDesktop.SetActive(true);
        }

        /// <summary>
        /// Unsubscribing from the static events stops them from calling into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            VSPlayer.OnAfterSwitchingToVr -= OnVRActivation;
            VSPlayer.OnAfterSwitchingToDesktop -= OnDesktopActivation;
        }
    }
}
