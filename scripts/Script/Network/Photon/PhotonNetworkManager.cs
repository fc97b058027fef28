/*
 * Manages the scene's Photon networking for the global manager. It holds the menu, launcher and
 * helper behaviours and searches the scene for any that are missing; if one still can't be found,
 * it marks itself unable to connect. Launcher connection events are relayed through its own
 * UnityEvents, so other code can subscribe to room, lobby and disconnection changes without
 * finding the launcher. It keeps one current network instance, which is dropped or destroyed when
 * the room or lobby is left or the connection drops. Object registration and network destruction
 * are passed on to the helper. Initialize must run first: it loads the spawnable list, wires the
 * events and sets Initialized.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Script.General;
using Script.General.Managers;
using Script.IHM;
using Script.Network.Photon;
using Script.Network.RefactoNetwork;
using Script.Serialization;
using Script.Serialization.Objects;
using Script.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Object = System.Object;

namespace Script.Network.Photon
{
    public class PhotonNetworkManager : VSGenericManager
    {
        [SerializeField] private PhotonNetworkMainMenuBehaviour m_photonNetworkMenu;
        [SerializeField] private PhotonNetworkLauncherBehaviour m_photonNetworkLauncher;
        [SerializeField] private PhotonNetworkHelperBehaviour m_photonNetworkHelper;
        [SerializeField] private PhotonNetworkInstanceBehaviour m_photonNetworkInstance;
        [SerializeField]private bool m_useReadyPlayerMeAvatars = true;
        
        private SpawnablePrefab m_spawnablePrefab;
        /// <summary>
        /// Timeout in milliseconds (10 × 1000 = 10 000). The server counts as reachable while the
        /// time since the last socket receive stays below it.
        /// </summary>
        private const int NO_RESPONSE_TIME_OUT = 10 * 1000;

        public bool CanConnect { get; private set; } = true;

        public const int CHECK_CONNECTION_FREQUENCY = 5;
        
        private GlobalManager m_globalParameters;

        /// <summary>
        /// These are raised by the launcher handlers below. Outside code adds and removes its
        /// callbacks through the registration methods.
        /// </summary>
        private UnityEvent
            m_onRoomJoined = new UnityEvent()
            , m_onRoomLeft = new UnityEvent()
            , m_onLobbyJoined = new UnityEvent()
            , m_onLobbyLeft = new UnityEvent()
            , m_onDisconnected = new UnityEvent();

        public PhotonNetworkMainMenuBehaviour PhotonNetworkMenu => m_photonNetworkMenu;
        public PhotonNetworkLauncherBehaviour PhotonNetworkLauncher => m_photonNetworkLauncher;
        public PhotonNetworkHelperBehaviour PhotonNetworkHelper => m_photonNetworkHelper;

        public PhotonNetworkInstanceBehaviour PhotonNetworkInstance => m_photonNetworkInstance;

        public VoiceManager VoiceManager => PhotonNetworkInstance ? PhotonNetworkInstance.VoiceManager : null;

        #region public

        private string m_localServerIpAddress = "";

        #endregion

        #region Properties

        public static PhotonNetworkManager Instance => GlobalManager.Instance.PhotonNetworkManager;

        /// <summary>
        /// Needs a current network instance and a socket receive within the last 10 seconds. It
        /// does not query Photon's own room state.
        /// </summary>
        public static bool IsConnectedToRoom => Instance && Instance.m_photonNetworkInstance && Instance.m_isConnectedToServer;

        /// <summary>
        /// True whenever no room connection exists. While connected, it also requires that Unity
        /// reports some internet reachability.
        /// </summary>
        public static bool CanUseUrl => !IsConnectedToRoom || (IsConnectedToRoom && Application.internetReachability != NetworkReachability.NotReachable);

        public string LocalServerIpAddress
        {
            get => m_localServerIpAddress;
            set => m_localServerIpAddress = value;
        }

        public bool IsUsingReadyPlayerMe => m_useReadyPlayerMeAvatars;

        #endregion

        #region Private properties

        /// <summary>
        /// Milliseconds since the peer last received socket data, measured with the same tick
        /// counter as Photon's timestamp. For example, tick 50 000 minus a last receive at 43 000
        /// gives 7 000, which is under the timeout, so the server counts as connected.
        /// </summary>
        private int m_timeSinceLastMessageReceived => SupportClass.GetTickCount() - PhotonNetwork.NetworkingClient.LoadBalancingPeer.TimestampOfLastSocketReceive;

        private bool m_isConnectedToServer => m_timeSinceLastMessageReceived < NO_RESPONSE_TIME_OUT;

        #endregion

        /// <summary>
        /// Stores the owning global manager and registers this manager with it.
        /// </summary>
        public PhotonNetworkManager(GlobalManager manager)
        {
            m_globalParameters = manager;
            m_globalParameters.Register(this);
        }

        #region unityCallbacks

        /// <summary>
        /// The spawnable list is loaded before the duplicate check, so a duplicate also loads it. A
        /// duplicate then only clears Initialized and skips reference lookup and event wiring.
        /// </summary>
        public override void Initialize()
        {
            m_spawnablePrefab = Resources.Load<SpawnablePrefab>("SpawnableList");
            
            if (Instance && Instance != this)
            {
                Destroy();
                return;
            }

            CheckForReferencesOnAwake();
            Start();
        }

        /// <summary>
        /// Check if we have the needed references on awake to prevent errors.
        /// If one isn't in the scene we don't enable the PhotonNetwork System
        /// </summary>
        private void CheckForReferencesOnAwake()
        {
            // Each missing reference is searched for in the scene, inactive objects included
            // because of the true argument. Any reference still missing sets CanConnect to false,
            // which skips the launcher wiring and leaves Initialized false.
            if (!m_photonNetworkHelper) // Mandatory
            {
                if (!(m_photonNetworkHelper = GameObject.FindObjectOfType<PhotonNetworkHelperBehaviour>(true)))
                {
                    DebugUtil.Log(LogType.Error, "Awake :: NetworkManager :: No NetworkHelper found in the scene. Please ensure to have one before using the PhotonNetwork");
                    CanConnect = false;
                }
            }

            if (!m_photonNetworkMenu)
            {
                if (!(m_photonNetworkMenu = GameObject.FindObjectOfType<PhotonNetworkMainMenuBehaviour>(true)))
                {
                    DebugUtil.Log(LogType.Error, "Awake :: NetworkManager :: No NetworkMenu found in the scene. Please ensure to have one before using the PhotonNetwork");
                    CanConnect = false;
                }
            }

            if (!m_photonNetworkLauncher) // Mandatory
            {
                if (!(m_photonNetworkLauncher = GameObject.FindObjectOfType<PhotonNetworkLauncherBehaviour>(true)))
                {
                    DebugUtil.Log(LogType.Error, "Awake :: NetworkManager :: No NetworkLauncher found in the scene. Please ensure to have one before using the PhotonNetwork");
                    CanConnect = false;
                }
            }
        }

        private void Start()
        {
            InitializationOfMainNetworkEvents();
            // Initialized mirrors CanConnect, so a missing scene reference leaves the manager
            // uninitialized.
            Initialized = CanConnect;
        }

        /// <summary>
        /// Register methods to call when specific <see cref="UnityEvent"/> are triggered in main <see cref="PhotonNetworkBehaviour"/>
        /// </summary>
        private void InitializationOfMainNetworkEvents()
        {
            // The launcher listeners are added only when CanConnect is true, because the launcher
            // reference may be null otherwise.
            if (CanConnect)
            {
                m_photonNetworkLauncher.m_onDisconnected.AddListener(OnDisconnected);
                m_photonNetworkLauncher.m_onJoinedRoom.AddListener(OnRoomJoined);
                m_photonNetworkLauncher.m_onJoinedLobby.AddListener(OnLobbyJoined);
                m_photonNetworkLauncher.m_onLeftLobby.AddListener(OnLobbyLeft);
                m_photonNetworkLauncher.m_onLeftRoom.AddListener(OnRoomLeft);
            }

            // The reconnection prompt is subscribed whether or not CanConnect is true.
            RegisterToDisconnectionEvents(AskForReconnection);
        }

        private void AskForReconnection()
        {
            // No prompt unless the launcher has connected at least once.
            if (!m_photonNetworkLauncher.isConnectedOnce) return;
            string msg = LocalizationUtil.GetLocalizedString("AssistanceUI", "multiReconnect");
            // The {room} placeholder becomes the room name in bold, or is removed when the name is
            // empty.
            if (msg.Contains("{room}"))
            {
                string roomName = m_photonNetworkLauncher.RoomName;
                msg = msg.Replace("{room}", string.IsNullOrEmpty(roomName) ? "" : $"<b>{roomName}</b>");
            }

            // Spawns a 3D notification. Confirming it calls the launcher's ConnectToLastSession.
            var button = UnityEngine.Object.Instantiate(GlobalManager.Instance.GetResources().notification3D);
            button.GetComponent<Notification3D>().RequestConfirmation(msg, m_photonNetworkLauncher.ConnectToLastSession);
        }

        #endregion

        #region registration
        // register to events to avoid looking for the instance at the start, trigger it to others when the event is triggered

        public bool RegisterToRoomEvents(UnityAction onJoined = null, UnityAction onLeft = null)
        {
            // Null callbacks are skipped, so either event can be subscribed alone. The result is
            // always true, as in every registration method here.
            if (onJoined != null)
                m_onRoomJoined.AddListener(onJoined);
            if (onLeft != null)
                m_onRoomLeft.AddListener(onLeft);
            return true;
        }

        public bool RemoveFromRoomEvents(UnityAction onJoined = null, UnityAction onLeft = null)
        {
            if (onJoined != null)
                m_onRoomJoined.RemoveListener(onJoined);
            if (onLeft != null)
                m_onRoomLeft.RemoveListener(onLeft);
            return true;
        }

        public bool RegisterToLobbyEvents(UnityAction onJoined = null, UnityAction onLeft = null)
        {
            if (onJoined != null)
                m_onLobbyJoined.AddListener(onJoined);
            if (onLeft != null)
                m_onLobbyLeft.AddListener(onLeft);
            return true;
        }

        /// <summary>
        /// Unlike the room and lobby methods, the callback is added without a null check.
        /// </summary>
        public bool RegisterToDisconnectionEvents(UnityAction onDisconnect)
        {
            m_onDisconnected.AddListener(onDisconnect);
            return true;
        }

        public bool RemoveFromDisconnectionEvents(UnityAction onDisconnect)
        {
            m_onDisconnected.RemoveListener(onDisconnect);
            return true;
        }

        #endregion

        #region Launcher events

        /// <summary>
        /// Subscribers, including the reconnection prompt, run first. Then the instance is told it
        /// left the room and the reference is cleared, so SetCurrentPhotonNetworkInstance can
        /// accept a new one.
        /// </summary>
        private void OnDisconnected()
        {
            m_onDisconnected?.Invoke();
            if (m_photonNetworkInstance)
            {
                m_photonNetworkInstance.OnLeftRoom();
                m_photonNetworkInstance = null;
            }
        }

        private void OnRoomJoined()
        {
            m_onRoomJoined?.Invoke();
        }

        private void OnRoomLeft()
        {
            m_onRoomLeft?.Invoke();
            if (m_photonNetworkInstance)
            {
                m_photonNetworkInstance.OnLeftRoom();
                m_photonNetworkInstance = null;
            }
        }

        private void OnLobbyJoined()
        {
            m_onLobbyJoined?.Invoke();
        }


        /// <summary>
        /// Leaving the lobby destroys the instance's whole GameObject instead of calling
        /// OnLeftRoom.
        /// </summary>
        private void OnLobbyLeft()
        {
            m_onLobbyLeft?.Invoke();
            if (m_photonNetworkInstance)
            {
                UnityEngine.Object.Destroy(m_photonNetworkInstance.gameObject);
                m_photonNetworkInstance = null;
            }
        }

        #endregion

        #region network instance 

        /// <summary>
        /// A second instance is rejected: only the passed component is destroyed, not its
        /// GameObject, and the result is false. On success, every player who later joins is sent
        /// the already imported items through the helper.
        /// </summary>
        public bool SetCurrentPhotonNetworkInstance(PhotonNetworkInstanceBehaviour instanceBehaviour)
        {
            if (PhotonNetworkInstance)
            {
                Debug.LogError("Awake :: PhotonNetworkInstance :: One already exists");
                UnityEngine.Object.Destroy(instanceBehaviour);
                return false;
            }

            m_photonNetworkInstance = instanceBehaviour;
            
            // This subscription is never removed here. It goes away only when the instance itself
            // is dropped.
            m_photonNetworkInstance.OnOtherJoiningRoom += (Player player) =>
            {
                m_photonNetworkHelper.SendInitializationOfAlreadyImportedItemsToArrivingUser(player);
            };


            return true;
        }

        /// <summary>
        /// Owned objects get a new network serializable from the helper. For objects owned
        /// elsewhere, the photon view is only mapped to the object's network id.
        /// </summary>
        public bool RegisterInstantiatedObject(
            SerializableObjectBehaviour serializableBehaviour
            , PhotonView photonView)
        {
            if (serializableBehaviour.IsMine)
            {
                if (!m_photonNetworkHelper.InstantiateNewNetworkSerializable(serializableBehaviour, photonView))
                {
                    Debug.LogError($"NetworkInstantiation :: Error while instantiating the Serializable");
                    return false;
                }
            }
            else
            {
                // We can ignore the SerializableObject and register the correct one
                m_photonNetworkHelper.RegisterId(photonView, serializableBehaviour.NetworkObjectId);
            }

            return true;
        }

        public bool RegisterInstantiatedObject(
            Model3dSerializableObjectBehaviour serializableBehaviour
            , PhotonView photonView)
        {
            // Here only the owning master client creates the serializable. Any other case does
            // nothing and still returns true.
            if (serializableBehaviour.IsMine && PhotonNetwork.IsMasterClient)
            {
                if (!m_photonNetworkHelper.InstantiateNewNetworkSerializable(serializableBehaviour, photonView))
                {
                    Debug.LogError($"NetworkInstantiation :: Error while instantiating the Serializable");
                    return false;
                }
            }

            return true;
        }
        

        public bool RegisterInstantiatedObject(
            FormationApiObjectSerializableObjectBehaviour serializableBehaviour
            , PhotonView photonView)
        {
            if (serializableBehaviour.IsMine && PhotonNetwork.IsMasterClient)
            {
                if (!m_photonNetworkHelper.InstantiateNewNetworkSerializable(serializableBehaviour, photonView))
                {
                    Debug.LogError($"NetworkInstantiation :: Error while instantiating the Serializable");
                    return false;
                }
            }

            return true;
        }

        
        /// <summary>
        /// Same flow as the general overload, with logging of the three ownership flags.
        /// </summary>
        public bool RegisterInstantiatedObject(
            FormationUnitSerializableObjectBehaviour serializableBehaviour
            , PhotonView photonView)
        {
            if (serializableBehaviour.IsMine)
            {
                Debug.Log($"[DEBUG][Formation][Multi] Registering FormationUnit. The SerializableBhv is Mine. Is NetworkMine = {serializableBehaviour.IsNetworkMine}; IsOfflineMine = {serializableBehaviour.IsOffLineMine}; IsLearningMine = {serializableBehaviour.IsLearningMine}");
                if (!m_photonNetworkHelper.InstantiateNewNetworkSerializable(serializableBehaviour, photonView))
                {
                    Debug.LogError($"NetworkInstantiation :: Error while instantiating the Serializable");
                    return false;
                }
            }
            else
            {
                Debug.Log($"[DEBUG][Formation][Multi] Registering FormationUnit. The SerializableBhv is NOT Mine. Is NetworkMine = {serializableBehaviour.IsNetworkMine}; IsOfflineMine = {serializableBehaviour.IsOffLineMine}; IsLearningMine = {serializableBehaviour.IsLearningMine}");
                // We can ignore the SerializableObject and register the correct one
                m_photonNetworkHelper.RegisterId(photonView, serializableBehaviour.NetworkObjectId);
            }

            return true;
        }

        #endregion

        #region Environment

        /// <summary>
        /// An unchanged address returns at once. The new address is stored before the menu check,
        /// so it is kept even when no menu is referenced.
        /// </summary>
        public void SetLocalServerIpAddress(string ipAddress)
        {
            // Compare if it's the same before going further
            if (ipAddress == m_localServerIpAddress)
                return;
            m_localServerIpAddress = ipAddress;
            
            if (!m_photonNetworkMenu)
            {
                Debug.LogError("[Network Manager] On Initialization :: No menu referenced");
                return;
            }

            m_photonNetworkMenu.PresetLocalServerIpAddress(m_localServerIpAddress);
        }
        
        #endregion

        #region Destruction of the Object over network

        // Destroy all child, but also self
        public void DestroyRegisteredObject(
            PhotonView photonView,
            SerializableObjectBehaviour serializableBehaviour = null)
        {
            // Does nothing unless connected to a room.
            if (!IsConnectedToRoom)
                return;
            m_photonNetworkHelper.DestroyOverNetwork(photonView, serializableBehaviour);
        }

        #endregion

        /// <summary>
        /// Only clears Initialized. References and event listeners stay in place.
        /// </summary>
        public override void Destroy()
        {
            Initialized = false;
        }

        public SpawnablePrefab GetSpawnablePrefab()
        {
            return m_spawnablePrefab;
        }

        /// <summary>
        /// Returns true when no player in the list has a lower actor number than otherPlayer. For
        /// example, with actors 3 and 5 present, otherPlayer 2 gives true and otherPlayer 4 gives
        /// false, because 3 &lt; 4. An empty list also gives true, and the result is false when not
        /// connected to a room.
        /// </summary>
        public static bool WasOtherPlayerMasterClient(Player otherPlayer)
        {
            if (!IsConnectedToRoom)
                return false;
            int otherPlayerIndex = otherPlayer.ActorNumber;
            foreach (Player player in PhotonNetwork.PlayerList)
            {
                if (player.ActorNumber < otherPlayerIndex) return false;
            }

            return true;
        }
    }
}
