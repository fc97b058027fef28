// Stand-in for Photon.Pun.MonoBehaviourPunCallbacks (the Photon PUN library is not here): every active
// and enabled one is told of the client's connection, lobby and room events (see PhotonNetwork).
using System.Collections.Generic;
using Photon.Realtime;

namespace Photon.Pun
{
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }
}
