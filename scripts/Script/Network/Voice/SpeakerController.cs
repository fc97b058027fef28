/*
 * Attaches a voice speaker to the matching remote user and keeps its audio mute toggleable. While
 * unparented, each frame it parses the speaker actor's nickname as a user id and finds the
 * OtherUserBehaviour with that Id. It then reparents itself at that user's origin and copies mute
 * from the user's HUD entry. Once parented, Update does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Voice;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace Script.Network.Voice
{
    
    public class SpeakerController : MonoBehaviour
    {
        [FormerlySerializedAs("speaker")] [SerializeField] private Speaker m_speaker;
        [FormerlySerializedAs("audio")] [SerializeField] private AudioSource m_audio;
        public AudioSource AudioSource => m_audio;

        private NotificationManager m_notificationManager;

        void Start()
        {
            m_notificationManager = NotificationManager.Get();
        }

        [FormerlySerializedAs("isForMeeting")] [SerializeField] private bool m_isForMeeting = false;
        private IEnumerator m_coroutine;
        private float m_periodicalTime = 1.5f;
        private float m_currentTime = 0.0f;
        
        void Update()
        {
            if (!transform.parent)
            {
                int playerIndex;
                // A nickname that is not a number skips this frame, and the lookup repeats on the
                // next one.
                if (!int.TryParse(m_speaker.Actor.NickName, out playerIndex))
                    return;

                OtherUserBehaviour ghost = null;
                // Find matches on Id, not on list position, so any id is looked up while other
                // users exist.
                if (OtherUserBehaviour.OtherUsers.Count > 0)
                {
                    ghost = OtherUserBehaviour.OtherUsers.Find(x => x.Id == playerIndex) ;
                    if (ghost)
                    {
                        // Parenting sets transform.parent, which ends the per-frame lookup from
                        // the next frame on.
                        transform.parent = ghost.transform;
                        transform.localPosition = Vector3.zero;
                        Debug.Log("Speaker linked to existing ghost");
                    }
                }

                if (ghost)
                {
                     AudioHUDBehaviour audioHUDBehaviour =
                         NotificationManager.Get().ListHUDBehaviours.Find(x => x.PlayerBehaviour == ghost);
                     if (audioHUDBehaviour)
                     {
                         // Copying the HUD's state keeps a user who was muted before this speaker
                         // appeared muted.
                         m_audio.mute = audioHUDBehaviour.IsUserMute;
                     }
                }
                
            }
        }

        public bool MuteOrUnmuteAudio()
        {
            if (m_audio)
            {
                m_audio.mute = !m_audio.mute;
                return m_audio.mute;
            }

            // Without an AudioSource the method returns false, which callers read as unmuted.
            return false;
        }
    }
}
