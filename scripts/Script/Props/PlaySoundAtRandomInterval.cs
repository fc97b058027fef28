/*
 * Plays a random clip from the list through the attached AudioSource, then reschedules itself with
 * Invoke so that a new clip starts once the previous clip's length plus a gap has passed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Props
{
    [RequireComponent(typeof(AudioSource))]
    public class PlaySoundAtRandomInterval : MonoBehaviour
    {
        [SerializeField] private AudioSource m_audioSource;
        
        [SerializeField] private List<AudioClip> m_clips;
        
        [SerializeField] private float DelayBetweenClips;
        [SerializeField] private bool RandomizeDelayBetweenClips;
        [SerializeField] private float MaxDelay;

        private float m_volume;

        private void GetAudioClip()
        {
            if (!m_audioSource)
            {
                m_audioSource = GetComponent<AudioSource>();
            }
        }

        private void Awake()
        {
            GetAudioClip();
            m_volume = m_audioSource.volume;
            
            RandomizeClip();
        }

        private void RandomizeClip()
        {
            var c = SelectRandomClip();
            
            m_audioSource.PlayOneShot(c);
            
            var d = ComputeDelay();
            // Random mode uses a gap between 1 and MaxDelay seconds; otherwise the fixed
            // DelayBetweenClips is used.
            var delta = RandomizeDelayBetweenClips ? d : DelayBetweenClips;

            // Scaled from the volume saved in Awake rather than the current one, so it never
            // compounds: a base of 0.8 gives 0.2 to 0.8.
            m_audioSource.volume = Random.Range(0.25f, 1.0f) * m_volume;
            Invoke(nameof(RandomizeClip), c.length + delta);
        }

        private float ComputeDelay()
        {
            return Random.Range(1f, MaxDelay);
        }

        private AudioClip SelectRandomClip()
        {
            // The int overload excludes the upper bound, which gives indices 0 to Count - 1.
            return m_clips[Random.Range(0, m_clips.Count)];
        }
    }
};
