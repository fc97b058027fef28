/*
 * Drives one user's entry in the voice HUD. It shows the user name, toggles mute and swaps the
 * mute or unmute sprite. Mute acts either on a remote user's audio source, through
 * PlayerBehaviour's link component, or on the local voice recorder. ChangeImageColour starts a
 * short highlight coroutine that turns on the outline material and the microphone animation.
 * ResetMicrophoneStatusOnChange undoes both when the highlight ends or when mute changes during a
 * highlight. Start must run before any highlight, because it creates the outline material the
 * highlight writes to. Pointer and raycast hover events forward unroll and roll requests to
 * NotificationManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Voice;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Recorder = Photon.Voice.Unity.Recorder;
using Random = System.Random;
using Object = UnityEngine.Object;
using TMPro;
using System.Linq;


namespace Script.Network.Voice
{
    public class AudioHUDBehaviour : Selectable
    {
        [SerializeField] private TextMeshProUGUI m_userNameTextMeshPro;
        
        /// <summary>
        /// Property IDs are cached once for all instances; the outline shader must expose these
        /// three names.
        /// </summary>
        private static readonly int OutlineMaterialColor = Shader.PropertyToID("_OutlineColor");
        private static readonly int IsOutlineEnabled = Shader.PropertyToID("_IsOutlineEnabled");
        private static readonly int OutlineSize = Shader.PropertyToID("_OutlineSize");
        
        public string UserName
        {
            get => m_userNameTextMeshPro.text;
            set => m_userNameTextMeshPro.SetText(value);
        }
        /// <summary>
        /// Only MuteOrUnmute sets this field. The highlight colour, the reset sprite and the world
        /// speaker state all read it, and SpeakerController reads it through IsUserMute to sync a
        /// new speaker's mute.
        /// </summary>
        private bool m_isUserMute = false;

        public bool IsUserMute
        {
            get { return m_isUserMute; }
        }
        
        [SerializeField , Obsolete]
        private SpeakerController m_speakerController;
        
        /// <summary>
        /// After the first MuteOrUnmute call this stays true. Together with m_isSelf it chooses the
        /// branch on later calls.
        /// </summary>
        private bool m_isMicInitialized = false;

        public int UserId { get; set; }
        private bool m_isSelf = false;
        
        public OtherUserBehaviour PlayerBehaviour { get; set; }
        
        [SerializeField] private Sprite m_muteSprite;
        [SerializeField] private Sprite m_unmuteSprite;

        /// <summary>
        /// Length of one highlight in seconds. Each ChangeImageColour call restarts it, so repeated
        /// calls keep the outline lit.
        /// </summary>
        private float m_maxHighlightedTime = 0.15f;
        private IEnumerator m_coroutine;
        /// <summary>
        /// Unscaled seconds elapsed in the current highlight. It is reset to zero on every start
        /// and every reset.
        /// </summary>
        private float m_currentTime = 0.0f;
        private double m_timeDebugOnStart;

        [SerializeField] private Image m_background;
        /// <summary>
        /// Alpha applied by ChangeBackgroundAlpha(true). While the HUD is transparent, hovering
        /// does not unroll it.
        /// </summary>
        [SerializeField] private float m_alphaForTransparent = 0.2f;
        private bool m_isTransparent = false;
        
        [SerializeField] private Image m_microphoneImage;
        [SerializeField] private Color m_microphoneUnmuteInUseColor;
        [SerializeField] private Color m_microphoneMuteInUseColor;
        private bool m_isMicrophoneAnimationPlaying;

        [SerializeField] private Animator m_microphoneAnimator;
        private bool m_isAnimationAlreadyPlaying = false;
        
        private Material m_audioHudOutlineMaterial;
        [SerializeField] private Shader m_outlineShader;
        
        
        
        
        protected override void Start()
        {
            if (!m_background)
            {
                m_background = gameObject.GetComponent<Image>();
            }
            // Each HUD gets its own material instance, so turning one outline on or off does not
            // change the others. It is assigned to the Selectable's image with an outline size of
            // 5.
            Material m_instantiatedMaterial = new Material(m_outlineShader) { name = "Outline Material" };
            m_instantiatedMaterial.SetFloat(OutlineSize , 5.0f);
            image.material = m_instantiatedMaterial;
            m_audioHudOutlineMaterial = m_instantiatedMaterial;
        }

        private void Update()
        {
        }

        //MuteOrUnmute
        public void MuteOrUnmute(Image image)
        {
             // Passed on to ChangeSpriteImage, where it can only override the mute value when
             // true.
             bool noSpeakerController = false;
            
            // A remote user (m_isSelf false) takes this branch on every call. The recorder-toggle
            // branch below is reached only after a first call here has set m_isSelf.
            if (!m_isMicInitialized || !m_isSelf)
            {
                if (PlayerBehaviour)
                {
                    if (PlayerBehaviour.PhotonNetworkLinkBetweenAudioSourceAndDistantUser)
                    {
                        // The link returns the audio source's new mute state, so m_isUserMute
                        // mirrors it directly.
                        m_isUserMute = PlayerBehaviour.PhotonNetworkLinkBetweenAudioSourceAndDistantUser.ChangeAudioSourceMuting();
                    }
                }
                else
                {
                    Debug.LogError("[DEBUG] Old network artifact => need to be removed from project. GameObject is " + gameObject.name) ;
                    
                    Recorder recorderInChildren = VoiceManager.voiceManager.currentRecorder;
                    if (recorderInChildren)
                    {
                        // The state is read before toggling: if the recorder was recording, it now
                        // stops and m_isUserMute becomes true.
                        m_isUserMute = recorderInChildren.IsRecording;
                        recorderInChildren.IsRecording = !recorderInChildren.IsRecording;
                    }
                    
                    // Marks this HUD as the local user, so the next call toggles the recorder
                    // through the else-if branch.
                    m_isSelf = true;
                }

                m_isMicInitialized = true;
            }
            else if (m_isSelf)
            {
                m_isUserMute = VoiceManager.voiceManager.currentRecorder.IsRecording;
                VoiceManager.voiceManager.currentRecorder.IsRecording = !VoiceManager.voiceManager.currentRecorder.IsRecording;
            }
            else
            {
                Debug.LogError("[DEBUG] Old network artifact => need to be removed from project. GameObject is " + gameObject.name) ;
                
                m_isUserMute = m_speakerController.MuteOrUnmuteAudio();
            }


            // A highlight still running when mute changes is stopped and reset at once, so its
            // colour and sprite don't keep showing the old state.
            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
                ResetMicrophoneStatusOnChange();
            }
            
            // The sprite is swapped on the image passed in, which can differ from
            // m_microphoneImage.
            ChangeSpriteImage(image ,m_isUserMute , noSpeakerController);
        }

        //ChangeBackgroundAlpha
        public void ChangeBackgroundAlpha(bool toTransparent)
        {
            
            // Falls back to the Image on this object, because this method can run before Start.
            if (!m_background)
            {
                m_background = gameObject.GetComponent<Image>();
            }
            
            // Only alpha changes; the RGB values are kept, and opaque means alpha 1.
            Color clr = m_background.color;
            
            if (toTransparent)
            {
                m_background.color = new Color(clr.r, clr.g, clr.b, m_alphaForTransparent);
                m_isTransparent = true;
            }
            else
            {
                m_background.color = new Color(clr.r, clr.g, clr.b, 1.0f);
                m_isTransparent = false;
            }
        }

        private void ChangeSpriteImage(Image image ,bool mute , bool noSpeakerController)
        {
            // With noSpeakerController set and no PlayerBehaviour, the stored mute state replaces
            // the argument.
            if (noSpeakerController && !(bool) PlayerBehaviour)
            {
                mute = m_isUserMute;
            }
            
            if (mute)
            {
                image.sprite = m_muteSprite;
                return;
            }

            image.sprite = m_unmuteSprite;
        }

        public void ChangeImageColour()
        {
            // Restarting resets m_currentTime to zero, so the highlight runs a full 0.15 s from
            // this call rather than from the first one.
            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
            }

            m_coroutine = Highlight(m_maxHighlightedTime);

            m_currentTime = 0.0f;

            m_timeDebugOnStart = Time.time;

            StartCoroutine(m_coroutine);
        }

        private IEnumerator Highlight(float time)
        {
            
            // The outline colour follows the current mute state: the mute colour while muted, the
            // unmute colour otherwise.
            if (!m_isAnimationAlreadyPlaying)
            {
                if (PlayerBehaviour)
                    PlayerBehaviour.SetStateOfSpeakerInWorld(true , m_isUserMute);
                
                m_audioHudOutlineMaterial.SetFloat(IsOutlineEnabled, 1.0f);
                if (!m_microphoneAnimator.enabled)
                    m_microphoneAnimator.enabled = true;

                Color color = m_isUserMute ? 
                    m_microphoneMuteInUseColor : m_microphoneUnmuteInUseColor;
                
                // The colour is written only when it differs from the current one.
                if (m_audioHudOutlineMaterial.GetColor(OutlineMaterialColor) != color)
                {
                    m_audioHudOutlineMaterial.SetColor(OutlineMaterialColor , color);
                }
                
                string currentImageMutingString = m_isUserMute ? "MuteMicrophonePlaying" : "UnmuteMicrophonePlaying";
                
                m_microphoneAnimator.Play(currentImageMutingString);
            }

            // Unscaled time keeps the highlight running when timeScale is 0. At 60 fps, 0.15 s
            // takes about nine frames.
            while (m_currentTime < time)
            {
                m_currentTime += Time.unscaledDeltaTime;
                yield return new WaitForEndOfFrame();
                
            }

            ResetMicrophoneStatusOnChange();
        }

        private void ResetMicrophoneStatusOnChange()
        {
            // Restores the Selectable's normal colour and the sprite that matches the mute state.
            m_microphoneImage.color = colors.normalColor;
            m_microphoneAnimator.enabled = false;
            m_audioHudOutlineMaterial.SetFloat(IsOutlineEnabled, 0.0f);
            m_isAnimationAlreadyPlaying = false;
            m_microphoneImage.sprite = m_isUserMute ? m_muteSprite : m_unmuteSprite;
            m_currentTime = 0.0f;
            m_timeDebugOnStart = Time.time;
            // Once the highlight ends, the HUD is allowed to roll back up if it had already rolled
            // before.
            NotificationManager.Get().StartAudioHudRollingProcessIfAlreadyRolled();
            if (PlayerBehaviour)
                PlayerBehaviour.SetStateOfSpeakerInWorld(false , m_isUserMute);
            // A null coroutine tells MuteOrUnmute and ChangeImageColour that no highlight is
            // running.
            m_coroutine = null;
        }

        private bool m_isPlayerBehaviourInitialized = false;
        
        
        /// <summary>
        /// Runs once, on the first hover. A HUD without PlayerBehaviour loses its
        /// OverlayContextualMenuBehaviour component.
        /// </summary>
        private void PlayerBehaviourInitialisation()
        {
            if (!m_isPlayerBehaviourInitialized)
            {
                if (PlayerBehaviour == null)
                {
                    Destroy(GetComponent<OverlayContextualMenuBehaviour>());
                }
                m_isPlayerBehaviourInitialized = true;
            }
        }


        public void OnRaycastHoverBegin()
        {
            PlayerBehaviourInitialisation();
            // Hovering does not unroll a transparent HUD, but a click always unrolls it.
            if (!m_isTransparent)
            {
                NotificationManager.Get().AudioHUDUnroll();
            }
        }
        
        public void OnRaycastHoverClick()
        {
            NotificationManager.Get().AudioHUDUnroll();
        }

        public void OnRaycastHoverEnd()
        {
            NotificationManager.Get().StartAudioHUDRollingProcess();
        }
        
        public void OnRaycastHoverUpdate()
        {
            if (!m_isTransparent)
            {
                NotificationManager.Get().AudioHUDUnroll();
            }
        }

        /// <summary>
        /// The pointer handlers mirror the raycast hover handlers: enter behaves like hover begin,
        /// up like click, and exit like hover end.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            PlayerBehaviourInitialisation();
            if (!m_isTransparent)
            {
                NotificationManager.Get().AudioHUDUnroll();
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            NotificationManager.Get().AudioHUDUnroll();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            NotificationManager.Get().StartAudioHUDRollingProcess();
        }
    }
}
