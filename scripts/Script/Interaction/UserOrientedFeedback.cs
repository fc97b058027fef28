/*
 * Plays optional sound, haptic and color feedback when a control is clicked, and undoes it on
 * stop. Start checks each channel once and turns off any that cannot work: sound with no clip
 * anywhere, haptics outside VR mode, and visual with no target Image. OnClickFeedbacks runs the
 * enabled channels, can swap in a one-off clip or Renderer, and sets an in-use flag. StopFeedbacks
 * restores the saved clip and color and clears that flag. m_audioClip and m_standardColor are the
 * saved values shared by the two calls.
 */
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;

namespace Script.Interaction
{
    public class UserOrientedFeedback : MonoBehaviour
    {
        public bool m_useSoundFeedback;
        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private AudioSource m_audioSource;

        public bool m_useHapticsFeedback;
        [SerializeField] private float m_amplitude = 0.25f;
        [SerializeField] private float m_frequency = 200;
        [SerializeField] private float m_duration = 0.5f;

        public bool m_useVisualFeedback;
        [SerializeField] private Image m_target;
        [SerializeField] private Color m_feedbackColor = Color.green;
        [SerializeField] private Color m_standardColor;

        /// <summary>
        /// When true, a click during active feedback first stops it and then plays it again; when
        /// false, that click is ignored until StopFeedbacks runs.
        /// </summary>
        [SerializeField] private bool m_allowDoubleClicking = true;
        
        private bool m_currentlyInUse;

        private void Start()
        {
            InitializationOfSoundFeedback();

            InitializationOfHapticsFeedback();

            InitializationOfVisualFeedback();
        }

        private void InitializationOfVisualFeedback()
        {
            if (m_useVisualFeedback)
            {
                if (!m_target)
                {
                    Debug.LogWarningFormat("We want to have a visual feedback but didn't define a target.");
                    m_useVisualFeedback = false;
                    return;
                }
                
                // Caches the Image's starting color so StopFeedbacks has a color to restore even
                // before the first click.
                m_standardColor = m_target.color;
            }
        }

        private void InitializationOfHapticsFeedback()
        {
            if (m_useHapticsFeedback)
            {
                // The channel stays off for the component's lifetime, so entering VR mode later
                // does not turn it back on here.
                if (!InputManager.IsVRMode())
                {
                    m_useHapticsFeedback = false;
                }
            }
        }

        private void InitializationOfSoundFeedback()
        {
            if (m_useSoundFeedback)
            {
                if (!m_audioSource)
                {
                    // A missing source is created on this GameObject, so sound is turned off only
                    // when neither the serialized clip nor the source's own clip exists.
                    m_audioSource = gameObject.AddComponent<AudioSource>();
                }

                if (!m_audioClip && !m_audioSource.clip)
                {
                    Debug.LogWarningFormat("We want to have a sound feedback but didn't define an audio clip.");
                    m_useSoundFeedback = false;
                }
                else
                {
                    if (m_audioClip)
                    {
                        m_audioSource.clip = m_audioClip;
                    }
                }
            }
        }

        public void OnClickFeedbacks(VSHand hand = null, Renderer rendTarget = null, AudioClip audioClip = null)
        {
            if (m_currentlyInUse)
            {
                if (m_allowDoubleClicking)
                {
                    StopFeedbacks(hand, rendTarget, audioClip);
                }
                else
                {
                    return;
                }
            }
                
            
            if (m_useSoundFeedback)
            {
                if (audioClip)
                {
                    // Stores the source's default clip the first time an override arrives, so
                    // StopFeedbacks can put it back.
                    if (!m_audioClip)
                    {
                        m_audioClip = m_audioSource.clip;
                    }
                    
                    m_audioSource.clip = audioClip;
                }
                
                m_audioSource.Play();
            }

            if (m_useHapticsFeedback && InputManager.IsVRMode())
            {
                if (hand)
                {
                    hand.TriggerHapticPulse(m_duration, m_frequency, m_amplitude);
                }
                else
                {
                    // Without a given hand, both player hands get the same pulse.
                    VSPlayer.Instance.leftHand.TriggerHapticPulse(m_duration, m_frequency, m_amplitude);
                    VSPlayer.Instance.rightHand.TriggerHapticPulse(m_duration, m_frequency, m_amplitude);
                }
            }

            if (m_useVisualFeedback)
            {
                if (rendTarget)
                {
                    // Captures the current color before tinting; because a repeated click stops
                    // first, this reads the restored color and not the feedback color.
                    m_standardColor = rendTarget.material.color;
                    rendTarget.material.color = m_feedbackColor;
                }
                else
                {
                    m_standardColor = m_target.color;
                    m_target.color = m_feedbackColor;
                }
            }

            m_currentlyInUse = true;
        }

        public void StopFeedbacks(VSHand hand = null, Renderer rendTarget = null, AudioClip audioClip = null)
        {
            if (m_useSoundFeedback)
            {
                // Putting the default clip back undoes any per-click override.
                m_audioSource.Stop();
                if (m_audioClip)
                {
                    m_audioSource.clip = m_audioClip;
                }
            }

            if (m_useVisualFeedback)
            {
                // This must be the renderer tinted at click time; otherwise the Image target is
                // reset instead and the renderer keeps the feedback color.
                if (rendTarget)
                {
                    rendTarget.material.color = m_standardColor;
                }
                else
                {
                    m_target.color = m_standardColor;
                }
            }

            m_currentlyInUse = false;
        }
    }
}
