/*
 * Relays API workspace events between Photon clients as RPCs: only the master client sends
 * (workspace initialization, object destruction, serialized messages) to the other players, and
 * only non-master clients act on what they receive by forwarding it to the APIManager. Start must
 * run first, because it fetches the PhotonView and registers this helper with the APIManager;
 * until then every send returns early because the view is null. Clearing is tied both to the
 * APIManager's disconnect event and to the launcher's left-room event, and sends a ClearAPIObject
 * RPC to the other players.
 */
using Photon.Pun;
using Photon.Realtime;
using Script.General.Managers;
using Script.Network.Photon;
using Script.Serialization.Objects;
using UnityEngine;
using ViSuSerializing;
using static Script.Serialization.Objects.SerializableObjectBehaviour;

namespace Script.ViSuAPI {
    /// <summary>
    /// A class to perform network-related functions with the API (e.g. sending and receiving messages).
    /// </summary>
    public class APIPhotonHelper : MonoBehaviour {
        /// <summary>
        /// The generic photon view for the API.
        /// </summary>
        private PhotonView m_photonView;


        /// <summary>
        /// Performs the necessary initial steps for the API's photon helper.
        /// </summary>
        private void Start() {
            m_photonView = GetComponent<PhotonView>();
            GlobalManager.Instance.APIManager.PhotonHelper = this;
            // If user disconnects manually
            GlobalManager.Instance.APIManager.OnAPIDisconnect += OnDisconnect;

            // If Master Participant leaves the room
            GlobalManager.Instance.PhotonNetworkManager.PhotonNetworkLauncher.m_onLeftRoom.AddListener(OnDisconnect);
        }

        public void SendNetworkApiInitialization() {
            if (!CanSendNetworkMessage()) {
                return;
            }
            
            m_photonView.RPC("HandleNetworkApiInitialization", RpcTarget.Others);
        }

        public void SendNetworkApiDestructionMessage(long apiId) {
            if (!CanSendNetworkMessage()) {
                return;
            }
            
            m_photonView.RPC("HandleNetworkApiDestruction", RpcTarget.Others, apiId);
        }

        /// <summary>
        /// The networkId defaults to -1 and reaches the receivers' ExecuteReceivedNetworkMessage
        /// unchanged.
        /// </summary>
        public void SendMessageOverNetwork(Message message, long networkId = -1) {
            if (!CanSendNetworkMessage()) {
                return;
            }
            // The buffer is sized from the message's own size plus a fixed 18 bytes, and
            // Message.Write fills it from offset 0.
            var messageBuffer = new byte[18 + message.GetMessageSize()];
            Message.Write(message, messageBuffer, 0);
            m_photonView.RPC("HandleApiMessageReceived", RpcTarget.Others, messageBuffer, networkId);
        }

        /// <summary>
        /// Send gate: false when the view is missing, the client is not in a room, or it is not the
        /// master client; otherwise true.
        /// </summary>
        private bool CanSendNetworkMessage() {
            if (m_photonView == null) {
                return false;
            }

            if (!PhotonNetworkManager.IsConnectedToRoom)
                return false;
            if (!(PhotonNetwork.IsMasterClient))
                return false;

            // When the view belongs to someone else, Takeover moves ownership to the local player
            // before the RPC; for Fixed and Request only a warning is logged and the method still
            // returns true.
            if (!(m_photonView.IsMine)) {
                switch (m_photonView.OwnershipTransfer) {
                    case OwnershipOption.Fixed:
                        Debug.LogWarning(
                            "TryToNetworkAttach :: OwnershipOption.Fixed is not implemented yet.");
                        break;
                    case OwnershipOption.Takeover:
                        m_photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
                        break;
                    case OwnershipOption.Request:
                        Debug.LogWarning(
                            "TryToNetworkAttach :: OwnershipOption.Request is not implemented yet.");
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Receive gate matching the send side: the master client ignores incoming API RPCs, so
        /// only the other clients apply them.
        /// </summary>
        private bool CanProcessReceivedNetworkMessage() {
            if (!m_photonView) {
                return false;
            }
            if (PhotonNetwork.IsMasterClient) {
                return false;
            }
            
            return true;
        }

        [PunRPC]
        public void HandleApiMessageReceived(byte[] messageBuffer, long networkId) {
            if (!CanProcessReceivedNetworkMessage()) {
                return;
            }
            // A buffer that Message.Read cannot turn into a message leaves it null, and the RPC is
            // then dropped.
            Message.Read(messageBuffer, out var message);
            if (message != null) {
                GlobalManager.Instance.APIManager.ExecuteReceivedNetworkMessage(message, networkId);
            }
        }

        [PunRPC]
        public void HandleNetworkApiInitialization() {
            if (!CanProcessReceivedNetworkMessage()) {
                return;
            }
            GlobalManager.Instance.APIManager.CreateNetworkApiWorkspace();
        }

        [PunRPC]
        public void HandleNetworkApiDestruction(long apiId) {
            if (!CanProcessReceivedNetworkMessage()) {
                return;
            }
            GlobalManager.Instance.APIManager.DestroyObject(apiId);
        }

        /// <summary>
        /// Unlike the send gate, this needs only a live connection, not master status, before
        /// broadcasting ClearAPIObject.
        /// </summary>
        public void OnDisconnect() {
            if (!m_photonView) {
                return;
            }
            if (!PhotonNetwork.IsConnected) {
                return;
            }
            
            if (!(m_photonView.IsMine)) {
                switch (m_photonView.OwnershipTransfer) {
                    case OwnershipOption.Fixed:
                        Debug.LogWarning(
                            "TryToNetworkAttach :: OwnershipOption.Fixed is not implemented yet.");
                        break;
                    case OwnershipOption.Takeover:
                        m_photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
                        break;
                    case OwnershipOption.Request:
                        Debug.LogWarning(
                            "TryToNetworkAttach :: OwnershipOption.Request is not implemented yet.");
                        break;
                }
            }
            m_photonView.RPC("ClearAPIObject", RpcTarget.Others);
        }

        /// <summary>
        /// Has no receive gate, so every client that gets this RPC runs the APIManager's
        /// disconnection handling.
        /// </summary>
        [PunRPC]
        public void ClearAPIObject() {
            GlobalManager.Instance.APIManager.HandleAPIDisconnection();
        }
    }
}
