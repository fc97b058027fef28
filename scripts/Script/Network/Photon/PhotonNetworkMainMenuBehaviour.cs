/*
 * Drives the multiplayer menus around the Photon launcher. In Start it subscribes to the
 * launcher's lobby, room and disconnect events, and each handler moves the menu generator to the
 * matching menu. A connection starts through InitializeAsLocal or InitializeAsCloud, which pick
 * the server kind before joining the lobby. Leaving a room or the lobby also forces control and
 * lock release on every imported model in the session's resource pack. The room list is delegated
 * to a displayer found on the room-list menu, and the create and join buttons are enabled only
 * when the launcher reports a non-empty name.
 */
using Photon.Pun;
using Photon.Realtime;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Script.Network.Photon
{
    /// <summary>
    /// int the Photon Network prefab, is responsible for some photon network scene "under-the-hood" things,
    /// and, which means, can't be bound directly with a serialised inspector connection
    /// </summary>
    public class PhotonNetworkMainMenuBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Listeners are attached in Start only when this is assigned; without it, no lobby, room
        /// or disconnect event reaches this menu.
        /// </summary>
        [SerializeField] private PhotonNetworkLauncherBehaviour m_photonNetworkLauncherBehaviour = default;
        [SerializeField] private MenuGenerator m_menuGenerator = default;
        [SerializeField] private AutoMenu m_outOfLobbyMainMenu = default;
        [SerializeField] private AutoMenu m_outOfLobbyJoinMenu = default;
        [SerializeField] private AutoMenu m_outOfLobbyChooseLocalOrCloudMenu = default;
        [SerializeField] private AutoMenu m_lobbyMainMenu = default;
        [SerializeField] private AutoMenu m_lobbyNameMenu = default;
        [SerializeField] private AutoMenu m_lobbyCreateMenu = default;
        [SerializeField] private AutoMenu m_lobbyJoinRoomListMenu = default;
        [SerializeField] private AutoMenu m_lobbyJoinMenu = default;
        [SerializeField] private TMP_InputField m_lobbyJoinRoomNameInputField = default;
        [SerializeField] private TMP_InputField m_lobbyJoinRoomMdpInputField = default;
        [SerializeField] private VRButton m_newSessionButton = default;
        [SerializeField] private VRButton m_joinSessionButton = default;
        [SerializeField] private AutoMenu m_disconnectedFromRoomMenu = default;
        [SerializeField] private AutoMenu m_connectedToRoomMenu = default;
        [SerializeField] private TextMeshProUGUI m_currentRoomNameText = default;
        [SerializeField] private string m_roomNameStandardText = default;
        [SerializeField] public string m_roomNameArgument = "";
        [SerializeField] private TextMeshProUGUI m_currentConnectedUsersText = default;
        [SerializeField] private string m_connectedUsersStandardText = default;
        [SerializeField] public string m_connectedUsersArgument = "";
        [SerializeField] private TMP_InputField m_localServerIpIf = null;

        /// <summary>
        /// Looked up in Start on the room-list menu. It stays null if that menu lacks the
        /// component, and UpdateAvailableRooms then does nothing.
        /// </summary>
        private PhotonNetworkRoomDisplayerBehaviour m_roomDisplayerBehaviour = null;
        /// <summary>
        /// Raised for the rest of one frame by ReturnToMainMenuFromNameMenu; while it is set,
        /// LeaveLobby returns at once.
        /// </summary>
        private bool m_debugPreventDoubleClick = false;

        // Start is called before the first frame update
        void Start()
        {
            if (m_photonNetworkLauncherBehaviour)
            {
                m_photonNetworkLauncherBehaviour.m_onJoinedLobby.AddListener(OnJoinedLobby);
                m_photonNetworkLauncherBehaviour.m_onDisconnected.AddListener(OnDisconnected);
                m_photonNetworkLauncherBehaviour.m_onJoinedRoom.AddListener(OnJoinedRoom);
            }

            if (m_lobbyJoinRoomListMenu)
            {
                m_roomDisplayerBehaviour = m_lobbyJoinRoomListMenu.GetComponent<PhotonNetworkRoomDisplayerBehaviour>();
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void InitializeAsLocal()
        {
            // Local mode needs an address: when the input field is assigned and empty, nothing
            // happens. If the field is not assigned, the connection goes ahead.
            if (m_localServerIpIf && m_localServerIpIf.text == "")
            {
                return;
            }

            // The server kind is chosen before ConnectToLobby runs.
            m_photonNetworkLauncherBehaviour.SetLocalOrCloudServer(true);
            ConnectToLobby();
        }

        public void InitializeAsCloud()
        {
            m_photonNetworkLauncherBehaviour.SetLocalOrCloudServer(false);
            ConnectToLobby();
        }

        public void ConnectToLobby()
        {
            m_photonNetworkLauncherBehaviour.ConnectToPhotonServerAndJoinLobby();
        }

        private void OnJoinedLobby()
        {
            m_menuGenerator.Navigate(m_lobbyMainMenu.gameObject);

            // Refreshes the create and join buttons as soon as the lobby menu opens, so they
            // reflect whether a name is already set.
            SetStateOfAllMenuExceptNameMenu();

            Debug.LogFormat("PhotonMenu: OnJoinedLobby");
        }       

        private void OnJoinedRoom()
        {
            Debug.LogFormat("PhotonMenu: OnJoinedRoom");

            InitializeRoomInformation();
        }

        private void OnDisconnected()
        {
            Debug.LogFormat("PhotonMenu: OnDisconnected");
            // A disconnect is handled like the user leaving the lobby, including navigation and
            // model release, unless the one-frame guard is set.
            LeaveLobby();
        }

        public void InitializeRoomInformation()
        {
            m_roomNameArgument = PhotonNetwork.CurrentRoom.Name;
            m_currentRoomNameText.SetText(m_roomNameStandardText);

            m_connectedUsersArgument = PhotonNetwork.CurrentRoom.PlayerCount.ToString();
            // Label followed by the count; for example, a standard text "Users: " with 3 players
            // gives "Users: 3".
            m_currentConnectedUsersText.SetText(m_connectedUsersStandardText + m_connectedUsersArgument);

            m_menuGenerator.Navigate(m_connectedToRoomMenu.gameObject);
        }

        public void UpdateNumberOfPlayers()
        {
            // Reads PhotonNetwork.CurrentRoom directly, so this is meant for use while inside a
            // room.
            m_connectedUsersArgument = PhotonNetwork.CurrentRoom.PlayerCount.ToString();
            m_currentConnectedUsersText.SetText(m_connectedUsersStandardText + m_connectedUsersArgument);
        }

        public void UpdateAvailableRooms(List<RoomInfo> rooms)
        {
            m_roomDisplayerBehaviour?.UpdateAvailableRooms(rooms);
        }

        public void UpdateLoginToRoomDisplay(RoomInfo roomInfo)
        {
            // Fills in the clicked room's name and clears the password field without firing their
            // change listeners.
            m_lobbyJoinRoomNameInputField.SetTextWithoutNotify(roomInfo.Name);
            m_lobbyJoinRoomMdpInputField.SetTextWithoutNotify("");

            m_menuGenerator.Navigate(m_lobbyJoinMenu.gameObject);
        }

        public void PresetLocalServerIpAddress(string ipAddress)
        {
            m_localServerIpIf.text = ipAddress;
        }

        public void LeaveRoom()
        {
            m_photonNetworkLauncherBehaviour.LeaveRoom();
            // After leaving the room, the UI returns to the lobby main menu rather than the
            // out-of-lobby menus.
            m_menuGenerator.Navigate(m_lobbyMainMenu.gameObject);

            //Un-control all locked model
            foreach (VsResourcesFile file in GlobalManager.Instance.SessionManager.GetResPackFile().GetAllResFiles())
            {
                // Both release calls run for every import item of every resource file in the
                // session's resource pack.
                foreach (VsImportItem item in file.GetResAllImportItems())
                {
                    PhotonNetworkManager.Instance.PhotonNetworkHelper.ForceReleaseControlOnDisconnect(item.GetModel3DSerializable());
                    PhotonNetworkManager.Instance.PhotonNetworkHelper.ForceUnLockModelOnDisconnect(item.GetModel3DSerializable());
                }
            }
        }

        public void LeaveLobby()
        {            
            // Skipped while the one-frame guard set by ReturnToMainMenuFromNameMenu is active.
            if (m_debugPreventDoubleClick)
            {
                return;
            }

            m_photonNetworkLauncherBehaviour.DisconnectFromPhotonServer(true);
            // After disconnecting, the user goes back to the local-or-cloud choice menu, where
            // either connection path can be picked again.
            m_menuGenerator.Navigate(m_outOfLobbyChooseLocalOrCloudMenu.gameObject);

            //Un-control all locked model
            foreach (VsResourcesFile file in GlobalManager.Instance.SessionManager.GetResPackFile().GetAllResFiles())
            {
                foreach (VsImportItem item in file.GetResAllImportItems())
                {
                    PhotonNetworkManager.Instance.PhotonNetworkHelper.ForceReleaseControlOnDisconnect(item.GetModel3DSerializable());
                    PhotonNetworkManager.Instance.PhotonNetworkHelper.ForceUnLockModelOnDisconnect(item.GetModel3DSerializable());
                }
            }
        }

        public void SetStateOfAllMenuExceptNameMenu()
        {
            // Both buttons are required; if either is missing, neither is changed.
            if (!m_newSessionButton || !m_joinSessionButton)
            {
                Debug.LogError("[MULTI UI] Couldn't disable the buttons 'create session' or 'join session' because they weren't defined");
                return;
            }

            // The buttons are usable only once the launcher holds a non-empty name. For example,
            // an empty name gives false, and both buttons become non-interactable and stop
            // receiving raycasts.
            bool newState = !m_photonNetworkLauncherBehaviour.IsNameEmpty();

            m_newSessionButton.ForceStateTransition(newState);
            m_joinSessionButton.ForceStateTransition(newState);

            // Visual state, interactable flag and raycast flag are set together for both buttons.
            m_newSessionButton.interactable = newState;
            m_joinSessionButton.interactable = newState;

            m_newSessionButton.m_isRaycastable = newState;
            m_joinSessionButton.m_isRaycastable = newState;
            
        }

        public void ReturnToMainMenuFromNameMenu()
        {
            // The guard is raised before navigating and is cleared by a coroutine at the end of
            // the frame.
            m_debugPreventDoubleClick = true;
            StartCoroutine(WaitForNextFrameCoroutine(() => { m_debugPreventDoubleClick = false; }));
            m_menuGenerator.Navigate(m_lobbyMainMenu.gameObject);
            SetStateOfAllMenuExceptNameMenu();
        }

        private IEnumerator WaitForNextFrameCoroutine(UnityAction actionToDoOnNextFrame)
        {
            // WaitForEndOfFrame resumes only after the current frame is rendered, so the guard
            // lasts for the rest of this frame.
            yield return new WaitForEndOfFrame();

            actionToDoOnNextFrame?.Invoke();
        }
    }
}
