// Stand-in for Photon.Pun.PhotonNetwork (the Photon PUN library is not here). Photon runs as a single
// offline client: connecting reaches no server, only a local master; the lobby lists the rooms held
// locally; CreateRoom makes a local room this client joins as its master client (actor 1); others never
// join. The state changes at once; the callbacks (MonoBehaviourPunCallbacks) and events raised to this
// client follow on the frame loop, as the real client delivers them from its own dispatch.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        private enum ClientPlace
        {
            Disconnected,
            OnMaster,
            InLobby,
            InRoom
        }

        private const int MAX_VIEW_IDS = 1000;
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static readonly List<Room> s_rooms = new List<Room>();
        private static ClientPlace s_place = ClientPlace.Disconnected;
        private static Room s_currentRoom;
        private static int s_lastViewNumber;

        public static bool AutomaticallySyncScene { get; set; }
        public static int SerializationRate { get; set; } = 10;
        public static int SendRate { get; set; } = 20;
        public static string GameVersion { get; set; }
        public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();
        public static DefaultPool PrefabPool { get; } = new DefaultPool();
        public static Player LocalPlayer { get; } = new Player(-1, true);

        public static string NickName
        {
            get => LocalPlayer.NickName;
            set => LocalPlayer.NickName = value;
        }

        /// <summary>Seconds on the client's clock.</summary>
        public static double Time => s_clock.Elapsed.TotalSeconds;

        public static bool IsConnected => s_place != ClientPlace.Disconnected;
        public static bool InLobby => s_place == ClientPlace.InLobby;
        public static bool InRoom => s_place == ClientPlace.InRoom;
        public static Room CurrentRoom => InRoom ? s_currentRoom : null;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        public static bool IsMasterClient => InRoom && s_currentRoom.MasterClientId == LocalPlayer.ActorNumber;
        public static Player[] PlayerList => InRoom ? s_currentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray() : new Player[0];
        public static Player[] PlayerListOthers => PlayerList.Where(p => p != LocalPlayer).ToArray();

        #region Connection, lobby and rooms

        public static bool ConnectUsingSettings()
        {
            if (IsConnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed: the client is already connected.");
                return false;
            }
            SetPlace(ClientPlace.OnMaster);
            Later(target => target.OnConnectedToMaster());
            return true;
        }

        public static void Disconnect()
        {
            if (!IsConnected) return;
            LeaveCurrentRoom();
            SetPlace(ClientPlace.Disconnected);
            Later(target => target.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }

        public static bool JoinLobby()
        {
            if (s_place != ClientPlace.OnMaster)
            {
                Debug.LogError($"JoinLobby() failed: the client must be on the master server, it is {s_place}.");
                return false;
            }
            SetPlace(ClientPlace.InLobby);
            List<RoomInfo> rooms = s_rooms.Select(r => r.ToLobbyInfo()).ToList();
            Later(target => target.OnJoinedLobby());
            Later(target => target.OnRoomListUpdate(new List<RoomInfo>(rooms)));
            return true;
        }

        public static bool LeaveLobby()
        {
            // Unlike PUN, leaving the lobby here raises no OnLeftLobby callback.
            if (!InLobby) return false;
            SetPlace(ClientPlace.OnMaster);
            return true;
        }

        /// <summary>Creates a local room and joins it as its master client; a name in use is refused.</summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            if (s_place != ClientPlace.OnMaster && s_place != ClientPlace.InLobby)
            {
                Debug.LogError($"CreateRoom() failed: the client must be on the master server or in the lobby, it is {s_place}.");
                return false;
            }
            // PUN accepts a null room name and has the server pick one, and reports a taken name
            // through OnCreateRoomFailed; this stub refuses both with a logged error and false,
            // and raises no failure callback.
            if (string.IsNullOrEmpty(roomName) || s_rooms.Any(r => r.Name == roomName))
            {
                Debug.LogError($"CreateRoom() failed: a room named '{roomName}' can't be created.");
                return false;
            }
            var room = new Room(roomName, roomOptions);
            s_rooms.Add(room);
            EnterRoom(room, true);
            return true;
        }

        /// <summary>Joins a local room by name; only a room that exists and is not full can be joined.</summary>
        public static bool JoinRoom(string roomName)
        {
            Room room = s_rooms.FirstOrDefault(r => r.Name == roomName);
            // A missing or full room gives only a logged error and false here, where PUN calls
            // OnJoinRoomFailed.
            if ((s_place != ClientPlace.OnMaster && s_place != ClientPlace.InLobby) || room == null
                || (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers))
            {
                Debug.LogError($"JoinRoom() failed: room '{roomName}' can't be joined.");
                return false;
            }
            EnterRoom(room, false);
            return true;
        }

        /// <summary>Leaves the room, which closes once empty; the client goes back to the master server.</summary>
        public static bool LeaveRoom()
        {
            if (!InRoom) return false;
            LeaveCurrentRoom();
            SetPlace(ClientPlace.OnMaster);
            Later(target => target.OnLeftRoom());
            Later(target => target.OnConnectedToMaster());
            return true;
        }

        /// <summary>Loads the level through the engine's scene manager.</summary>
        public static void LoadLevel(string levelName) => UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);

        private static void EnterRoom(Room room, bool created)
        {
            LocalPlayer.ActorNumber = room.Players.Count == 0 ? 1 : room.Players.Keys.Max() + 1;
            room.AddPlayer(LocalPlayer);
            if (room.MasterClientId == 0) room.MasterClientId = LocalPlayer.ActorNumber;
            s_currentRoom = room;
            SetPlace(ClientPlace.InRoom);
            if (created) Later(target => target.OnCreatedRoom());
            Later(target => target.OnJoinedRoom());
        }

        private static void LeaveCurrentRoom()
        {
            if (s_currentRoom == null) return;
            s_currentRoom.RemovePlayer(LocalPlayer);
            if (s_currentRoom.PlayerCount == 0) s_rooms.Remove(s_currentRoom);
            s_currentRoom = null;
            LocalPlayer.ActorNumber = -1;
        }

        private static void SetPlace(ClientPlace place)
        {
            s_place = place;
            NetworkingClient.LoadBalancingPeer.Connected = place != ClientPlace.Disconnected;
        }

        #endregion

        #region Network objects and events

        /// <summary>Instantiates a prefab (by name, see PrefabPool) in the room, owned by this client.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError($"PhotonNetwork.Instantiate('{prefabName}') failed: the client is not in a room.");
                return null;
            }
            // The group and data arguments are ignored in this stub, so
            // PhotonView.InstantiationData is never set, unlike PUN.
            GameObject instance = PrefabPool.Instantiate(prefabName, position, rotation);
            if (!instance) return null;
            PhotonView[] views = instance.GetComponentsInChildren<PhotonView>(true);
            foreach (PhotonView view in views)
            {
                view.ViewID = NextViewId();
                view.SetCreator(LocalPlayer.ActorNumber);
            }
            var info = new PhotonMessageInfo(LocalPlayer, Time, views.FirstOrDefault());
            foreach (IPunInstantiateMagicCallback callback in instance.GetComponents<MonoBehaviour>().OfType<IPunInstantiateMagicCallback>())
                callback.OnPhotonInstantiate(info);
            return instance;
        }

        public static void Destroy(GameObject targetGo)
        {
            // PUN's Destroy checks that this client owns the object or is the master client, and
            // removes it on every client; this stub only destroys it locally, with no check.
            if (targetGo) Object.Destroy(targetGo);
        }

        /// <summary>Gives the view a free id of this client's range; only in a room.</summary>
        public static bool AllocateViewID(PhotonView view)
        {
            if (!InRoom || !view) return false;
            view.ViewID = NextViewId();
            view.SetCreator(LocalPlayer.ActorNumber);
            return true;
        }

        private static int NextViewId()
        {
            int actor = Math.Max(1, LocalPlayer.ActorNumber);
            for (int attempt = 0; attempt < MAX_VIEW_IDS; attempt++)
            {
                s_lastViewNumber = s_lastViewNumber % (MAX_VIEW_IDS - 1) + 1;
                int id = actor * MAX_VIEW_IDS + s_lastViewNumber;
                if (!PhotonView.Find(id)) return id;
            }
            throw new InvalidOperationException("No free view id is left.");
        }

        /// <summary>Raises an event in the room: it reaches this client's EventReceived handlers (on
        /// the frame loop) when its receivers include this client.</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                Debug.LogWarning($"RaiseEvent({eventCode}) failed: the client is not in a room.");
                return false;
            }
            // sendOptions and the caching settings of raiseEventOptions are ignored here, unlike
            // PUN.
            raiseEventOptions ??= new RaiseEventOptions();
            bool toThisClient = raiseEventOptions.TargetActors != null
                ? raiseEventOptions.TargetActors.Contains(LocalPlayer.ActorNumber)
                : raiseEventOptions.Receivers == ReceiverGroup.All
                  || (raiseEventOptions.Receivers == ReceiverGroup.MasterClient && IsMasterClient);
            if (toThisClient)
            {
                var photonEvent = new EventData { Code = eventCode, Sender = LocalPlayer.ActorNumber, CustomData = eventContent };
                Post(() => NetworkingClient.ReceiveEvent(photonEvent));
            }
            return true;
        }

        #endregion

        #region Dispatch

        /// <summary>Tells every active and enabled MonoBehaviourPunCallbacks, on the frame loop.</summary>
        private static void Later(Action<MonoBehaviourPunCallbacks> callback)
        {
            Post(() =>
            {
                foreach (MonoBehaviourPunCallbacks target in Object.FindObjectsOfType<MonoBehaviourPunCallbacks>())
                    if (target && target.isActiveAndEnabled) callback(target);
            });
        }

        private static void Post(Action action)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context == null) action();
            else context.Post(_ => action(), null);
        }

        #endregion
    }
}
