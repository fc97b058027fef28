/*
 * Sits on a voice prefab and links its AudioSource to the remote-user behaviour whose Id matches
 * the PhotonView's controller actor number. Each frame while voice is recording or speaking, it
 * reports to NotificationManager. When the owner is inactive or no network instance exists, the
 * object destroys itself at Start. AudioHUDBehaviour calls ChangeAudioSourceMuting to mute that
 * remote user.
 */
using Photon.Voice.PUN;
using UnityEngine;

namespace Script.Network.Voice
{
    public class PhotonNetworkLinkBetweenAudioSourceAndDistantUser : MonoBehaviour
    {
        //Je fais le lien entre le photonView du joueur et le photon Voice view du prefab

        [SerializeField] private global::Photon.Pun.PhotonView m_photonView;
        [SerializeField] private AudioSource m_audioSource;
        [SerializeField] private PhotonVoiceView m_photonVoiceView;
        
        void Start()
        {
            // The instance stays null unless the view's owner is active and the network manager
            // exists.
            Photon.PhotonNetworkInstanceBehaviour photonNetworkInstance = null;
            if (m_photonView.IsOwnerActive &&
                Photon.PhotonNetworkManager.Instance)
            {
                photonNetworkInstance = Photon.PhotonNetworkManager.Instance.PhotonNetworkInstance;
            }

            if (!photonNetworkInstance)
            {
                Destroy(gameObject);
                return;
            }

            // When no player matches the actor number, the link is left unset but the object is
            // kept.
            NetworkOtherUserBehaviour otherUserBehaviour = 
                photonNetworkInstance.m_players.Find((x => x.Id == m_photonView.ControllerActorNr) );

            if (otherUserBehaviour)
            {
                otherUserBehaviour.PhotonNetworkLinkBetweenAudioSourceAndDistantUser = this;
                otherUserBehaviour.LinkAudioSourceToThisUser(m_audioSource);
            }

            if (!m_photonVoiceView)
            {
                m_photonVoiceView = GetComponent<PhotonVoiceView>();
            }

            if (!m_photonVoiceView)
            {
                Debug.LogError("[PhotonVoice] No PhotonVoiceView found on the photon voice prefab. Destroying object.");
                Destroy(gameObject);
            }
            
        }

        public bool ChangeAudioSourceMuting()
        {
            // Returns the new state: true means the source is now muted.
            m_audioSource.mute = !m_audioSource.mute;
            return m_audioSource.mute;
        }

        [SerializeField] private bool m_debugIsSpeaking = false;
        private void Update()
        {
            
            // This runs every frame while the view records or speaks, so NotificationManager
            // receives repeated calls.
            if (m_photonVoiceView && (m_photonVoiceView.IsRecording || m_photonVoiceView.IsSpeaking))
            {
                NotificationManager.Get().IsSpeaking(m_photonView.ControllerActorNr);
            }
            else
            {
                m_debugIsSpeaking = false;
            }
        }
    }
}
