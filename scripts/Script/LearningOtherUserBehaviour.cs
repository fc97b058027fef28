/*
 * Represents another user in a learning session. Its state comes either from learning messages,
 * whose inner player state is handed to the base setters, or from the Photon stream. The photon
 * view is looked up only once the SerializableObjectBehaviour raises OnReadyToTransmit. Awake
 * subscribes to that event and OnDestroy unsubscribes. InitializePlayer, PlayerUpdate and
 * AddNetworkHands are overridden empty, so those base steps do nothing here.
 */
using Photon.Pun;
using Script.Learning.GH;
using Script.Serialization.Objects;
using UnityEngine;
using UnityEngine.Events;
using VS.Util;

namespace Script
{
    public class LearningOtherUserBehaviour : OtherUserBehaviour
    {
        public PhotonView PhotonView { get; set; }

        public int LearningId { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            
            SerializableObjectBehaviour serializable = GetComponent<SerializableObjectBehaviour>();
            // The handler is attached before control is released, so it still runs if the release
            // raises OnReadyToTransmit straight away.
            serializable.OnReadyToTransmit += InitializePhotonView;
            serializable.ReleaseControlOverSerialization();
        }

        private void InitializePhotonView()
        {
            // PhotonView.Get returns the PhotonView serving this component's GameObject.
            m_photonView = PhotonView.Get(this);
        }

        /// <summary>
        /// This only stores the id; nothing else is set up here.
        /// </summary>
        public void Initialize(int id)
        {
            LearningId = id;
        }
        
        public void SetLearningUpdate(LearningPlayerStateUpdateMessage playerStateUpdateMessage)
        {
            SetPlayerUpdate(playerStateUpdateMessage.PlayerUpdateState);
        }

        public void SetLearningDescription(LearningPlayerDescriptionStateMessage playerDescriptionStateMessage,
            string localPath)
        {
            SetPlayerDescription(playerDescriptionStateMessage.PlayerDescriptionState, localPath);
        }
        
        protected override void InitializePlayer()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            SerializableObjectBehaviour serializable = GetComponent<SerializableObjectBehaviour>();
            serializable.OnReadyToTransmit -= InitializePhotonView;
        }

        protected override void PlayerUpdate()
        {
        }
        
        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // The owner writes the update and then the description. Remote copies read them back
            // in that same order, so the two sides must stay in step.
            if (info.photonView.IsMine)
            {
                stream.SendNext(GetLastUpdate());
                stream.SendNext(GetLastDescription());
            }
            else
            {
                VSPlayer.PlayerUpdateStateMessage playerUpdateState = (VSPlayer.PlayerUpdateStateMessage) stream.ReceiveNext();
                SetPlayerUpdate(playerUpdateState);
                VSPlayer.PlayerDescriptionStateMessage playerDescriptionState = (VSPlayer.PlayerDescriptionStateMessage) stream.ReceiveNext();
                // The stream carries no local path, so an empty one is passed.
                SetPlayerDescription(playerDescriptionState, "");
            }
        }
        
        public override void LinkAudioSourceToThisUser(AudioSource audioSource)
        {
            base.LinkAudioSourceToThisUser(audioSource);
            // The voice handler is added only when an avatar animator exists.
            if (m_avatarAnimator)
            {
                AddVoiceHandlerToAvatar(m_avatarAnimator.gameObject);
            }
        }

        /// <summary>
        /// Besides the base reset, this drops the last two stored player updates, so later updates
        /// start from nothing.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_lastPlayerUpdate = null;
            m_secondToLastPlayerUpdate = null;
        }

        protected override void AddNetworkHands()
        {
            
        }
    }
}
