/*
 * Networked avatar for a user in a Photon room, added to the network instance's player list on
 * Start. The owned copy parents itself under the local VSPlayer and destroys its name, head,
 * hands, keyplan hint and API camera. Remote copies hide and lock their API camera, copy the local
 * camera's field of view, and join a static list shared by every instance. The API manager is
 * notified on that join and again on destroy. Update runs one-time initialization through
 * PlayerUpdate and, for remote copies, interpolates the avatar and repositions the name.
 */
using System.Collections.Generic;
using Photon.Pun;
using Script.General.Managers;
using Script.Interaction;
using Script.Interfaces;
using Script.Network.Photon;
using Script.Util;
using Script.GalmeNoAPI;
using Script.ViSuAPI;
using UnityEngine;
using VS.Util;

namespace Script
{
    public class NetworkOtherUserBehaviour : OtherUserBehaviour, IItemVignettable
    {
        [SerializeField] private APICamera m_myApiCamera;

        public APICamera MyApiCamera => m_myApiCamera;

        /// <summary>
        /// Static, so one list is shared by every instance; the Contains check in Start keeps each
        /// remote camera in it at most once.
        /// </summary>
        private static List<APICamera> s_allNetworkOtherUsersApiCameras = new List<APICamera>();

        public static List<APICamera> AllNetworkOtherUsersApiCameras => s_allNetworkOtherUsersApiCameras;

        /// <summary>
        /// True when not in a room at all, or when this copy is owned locally.
        /// </summary>
        public bool IsSelf => !PhotonNetwork.InRoom || m_photonView.IsMine;
        
        
        protected override void Start()
        {
            // The condition also assigns m_networkInstance. If the manager or its instance is
            // missing, the object is destroyed before base.Start runs and before it is registered
            // as a player.
            if (!PhotonNetworkManager.Instance || !(m_networkInstance = PhotonNetworkManager.Instance.PhotonNetworkInstance))
            {
                Debug.LogError("Start :: Photon User Initializer :: No instance of PhotonNetwork found");
                Destroy(gameObject);
                return;
            }
            // Registration and the list-change notification happen before base.Start.
            m_networkInstance.m_players.Add(this);
            PhotonNetworkInstanceBehaviour.InvokeOnChangeToListPlayersInRoom();
            
            base.Start();

            if (m_photonView.IsMine)
            {
                name = "OwnNetworkUserBehaviour";

                // OWN
                transform.SetParent(VSPlayer.Instance.transform);
                // Zeroing the local pose makes the owned copy sit exactly on the player.
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;

                CleanAllUselessObjects();
            }
            else
            {
                m_myApiCamera.HideRepresentation();
                m_myApiCamera.LockRepresentation();
                // The field of view is copied once here and does not follow later camera changes.
                m_myApiCamera.Fov = VSPlayer.Instance.GetCurrentCamera().fieldOfView;
                
                if (!s_allNetworkOtherUsersApiCameras.Contains(m_myApiCamera))
                {
                    s_allNetworkOtherUsersApiCameras.Add(m_myApiCamera);
                    GlobalManager.Instance.APIManager.OnChangeToListSavableObject();
                }
            }


            
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // List.Remove just returns false for a camera that was never added, such as the owned
            // copy's. The notification is sent either way.
            s_allNetworkOtherUsersApiCameras.Remove(m_myApiCamera);
            GlobalManager.Instance.APIManager.OnChangeToListSavableObject();
        }

        private void CleanAllUselessObjects()
        {
            m_nameTextMesh.gameObject.SetActive(false);
            GameObjectUtil.Destroy(m_realHead.gameObject);
            GameObjectUtil.Destroy(m_realLeftHand.gameObject);
            GameObjectUtil.Destroy(m_realRightHand.gameObject);
            GameObjectUtil.Destroy(m_keyplanHint.gameObject);
            GameObjectUtil.Destroy(m_myApiCamera.gameObject);
        }

        protected override void Update()
        {
            // Outside a room nothing runs, not even the one-time initialization in PlayerUpdate.
            if (!PhotonNetwork.InRoom) return;
            
            PlayerUpdate();
            
            // NOT Owner
            if (m_photonView.IsMine) return;
            // Only remote copies reach this point, and they interpolate only once an avatar
            // instance exists and interpolation is enabled.
            if (m_readyPlayerMeAvatarInstance && m_interpolateMovements)
            {
                InterpolateBetweenCurrentPosAndLastPosition();
                ReplaceName();
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        protected override void PlayerUpdate()
        {
            // The m_isInitialized flag makes this block run once. Only the owned copy sets its
            // company name and calls OnJoiningRoom; every copy then fires m_onInitializationEnded.
            if (!m_isInitialized)
            {
                if (m_photonView.IsMine)
                {
                    if (PhotonNetworkManager.Instance)
                    {
                        m_companyNameTextMesh.text = VSPlayer.Instance.UserCompanyName;
                    }

                    m_networkInstance.OnJoiningRoom();
                }

                m_isInitialized = true;
                m_onInitializationEnded?.Invoke();
            }
        }

        public void DisplayAvatar(bool needToDisplay)
        {
            AvatarManager.DisplayAvatar(m_readyPlayerMeAvatarInstance, needToDisplay);
        }

        /// <summary>
        /// These overrides only forward to the base handlers, and their [PunRPC] attribute marks
        /// them as Photon RPC targets on this class.
        /// </summary>
        [PunRPC]
        protected override void OnNetworkedRaycastBegin(PhotonNetworkHand.SerializableRaycast raycast)
        {
            base.OnNetworkedRaycastBegin(raycast);
        }

        [PunRPC]
        protected override void OnNetworkedRaycastEnd(PhotonNetworkHand.SerializableRaycast raycast)
        {
            base.OnNetworkedRaycastEnd(raycast);
        }

        [PunRPC]
        protected override void OnNetworkedRaycastPress(PhotonNetworkHand.SerializableRaycast raycast)
        {
            base.OnNetworkedRaycastPress(raycast);
        }

        [PunRPC]
        protected override void OnNetworkedRaycastUpdate(PhotonNetworkHand.SerializableRaycast raycast)
        {
            base.OnNetworkedRaycastUpdate(raycast);
        }
    }
}
