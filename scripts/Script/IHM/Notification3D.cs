/*
 * Shows a text prompt with yes and no buttons in front of the player and keeps it attached to the
 * view across switches between VR and desktop modes. Start subscribes to three static VSPlayer
 * switch events and applies the placement for the current mode at once, and OnDestroy removes the
 * same three handlers. RequestConfirmation activates the object, sets the text, shows both buttons
 * and adds the callback to the yes button. Close removes that listener before it destroys the
 * object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Script.Interaction;

namespace Script.IHM
{
    [RequireComponent(typeof(FollowPlayerDependingOnAngle))]
    public class Notification3D : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text m_text;

        [SerializeField]
        private VRButton m_yesBtn;

        [SerializeField]
        private VRButton m_noBtn;

        /// <summary>
        /// Kept so Close can remove this exact delegate from the yes button.
        /// </summary>
        private UnityAction m_confirmAction;
        
        private void Start()
        {
            VSPlayer.OnAfterSwitchingToVr += OnAfterSwitchingToVr;
            VSPlayer.OnAfterSwitchingToDesktop += OnAfterSwitchingToDesktop;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += OnAfterSwitchingToDesktop;
            // Placement is applied here as well, so it does not wait for the next mode switch.
            if (VSPlayer.Instance.IsVRMode())
            {
                OnAfterSwitchingToVr();
            }
            else
            {
                OnAfterSwitchingToDesktop();
            }
        }

        private void OnAfterSwitchingToDesktop()
        {
            transform.SetParent(VSPlayer.Instance.GetCurrentCameraTransform());
            // Parented to the camera, half a unit ahead in local space with no rotation, so it
            // stays fixed on screen.
            transform.SetLocalPositionAndRotation(new Vector3(0f, 0f, 0.5f), Quaternion.identity);
        }

        private void OnAfterSwitchingToVr()
        {
            // In VR it is placed under the camera's parent rather than the camera itself.
            // FollowPlayerDependingOnAngle then puts it in front of the player.
            transform.SetParent(VSPlayer.Instance.GetCurrentCameraTransform().parent);
            gameObject.GetComponent<FollowPlayerDependingOnAngle>().ReplaceInFrontOfPlayer();
        }

        private void OnDestroy()
        {
            VSPlayer.OnAfterSwitchingToVr -= OnAfterSwitchingToVr;
            VSPlayer.OnAfterSwitchingToDesktop -= OnAfterSwitchingToDesktop;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= OnAfterSwitchingToDesktop;
        }

        private void Text(string str)
        {
            gameObject.SetActive(true);
            // Text
            m_text.text = str;
        }

        public void RequestConfirmation(string query, UnityAction callback)
        {
            m_confirmAction = callback;

            Text(query);
            m_yesBtn.gameObject.SetActive(true);
            m_noBtn.gameObject.SetActive(true);
            m_yesBtn.onClick.AddListener(m_confirmAction);
        }

        public void Close()
        {
            if (m_confirmAction != null)
            {
                m_yesBtn.onClick.RemoveListener(m_confirmAction);
            }

            Destroy(gameObject);
        }
    }
}
