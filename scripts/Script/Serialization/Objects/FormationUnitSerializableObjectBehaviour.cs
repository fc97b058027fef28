/*
 * Tracks, on the master client, which other players in the room have finished loading this
 * formation unit, by polling them one at a time over Photon RPCs. Each call to
 * CheckForMultiLoading picks the unfinished player whose last query is oldest and, once more than
 * two seconds have passed, sends it AskedForLoadingPercentageRPC. That player replies with
 * RepliedForLoadingPercentageRPC, and a reply of 100 or more marks it as done and shows a
 * notification. Start and OnDestroy add and remove the behaviour from the network helper's
 * formation list. OnNetworkInstantiation prepares the PhotonView, registers it on the master
 * client and then raises OnReadyToTransmit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using Script.Formation;
using Script.Formation.Data;
using Script.General.Managers;
using Script.Network.Photon;
using Sirenix.Utilities;
using UnityEngine;

namespace Script.Serialization.Objects
{
    public class FormationUnitSerializableObjectBehaviour : SerializableObjectBehaviour
    {
        
        /// <summary>
        /// Per remote player, Item1 becomes true once it reports full loading, and Item2 holds the
        /// realtimeSinceStartup of its last query, or 0 if it has not been asked yet.
        /// </summary>
        private Dictionary<Player, (bool, double)> m_loadingStatusForPlayers = new Dictionary<Player, (bool, double)>();
        
        private FormationUnit m_formationUnit = null;

        private List<FormationApiObjectSerializableObjectBehaviour> m_formationUnitSerializableObjectBehaviours =
            new List<FormationApiObjectSerializableObjectBehaviour>();

        private bool m_photonAttached = false;

        /// <summary>
        /// True when the local player is master client of the current room, whichever player owns
        /// the PhotonView.
        /// </summary>
        public override bool IsNetworkMine =>
            PhotonNetworkManager.IsConnectedToRoom
            && PhotonNetwork.CurrentRoom.MasterClientId == PhotonNetwork.LocalPlayer.ActorNumber;

        protected override void Start()
        {
            GlobalManager.Instance.PhotonNetworkManager.PhotonNetworkHelper.AddToFormationSerializableList(this);
            base.Start();
        }


        protected override void Update()
        {
        }

        public bool CheckForMultiLoading()
        {
            // Only the master client polls, and false means there is nothing to wait for.
            if (!PhotonNetworkManager.IsConnectedToRoom || !PhotonNetwork.IsMasterClient)
            {
                return false;
            }

            Player[] players = PhotonNetwork.PlayerList;
            
            List<(Player, double)> playersToSend = new List<(Player, double)>();

            foreach (Player player in players)
            {
                if (!player.Equals(PhotonNetwork.LocalPlayer))
                {
                    // Newly seen players get time 0, so they sort ahead of every player already
                    // asked, and finished players are never queued.
                    if (!m_loadingStatusForPlayers.ContainsKey(player))
                    {
                        m_loadingStatusForPlayers.Add(player, (false, 0));
                        playersToSend.Add((player, 0));
                    }
                    else if (!m_loadingStatusForPlayers[player].Item1)
                    {
                        playersToSend.Add((player, m_loadingStatusForPlayers[player].Item2));
                    }
                }
            }

            // False once no remote player is still loading; otherwise true, even when this call
            // sends nothing.
            if (playersToSend.IsNullOrEmpty())
            {
                return false;
            }

            (Player, double) bestScore = playersToSend.OrderBy(x => x.Item2).First();

            // The list is ordered by last-query time, so with entries at 0 and 5.3 the player at 0
            // is chosen.
            double currentTime = Time.realtimeSinceStartupAsDouble;


            // At most one query every two seconds: last asked at 10.0 and now 11.5 gives 1.5, so
            // nothing is sent. The time is stored before the RPC goes out.
            if (currentTime - bestScore.Item2 > 2f)
            {
                m_loadingStatusForPlayers[bestScore.Item1] = (false, currentTime);
                PhotonView.RPC("AskedForLoadingPercentageRPC", bestScore.Item1);
            }

            return true;
        }

        public void CleanDictionary()
        {
            // Afterwards CheckForMultiLoading re-adds every current player as not yet asked.
            m_loadingStatusForPlayers.Clear();
        }

        protected override void LinkToRecorder(Learning.StepEditionMenu recorder)
        {}

        protected override void UnlinkToRecorder(Learning.StepEditionMenu recorder)
        {}

        public string GetUuid()
        {
            // SetFormationUnit must have been called first.
            return m_formationUnit.InternalResourceFile.GetUuid();
        }

        public void SetFormationUnit(FormationUnit formationUnit)
        {
            m_formationUnit = formationUnit;
        }

        public FormationUnit GetFormationUnit()
        {
            return m_formationUnit;
        }

        protected override IEnumerator OnNetworkInstantiation()
        {
            PhotonView = this.gameObject.GetPhotonView();
            // Either a fresh PhotonView replaces any existing one, or the existing one is
            // configured; with neither, the ViewID wait below is skipped.
            if (m_addPhotonView || PhotonView)
            {
                if (m_addPhotonView)
                {
                    if (PhotonView)
                    {
                        Destroy(PhotonView);
                    }

                    PhotonView = gameObject.AddComponent<PhotonView>();
                }

                PhotonView.OwnershipTransfer = OwnershipOption.Takeover;
                PhotonView.observableSearch = m_observableSearch;

                PhotonView.FindObservables(true);

                // Non-master clients stop here, so they neither register the object nor raise
                // OnReadyToTransmit.
                if (!PhotonNetwork.IsMasterClient)
                    yield break;

                if (!PhotonNetworkManager.Instance.RegisterInstantiatedObject(this, PhotonView))
                {
                    Debug.LogErrorFormat(
                        "NetworkInstantiation :: Error while registering the networked instantiation of object with prefab index {0}",
                        m_prefabToSpawnIndex);
                    // If registration fails, the view is removed and readiness is never signalled.
                    Destroy(PhotonView);
                    yield break;
                }
            }

            // A ViewID of 0 means no id has been assigned yet; the wait is a single two-second
            // pause with no recheck.
            if (PhotonView && PhotonView.ViewID == 0)
            {
                yield return new WaitForSeconds(2f);
            }

            OnReadyToTransmit?.Invoke();
        }

        /// <summary>
        /// Nothing goes through the stream; loading state travels only by RPC.
        /// </summary>
        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
        }

        public bool IsNetworkedAttached()
        {
            return m_photonAttached;
        }

        public void NetworkAttach(bool state)
        {
            m_photonAttached = state;
        }

        public PhotonView GetPhotonView()
        {
            return PhotonView;
        }

        [PunRPC]
        protected override void EventRPC(SerializableObjectEventStateMessage message)
        {
            this.SetObjectEvent(message);
        }
        
        [PunRPC]
        protected void AskedForLoadingPercentageRPC(PhotonMessageInfo info)
        {
            float loadingPercentage = m_formationUnit.LoadingPercentage;
            // Sends the answer only to the player who asked.
            PhotonView.RPC("RepliedForLoadingPercentageRPC", info.Sender, loadingPercentage);
        }

        [PunRPC]
        protected void RepliedForLoadingPercentageRPC(float percentage, PhotonMessageInfo info)
        {
            // Replies under 100 are ignored, so the entry keeps its query time and is asked again
            // after two seconds.
            if (percentage >= 100f)
            {
                if (m_loadingStatusForPlayers.ContainsKey(info.Sender))
                {
                    // Item1 true keeps this player out of all later polling.
                    m_loadingStatusForPlayers[info.Sender] = (true, 0);
                    NotificationManager.Get().CreateTemporaryNotification("User " + info.Sender.NickName + " has finished loading formation " + m_formationUnit.GetName(), 4f);
                }
                else
                {
                    // Reached when the sender has no entry, for example after CleanDictionary.
                    Debug.LogError("[FormationUnit][Networked] Unexpected behaviour : missing player in loadingStatus dictionary");
                }
            }
        }
        
        protected override void OnDestroy()
        {
            // The null checks let teardown go on when the manager or helper is already gone.
            PhotonNetworkManager.Instance?.PhotonNetworkHelper?.RemoveFromFormationSerializableList(this);
            base.OnDestroy();
        }
    }
}
