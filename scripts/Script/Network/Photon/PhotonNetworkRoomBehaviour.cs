/*
 * One entry in the room list: it shows a room's name and, once initialized, makes its button open
 * the join menu filled in for that room. Awake looks up a missing text among children and a
 * missing button on this object.
 */
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Network.Photon
{
    public class PhotonNetworkRoomBehaviour : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_text = default;
        [SerializeField] private VRButton m_vrButton = default;

        private RoomInfo m_roomInfo = null;

        private void Awake()
        {
            if (!m_text)
            {
                m_text = GetComponentInChildren<TextMeshProUGUI>();
            }

            if (!m_vrButton)
            {
                m_vrButton = GetComponent<VRButton>();
            }
        }

        public void SetName(string text)
        {
            m_text?.SetText(text);
        }

        public void SetOnClickAction(UnityAction action)
        {
            if (!m_vrButton)
            {
                return;
            }

            // Adds a listener without removing earlier ones.
            m_vrButton.onClick.AddListener(action);
        }

        public void Initialize(RoomInfo roomInfo)
        {
            SetName(roomInfo.Name);

            m_roomInfo = roomInfo;

            // The name is shown and the room stored even when the manager or menu is missing; only
            // the click action is skipped then.
            if (!PhotonNetworkManager.Instance)
            {
                Debug.LogError("Error while initializing photon rooms :: no photon network manager found");
                return;
            }

            var mainMenuBehaviour = PhotonNetworkManager.Instance.PhotonNetworkMenu;
            if (!mainMenuBehaviour)
            {
                Debug.LogError("Error while initializing photon rooms :: no photon network menu found");
                return;
            }

            // The lambda reads m_roomInfo at click time, and the menu is captured here.
            SetOnClickAction(() => { mainMenuBehaviour.UpdateLoginToRoomDisplay(m_roomInfo); });
        }
    }
}
