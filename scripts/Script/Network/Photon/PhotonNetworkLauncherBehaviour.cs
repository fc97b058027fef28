/*
 * Connects the client to a Photon server, either a self-hosted one at a fixed address and port or
 * the cloud through the name server, then joins the lobby, keeps a local list of the rooms on
 * offer, and creates or joins rooms from what the user typed into the menu. Every connection
 * follows the same chain: ConnectToMaster, then PUN calls OnConnectedToMaster, which requests the
 * lobby, then OnJoinedLobby, which registers the custom serializers once. Room creation and
 * joining check names, passwords and capacity against m_rooms, which only OnRoomListUpdate fills.
 * UnityEvents report lobby, room and disconnection changes to other components. A five-second
 * coroutine reports a failed lobby join.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using Script.Serialization.Objects;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Script.Network.Photon
{
    /// <summary>
    /// Represents the (single) door to PUN.
    /// </summary>
    public class PhotonNetworkLauncherBehaviour : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Stays empty until JoinRoom or CreateRoom copies a name from an input field, unless a
        /// value was serialized in the inspector.
        /// </summary>
        public string RoomName => m_roomName;

        /// <summary>
        /// Défini si l'on utilise un server Photon on-premises ou cloud
        /// </summary>
        public bool m_useOnPremises;

        /// <summary>
        /// IP du serveur auquel les joueurs se connecteront
        /// </summary>
        [SerializeField]
        public string m_serverIP;

        /// <summary>
        /// Le port de connection au serveur
        /// </summary>
        [SerializeField]
        private int m_port;

        /// <summary>
        /// VS2214 : true pour charger la molécule et false pour charger la scène d'accueil
        /// </summary>
        public bool m_loadSpecificSceneOnJoiningRoom;

        /// <summary>
        /// Network manager prefab
        /// </summary>
        [SerializeField]
        private GameObject m_networkManagerPrefab;

        /// <summary>
        /// Set the desired region in inspector. Set one of these strings in this behavior or in the PhotonNetworkHelper behavior's inspector.
        /// Source: https://doc.photonengine.com/en-us/realtime/current/connection-and-authentication/regions
        /// </summary>
        [SerializeField]
        private string m_fixedRegion = "eu";

        /// <summary>
        /// The maximum number of players per room. When a room is full, it can't be joined by new players, and so new room will be created
        /// </summary>
        [Tooltip("The maximum number of players per room. When a room is full, it can't be joined by new players, and so new room will be created")]
        [SerializeField]
        private byte m_maxPlayersPerRoom = 16;

        /// <summary>
        /// List of the room in the current lobby
        /// </summary>
        public List<RoomInfo> m_rooms = new List<RoomInfo>();

        [Tooltip("")]
        [SerializeField]
        private TMP_InputField m_createRoomNameIf;

        [SerializeField]
        private TMP_InputField m_joinRoomNameIf;

        [SerializeField]
        private TMP_InputField m_createPasswordIf;
        
        [SerializeField]
        private TMP_InputField m_joinPasswordIf;

        [Tooltip("")]
        [SerializeField]
        private TMP_InputField m_playerNameIf;

        [Tooltip("")]
        [SerializeField]
        private TMP_InputField m_playerCompanyNameIf;

        [Tooltip("")]
        [SerializeField]
        private TMP_InputField m_ipAddressInputField;

        [SerializeField] private string m_roomName;
        
        /// <summary>
        /// Version of the game
        /// </summary>
        private string m_gameVersion = "1";

        /// <summary>
        /// Its single key stores the room password and is the only property listed in the lobby, so
        /// JoinRoom can read it from RoomInfo.CustomProperties without being in the room.
        /// </summary>
        private string[] m_customRoomPropertiesAvailableInLobby = { "pw" };

        private string[] m_customRoomPropertiesNonAvailableInLobby = { "colorsUsed" };

        [SerializeField]
        private bool m_connectToPhotonServerOnStart = true;

        /// <summary>
        /// Passed to LoadBalancingPeer.DisconnectTimeout, which is in milliseconds, so 20000 lets
        /// the peer go 20 seconds without an answer before it drops the connection.
        /// </summary>
        [SerializeField]
        private int m_standardDisconnectionTimeOut = 20000;

        /// <summary>
        /// Holds the return value of PhotonNetwork.JoinLobby in OnConnectedToMaster, which tells
        /// whether the request could be sent. CreateRoom refuses to run while it is false.
        /// </summary>
        public bool m_hasJoinedLobby;

        private NotificationManager m_notificationManager;

        /// <summary>
        /// When true, OnDisconnected does not raise m_onDisconnected, so a disconnection the user
        /// asked for is told apart from a dropped connection. ConnectToMaster resets it to false.
        /// </summary>
        private bool m_manualDisconnection;

        /// <summary>
        /// Desktop lobby menu
        /// </summary>
        public GameObject desktopLobbyMenu;

        /// <summary>
        /// The associated photon network instance
        /// </summary>
        private PhotonNetworkInstanceBehaviour m_photonNetworkInstanceBehaviour;

        [SerializeField]
        private PhotonNetworkMainMenuBehaviour m_photonMenuBehaviour;

        /// <summary>
        /// Handle of the running DelayToConnection watchdog. It is kept so OnJoinedLobby, or a new
        /// connection attempt, can stop the watchdog before it reports a failure.
        /// </summary>
        private IEnumerator m_disconnectCoroutine;

        /// <summary>
        /// The 'ConsistencyCheck' script
        /// </summary>
        [SerializeField]
        private ConsistencyCheck m_consistencyCheck;

        /// <summary>
        /// Guards InitializeSerializableData so the type codes are registered only on the first
        /// lobby join, not again after each reconnection.
        /// </summary>
        private bool m_serializableDataAreInitialized;

        /// <summary>
        /// Raised on every successful lobby join, after the watchdog is stopped and before
        /// serializer registration.
        /// </summary>
        public UnityEvent m_onJoinedLobby;

        public UnityEvent m_onJoinedRoom;

        /// <summary>
        /// Raised at the end of every OnRoomListUpdate, once m_rooms is merged. OnReconnect
        /// subscribes to it for a single call.
        /// </summary>
        public UnityEvent m_roomsReady;

        /// <summary>
        /// Raised only for disconnections that did not go through DisconnectFromPhotonServer with
        /// isManual true.
        /// </summary>
        public UnityEvent m_onDisconnected;

        public UnityEvent m_onLeftRoom;

        public UnityEvent m_onLeftLobby;
        
        /// <summary>
        /// True once a room name has been stored, which ConnectToLastSession and OnReconnect depend
        /// on to rejoin the same room.
        /// </summary>
        public bool isConnectedOnce => !string.IsNullOrEmpty(m_roomName);

        #region MonoBehaviour CallBacks

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            // Lets clients that join later follow the master client's PhotonNetwork.LoadLevel
            // calls, so only the first player loads the scene in OnJoinedRoom.
            PhotonNetwork.AutomaticallySyncScene = true;
            // Ten serialization passes and ten send passes per second apply to every networked
            // view in the session.
            PhotonNetwork.SerializationRate = 10;
            PhotonNetwork.SendRate = 10;

            // Fills the name, company and IP input fields from the stored configuration. The
            // subscription below refreshes them each time the network configuration is updated.
            OnNetworkConfigurationChanged(GlobalManager.Instance.ConfigManager);

            GlobalManager.Instance.ConfigManager.OnNetworkConfigurationUpdated += OnNetworkConfigurationChanged;
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        private void Start()
        {
            // If any required input field is missing, Start stops here, which also skips the
            // automatic connection, the notification manager and the ConsistencyCheck setup.
            if(!m_playerNameIf || !m_createRoomNameIf || !m_joinRoomNameIf)
            {
                Debug.LogError("Error : please check the InputFields fields of 'Launcher'.");
                return;
            }

            if(m_connectToPhotonServerOnStart)
            {
                ConnectToMaster();
            }

            // With a lobby menu present, a notification manager of its own is built on that menu's
            // Canvas. Otherwise the shared instance is used.
            if(desktopLobbyMenu && m_notificationManager == null)
            {
                m_notificationManager = new NotificationManager(true, desktopLobbyMenu.GetComponent<Canvas>());
            }
            else
            {
                m_notificationManager = NotificationManager.Get();
            }
                    
            // Looks on this GameObject first and adds a ConsistencyCheck only if none is there, so
            // OnJoinedRoom always has one to call.
            if (!m_consistencyCheck)
            {
                if(!(m_consistencyCheck = GetComponent< ConsistencyCheck>()))
                {
                    m_consistencyCheck = gameObject.AddComponent<ConsistencyCheck>();
                }
            }
        }

        /// <summary>
        /// Connects to Photon master server.
        /// </summary>
        private void ConnectToMaster()
        {
            // Cleared on every attempt so that a later unexpected drop raises m_onDisconnected
            // again.
            m_manualDisconnection = false;
            // A self-hosted server is reached directly at m_serverIP and m_port, with the name
            // server turned off and protocol GpBinaryV16. The cloud path goes through the name
            // server with protocol GpBinaryV18, with no fixed server or port, and connects to
            // m_fixedRegion.
            if(m_useOnPremises)
            {
                PhotonNetwork.NetworkingClient.LoadBalancingPeer.SerializationProtocolType = SerializationProtocol.GpBinaryV16;
                PhotonNetwork.PhotonServerSettings.AppSettings.Port = m_port;
                PhotonNetwork.PhotonServerSettings.AppSettings.Server = m_serverIP;
                PhotonNetwork.PhotonServerSettings.AppSettings.UseNameServer = false;
            }
            else
            {
                PhotonNetwork.NetworkingClient.LoadBalancingPeer.SerializationProtocolType = SerializationProtocol.GpBinaryV18;
                PhotonNetwork.PhotonServerSettings.AppSettings.UseNameServer = true;
                PhotonNetwork.PhotonServerSettings.AppSettings.Server = null;
                PhotonNetwork.PhotonServerSettings.AppSettings.Port = 0;
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = m_fixedRegion;
            }
                
            // Stays true from the moment the request is accepted until OnConnectedToMaster or
            // OnDisconnected clears it.
            m_isConnecting = PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.GameVersion = m_gameVersion;

            // Fix in lower bandwidth connections
            // Raw tweaking (adjust to context and/or performance)
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.SentCountAllowance = 14;
            // Tuned after ConnectUsingSettings, so these values apply to the peer that has just
            // been set up.
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.DisconnectTimeout = m_standardDisconnectionTimeOut;
        }

        /// <summary>
        /// Delays to connection.
        /// </summary>
        /// <param name="time">Time.</param>
        private IEnumerator DelayToConnection(float time)
        {
            // Without the menu behaviour there is nothing to leave on timeout, so the watchdog
            // ends at once.
            if(!m_photonMenuBehaviour)
            {
                yield break;
            }
                
            // Adds the frame time once per frame until the total reaches the limit. With time = 5
            // at 60 fps, that is about 300 frames. Reaching the end means OnJoinedLobby never
            // stopped the coroutine.
            float currentTime = 0f;
            while(currentTime < time)
            {
                currentTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
                    
            // Tells the user the lobby could not be reached, then sends the menu back out of the
            // lobby.
            NotificationManager.Get().CreateNotification("Vous n'avez pas pu vous connecter au Lobby. Veuillez vérifier votre connexion internet ou l'accessibilité de votre serveur local.");
            m_photonMenuBehaviour.LeaveLobby();
        }

        /// <summary>
        /// On the connected to master handler.
        /// </summary>
        public override void OnConnectedToMaster()
        {
            // Joins the lobby right away so room list updates start to arrive. The result is what
            // CreateRoom checks.
            m_hasJoinedLobby = PhotonNetwork.JoinLobby();

            if (m_isConnecting) m_isConnecting = false;
        }

        /// <summary>
        /// On the disconnected handler.
        /// </summary>
        /// <param name="cause">Cause.</param>
        public override void OnDisconnected(DisconnectCause cause)
        {
            // Any disconnection ends a pending connection attempt, whether or not the user asked
            // for it.
            m_isConnecting = false;
                    
            if(!m_manualDisconnection)
            {
                m_onDisconnected?.Invoke();
            }
        }

        /// <summary>
        /// On joined lobby handler.
        /// </summary>
        public override void OnJoinedLobby()
        {
            Debug.LogFormat("GalmeNoMeeting Launcher: OnJoinedLobby() was successfully called by PUN");
                    
            // The lobby was reached, so the failure watchdog started by
            // ConnectToPhotonServerAndJoinLobby must not fire.
            if(m_disconnectCoroutine != null)
            {
                StopCoroutine(m_disconnectCoroutine);
            }

            m_onJoinedLobby?.Invoke();

            // Registration happens on the first lobby join, so the custom types are known before
            // any room traffic is serialized or deserialized.
            if(!m_serializableDataAreInitialized)
            {
                InitializeSerializableData();
            }
        }

        /// <summary>
        /// Initialize serializable data.
        /// </summary>
        private void InitializeSerializableData()
        {
            // Each RegisterType links a type to a one-byte code and its serialize and deserialize
            // methods. Every client must register the same codes for the same types, and each code
            // may be used only once. Success or failure is only logged, and the initialized flag
            // is set in both cases.
            Debug.Log(
                PhotonPeer.RegisterType(typeof(VSPlayer.PlayerUpdateStateMessage), 255, VSPlayer.PlayerUpdateStateMessage.Serialize, VSPlayer.PlayerUpdateStateMessage.Deserialize)
                    ? "Registration : PlayerUpdateState : success!"
                    : "Registration : PlayerUpdateState : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(VSPlayer.PlayerDescriptionStateMessage), 254, VSPlayer.PlayerDescriptionStateMessage.Serialize, VSPlayer.PlayerDescriptionStateMessage.Deserialize)
                ? "Registration : PlayerDescription : success!"
                : "Registration : PlayerDescription : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(WhiteboardStroke), 252, WhiteboardStroke.Serialize, WhiteboardStroke.Deserialize)
                ? "Registration : WhiteboardStroke : success!" 
                : "Registration : WhiteboardStroke : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(SerializableObjectBehaviour.SerializableObjectEventStateMessage), 251, SerializableObjectBehaviour.SerializableObjectEventStateMessage.Serialize, SerializableObjectBehaviour.SerializableObjectEventStateMessage.Deserialize)
                ? "Registration : ObjectUpdateState : success!"
                : "Registration : ObjectUpdateState : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(DataConsistencyStruct), 250, DataConsistencyStruct.Serialize, DataConsistencyStruct.Deserialize)
                ? "Registration : DataConsistencyStruct : success!" 
                : "Registration : DataConsistencyStruct : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(List<DataConsistencyStruct>), 249, DataConsistencyStruct.SerializeList, DataConsistencyStruct.DeserializeList)
                ? "Registration : List<DataConsistencyStruct> : success!" 
                : "Registration : List<DataConsistencyStruct> : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(Color), 248, NetworkUtils.SerializeColorRGB, NetworkUtils.DeserializeColorRGB)
                ? "Registration : Color : success!" 
                : "Registration : Color : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(PhotonNetworkHand.SerializableRaycast), 247, PhotonNetworkHand.SerializableRaycast.Serialize, PhotonNetworkHand.SerializableRaycast.Deserialize)
                ? "Registration : Raycast : success!" 
                : "Registration : Raycast : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(SerializableObjectBehaviour.SerializableObjectUpdateStateMessage), 246, SerializableObjectBehaviour.SerializableObjectUpdateStateMessage.Serialize, SerializableObjectBehaviour.SerializableObjectUpdateStateMessage.Deserialize)
                ? "Registration : ObjectUpdateState : success!"
                : "Registration : ObjectUpdateState : failed!");

            Debug.Log(PhotonPeer.RegisterType(typeof(SerializableObjectBehaviour.SerializableObjectPartialMessage), 245, SerializableObjectBehaviour.SerializableObjectPartialMessage.Serialize, SerializableObjectBehaviour.SerializableObjectPartialMessage.Deserialize)
                ? "Registration : ObjectPartialMessage : success!"
                : "Registration : ObjectPartialMessage : failed!");

            m_serializableDataAreInitialized = true;
        }

        /// <summary>
        /// Invoked by PUN when the list of available rooms changed on the server.
        /// </summary>
        /// <param name="roomList">NetworkRoom list.</param>
        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            // Merges the update into m_rooms. Stored rooms that appear in the update, or that have
            // no players, are dropped. Empty rooms are dropped from the update, and the rest are
            // appended. Example: stored [A(2), B(1)], update [B(0), C(3)]. B is removed from the
            // stored list because its name is in the update, and B(0) is removed from the update
            // because it is empty, giving [A, C].
            List<int> indexToRemove = new List<int>();
            List<int> indexToRemoveInCopy = new List<int>();
            List<string> currentNames = new List<string>();

            foreach(RoomInfo item in roomList)
            {
                currentNames.Add(item.Name);
            }

            for(int i = 0; i < roomList.Count; ++i)
            {
                if(roomList[i].PlayerCount == 0)
                {
                    indexToRemoveInCopy.Add(i);
                }
            }

            for(int i = 0; i < m_rooms.Count; ++i)
            {
                RoomInfo ri = m_rooms[i];

                if(currentNames.Contains(ri.Name) || ri.PlayerCount == 0)
                {
                    indexToRemove.Add(i);
                }
            }

            // The index lists were built in ascending order, so each earlier removal shifts later
            // items left by one. The offset corrects for that: indices 1 and 3 become RemoveAt(1),
            // then RemoveAt(2).
            int offset = 0;
            foreach(int ind in indexToRemove)
            {
                m_rooms.RemoveAt(ind - offset);
                offset++;
            }

            offset = 0;
            foreach(int ind in indexToRemoveInCopy)
            {
                roomList.RemoveAt(ind - offset);
                offset++;
            }

            m_rooms.AddRange(roomList);
            
            // Hands the merged list to the menu, then signals listeners such as OnReconnect that
            // the list is current.
            m_photonMenuBehaviour.UpdateAvailableRooms(m_rooms);
                        
            m_roomsReady?.Invoke();
        }

        /// <summary>
        /// Invoked by PUN when this client created a room.
        /// </summary>
        public override void OnCreatedRoom()
        {
            
        }

        /// <summary>
        /// On joined room handler.
        /// </summary>
        public override void OnJoinedRoom()
        {
            // Only the first player in the room writes the room properties. Everyone who joins
            // later reads them and compares.
            bool hasToSetProperties = false;
            Hashtable customProperties = new Hashtable
            {
                //no property at the moment
            };

            // #Critical: We only load if we are the first player, else we rely on `PhotonNetwork.AutomaticallySyncScene` to sync our instance scene.
            if(PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                hasToSetProperties = true;
                
                // The password text, even an empty one, is stored under the lobby-listed key.
                // JoinRoom compares its own password field with this stored value.
                if(m_createPasswordIf.text != null)
                {
                    customProperties.Add(m_customRoomPropertiesAvailableInLobby[0], m_createPasswordIf.text);
                    PhotonNetwork.CurrentRoom.SetPropertiesListedInLobby(m_customRoomPropertiesAvailableInLobby);
                }
                
                // if we don't have a network manager we directly load the level, else we will do it after the instantiation of the network manager
                if(!m_networkManagerPrefab)
                {
                    // Only the first player loads the scene. Other players follow through
                    // AutomaticallySyncScene.
                    PhotonNetwork.LoadLevel("Meeting room");
                }
            }

            // Every client, not just the first, builds its own network manager instance and
            // parents it under the PhotonNetworkHelper.
            if(m_networkManagerPrefab)
            {
                m_photonNetworkInstanceBehaviour = Instantiate(m_networkManagerPrefab).GetComponent<PhotonNetworkInstanceBehaviour>();
                m_photonNetworkInstanceBehaviour.transform.parent = PhotonNetworkManager.Instance.PhotonNetworkHelper.transform;
            }

            if (hasToSetProperties)
            {
                // The consistency values are added to the same table before it is sent, so the
                // password and the data-consistency values reach the room in a single
                // SetCustomProperties call.
                m_consistencyCheck.SetRoomConsistencyValues(customProperties);
                PhotonNetwork.CurrentRoom.SetCustomProperties(customProperties);
                m_consistencyCheck.SetDataConsistencyTextAsHost();
            }
            else
            {
                // We check the value synchronized with the other players to make sure everyone is using the same version of data
                m_consistencyCheck.GetRoomConsistencyValuesAndCompare(PhotonNetwork.CurrentRoom.CustomProperties);
            }

            m_onJoinedRoom?.Invoke();
        }
        #endregion

        /// <summary>
        /// Join room with parameters filled from inspector in unity
        /// </summary>
        public void JoinRoom()
        {
            // Overwrites m_roomName with the join field's contents, even when the checks below
            // fail.
            m_roomName = m_joinRoomNameIf.text;
            if(m_playerNameIf.text != "" && m_roomName != "")
            {
                // Saves the typed user and company names to the configuration before the nickname
                // is taken from it, so PhotonNetwork.NickName reflects the field's current text.
                GlobalManager.Instance.ConfigManager.ExecuteActionThenUpdate(() => { OnUserNameChanged(); OnUserCompanyNameChanged(); }, false, false, updateNetworkConfig: true);
                PhotonNetwork.NickName = GlobalManager.Instance.ConfigManager.NetworkUserName;
                // The room must be in the locally known lobby list. A room that the lobby has not
                // reported yet is rejected as nonexistent.
                if(m_rooms.Find(info => info.Name == m_roomName) is { } roomInfo)
                {
                    // Rooms created without the password property can be joined with any password.
                    // Otherwise the stored value, converted to a string, must equal the typed
                    // password exactly.
                    if (roomInfo.CustomProperties
                            .TryGetValue(m_customRoomPropertiesAvailableInLobby[0], out var roomPassword) &&
                        roomPassword.ToString() != m_joinPasswordIf.text)
                    {
                        m_notificationManager?.DisplayTemporaryNotification($"Invalid password. Please check again", 6);
                        return;
                    }

                    // A full room is rejected here, before PUN is asked to join.
                    if(roomInfo.PlayerCount == roomInfo.MaxPlayers)
                    {
                        m_notificationManager?.DisplayTemporaryNotification($"Le nombre de clients connectés maximum est atteint. Vous ne pouvez pas rejoindre cette session.", 6);
                        return;
                    }
                    PhotonNetwork.JoinRoom(m_roomName);
                }
                else
                {
                    m_notificationManager?.DisplayTemporaryNotification($"Invalid room name. No room '{m_roomName}' exists.", 6);
                }
                    
            }
            else
            {
                // One of the two names is empty, so this call only shows the matching
                // notification. Its result is ignored.
                CheckForUserNameAndRoomName();
            }
        }

        /// <summary>
        /// Create room with name filled in inspector field of unity
        /// </summary>
        public void CreateRoom()
        {
            // The name is stored before the lobby check, so isConnectedOnce can become true even
            // when this call returns early.
            m_roomName = m_createRoomNameIf.text;
                
            if(!m_hasJoinedLobby)
            {
                Debug.LogWarning("Debug: You've not yet joined the Lobby. Wait a few moments then try again.");
                return;
            }
                
            if(CheckForUserNameAndRoomName())
            {
                // The duplicate-name check only covers rooms in m_rooms, meaning rooms that had
                // players in the last lobby update.
                foreach(RoomInfo roomInfo in m_rooms)
                {
                    if(roomInfo.Name == m_roomName)
                    {
                        m_notificationManager?.DisplayTemporaryNotification($"Invalid room name. This name is already being used by another room.", 6);
                        return;
                    }
                }
                    
                PhotonNetwork.NickName = GlobalManager.Instance.ConfigManager.NetworkUserName;
                // CleanupCacheOnLeave = false keeps a leaving player's cached events and network
                // objects in the room. MaxPlayers caps joins, which JoinRoom also checks against
                // RoomInfo.MaxPlayers.
                PhotonNetwork.CreateRoom(m_roomName, new RoomOptions {MaxPlayers = m_maxPlayersPerRoom, CleanupCacheOnLeave = false});
                // Counts one multi-session unit for each creation request sent, before PUN
                // confirms that the room exists.
                LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.MultiSessions);
            }
        }

        /// <summary>
        /// Check for user name and room name.
        /// </summary>
        private bool CheckForUserNameAndRoomName()
        {
            // Checks run from the most general to the most specific, so an empty user name and an
            // empty room name give one combined message instead of two.
            if(m_playerNameIf.text == "" && m_roomName == "")
            {
                m_notificationManager?.DisplayTemporaryNotification($"Invalid user name and room name. Please enter valid names.", 6);
                return false;
            }

            if(m_playerNameIf.text == "")
            {
                m_notificationManager?.DisplayTemporaryNotification($"Invalid user name. Please return to previous menu and enter a valid user name.", 6);
                return false;
            }

            if(m_roomName == "")
            {
                m_notificationManager?.DisplayTemporaryNotification($"Invalid room name. Please check your room name.", 6);
                return false;
            }
                
            // Runs only when both names are valid, saving the user and company names to the
            // configuration as JoinRoom does.
            GlobalManager.Instance.ConfigManager.ExecuteActionThenUpdate(() => { OnUserNameChanged(); OnUserCompanyNameChanged(); }, false, false, updateNetworkConfig: true);

            return true;
        }

        #region Network Configuration Callbacks
        /// <summary>
        /// Subscribed in Awake to the configuration update event, so the input fields always show
        /// the stored values.
        /// </summary>
        private void OnNetworkConfigurationChanged(ConfigurationManager configurationManager)
        {
            m_playerNameIf.text = configurationManager.NetworkUserName;
            m_playerCompanyNameIf.text = configurationManager.NetworkUserCompanyName;
            m_ipAddressInputField.text = configurationManager.LocalServerIpAddress;
        }

        private void OnUserNameChanged()
        {
            GlobalManager.Instance.ConfigManager.NetworkUserName            = m_playerNameIf.text;
        }
        
        private void OnUserCompanyNameChanged()
        {
            GlobalManager.Instance.ConfigManager.NetworkUserCompanyName     = m_playerCompanyNameIf.text;
        }

        /// <summary>
        /// Only SetLocalOrCloudServer calls this, copying the IP field into the configuration
        /// before it is read back into m_serverIP.
        /// </summary>
        private void OnIpAddressChanged()
        {
            GlobalManager.Instance.ConfigManager.LocalServerIpAddress      = m_ipAddressInputField.text;
        }
        #endregion

        /// <summary>
        /// Shows the on premises state.
        /// </summary>
        /// <returns><c>true</c>, if on premises was shown, <c>false</c> otherwise.</returns>
        public bool ShowOnPremises()
        {
            return m_useOnPremises;
        }

        /// <summary>
        /// Hides the on premises state.
        /// </summary>
        /// <returns><c>true</c>, if on premises was hidden, <c>false</c> otherwise.</returns>
        public bool HideOnPremises()
        {
            return !m_useOnPremises;
        }

        /// <summary>
        /// Hides the network manager prefab
        /// </summary>
        /// <returns><c>true</c>, if network manager was hidden, <c>false</c> otherwise.</returns>
        public bool HideNetworkManager()
        {
            return m_loadSpecificSceneOnJoiningRoom;
        }

        /// <summary>
        /// Shows the network manager prefab.
        /// </summary>
        /// <returns><c>true</c>, if network manager was shown, <c>false</c> otherwise.</returns>
        public bool ShowNetworkManager()
        {
            return !m_loadSpecificSceneOnJoiningRoom;
        }

        /// <summary>
        /// Set from ConnectUsingSettings and cleared by OnConnectedToMaster or OnDisconnected. No
        /// other member reads it.
        /// </summary>
        private bool m_isConnecting;

        /// <summary>
        /// Disconnects the photon server.
        /// </summary>
        public void DisconnectFromPhotonServer(bool isManual = true)
        {
            // Recording the intent first means the OnDisconnected callback caused by Disconnect
            // sees the right value.
            m_manualDisconnection = isManual;
            
            m_onLeftLobby?.Invoke();

            // Emptying the list ensures that name, password and capacity checks never use rooms
            // from an earlier connection. The list fills again on the next OnRoomListUpdate.
            m_rooms.Clear();

            if(PhotonNetwork.IsConnected)
            {
                PhotonNetwork.Disconnect();
            }

            if(PhotonNetwork.InLobby)
            {
                PhotonNetwork.LeaveLobby();
            }
        }

        /// <summary>
        /// Connects to photon server and joins lobby. This method is called when user request join lobby
        /// </summary>
        public void ConnectToPhotonServerAndJoinLobby()
        {
            // Restarts the five-second watchdog on every attempt. Any earlier watchdog is stopped
            // so only one can report a failure.
            ConnectToMaster();

            if(m_disconnectCoroutine != null)
            {
                StopCoroutine(m_disconnectCoroutine);
            }

            m_disconnectCoroutine = DelayToConnection(5f);
            StartCoroutine(m_disconnectCoroutine);
        }

        /// <summary>
        /// With rooms already listed, JoinRoom runs at once using the join field. Otherwise it
        /// connects first and waits for the next room list.
        /// </summary>
        public void ConnectToLastSession()
        {
            if (m_rooms.Count > 0)
            {
                JoinRoom();
            }
            else
            {
                // Subscribed before connecting, so the first OnRoomListUpdate of the new
                // connection triggers OnReconnect.
                m_roomsReady.AddListener(OnReconnect);
                ConnectToPhotonServerAndJoinLobby();
            }
        }

        private void OnReconnect()
        {
            // Unsubscribing first makes this run once per ConnectToLastSession call, even if more
            // room updates arrive later.
            m_roomsReady.RemoveListener(OnReconnect);
            // Uses the room name stored before the call. JoinRoom and CreateRoom then read the
            // name again from their own input fields. Because OnRoomListUpdate drops empty rooms,
            // a session whose players have all left leads to CreateRoom.
            if (m_rooms.Count > 0 && m_rooms.Find(info => info.Name == m_roomName) is not null)
            {
                JoinRoom();
            }
            else
            {
                CreateRoom();
            }
        }
        
        public void SetLocalOrCloudServer(bool isLocal)
        {
            // Only takes effect on the next ConnectToMaster, which reads m_useOnPremises and
            // m_serverIP. Switching to cloud leaves m_serverIP as it was.
            m_useOnPremises = isLocal;

            if(isLocal)
            {
                // Saves the IP field to the configuration first, so m_serverIP gets the value the
                // user just typed.
                OnIpAddressChanged();
                m_serverIP = GlobalManager.Instance.ConfigManager.LocalServerIpAddress;
            }
        }

        public bool IsNameEmpty()
        {
            // Whitespace counts as a name here, since only a length of zero counts as empty.
            return m_playerNameIf.text.Length == 0;
        }

        public void LeaveRoom()
        {
            // Listeners are told before the list is cleared and the room is left. The list fills
            // again from lobby updates once the client is back in the lobby.
            m_onLeftRoom?.Invoke();

            m_rooms.Clear();
            PhotonNetwork.LeaveRoom();
        }

        public void QuitApplication()
        {
            Application.Quit();
        }
    }
}
