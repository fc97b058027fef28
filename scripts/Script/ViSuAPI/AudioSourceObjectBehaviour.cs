/*
 * Drives an audio object placed in the scene. It mirrors volume, looping, range and play-on-start
 * onto a Unity AudioSource, loads the clip from a file path through FileLoaderManager, and keeps
 * the RvAudioSourceItem session record in step. Setting DefaultAudioGlobalPath stops playback,
 * releases the old clip usage and starts an asynchronous load. Init pushes the stored values onto
 * the source in one pass. The contextual menu, the play and stop buttons and the edition panel are
 * switched in step, and edition opens and closes after a 0.1 s delay while the pushing button is
 * disabled. Formation episode events hide and show the canvas: they are subscribed in Start and
 * unsubscribed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Script.General;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interfaces;
using UnityEngine;
using UnityEngine.Events;
using Script.Vignettes;
using Unity.Mathematics;
using UnityEngine.Networking;
using ViSuSerializing;
using Debug = UnityEngine.Debug;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class AudioSourceObjectBehaviour : APISavableObject, IAPIContextMenuGizmoable
    {

        [SerializeField] private SoundEditionMenu m_soundPanel;
        [SerializeField] private PushingButtonBehaviour m_pushingButton;
        [SerializeField] private GameObject m_canvas;
        [SerializeField] private GameObject m_miniature;
        [SerializeField] private AudioSource m_audioSource;
        [SerializeField] private DefaultSelectionnable m_defaultSelectionnable;
        [SerializeField] private GameObject m_contextualMenu;
        
        /// <summary>
        /// Session record for this object, created on the first ToItem call. The ObjectName setter
        /// and HandleFormationInitialization tolerate it being null.
        /// </summary>
        public RvAudioSourceItem Item;

        /// <summary>
        /// Volume on the scale the Volume setter divides by 200, so the default 50 gives an
        /// AudioSource volume of 0.25 and 200 gives Unity's full volume of 1.
        /// </summary>
        private float m_volume = 50f;

        /// <summary>
        /// Distance in Unity units, passed unchanged to AudioSource.maxDistance.
        /// </summary>
        private float m_maxDistance = 10f;

        public List<string> AudioList = new List<string>();
        private string m_description;

        #region Getters/Setters

        public string ObjectName
        {
            get => name;
            set
            {
                name = value;
                // A rename reaches the session item and its vignettes only when an item already
                // exists.
                Item?.SetNameAndUpdateVignettes(name);
            }
        }

        public string Description
        {
            get => m_description;
            set => m_description = value;
        }
        [SerializeField] private GameObject m_playSoundButton;

        private bool m_isMiniatureIcon;
        
        public bool IsMiniatureIcon
        {
            get => m_isMiniatureIcon;
            set => m_isMiniatureIcon = value;
        }

        private bool m_isLooping;

        public bool IsLooping
        {
            get => m_isLooping;
            set
            {
                m_isLooping = value;
                // Applied at once, so a clip that is already playing changes its looping straight
                // away.
                m_audioSource.loop = IsLooping;
            }
        }

        private bool m_is3D;

        public bool Is3D
        {
            get => m_is3D;
            set => m_is3D = value;
        }

        private bool m_playOnStart;

        public bool PlayOnStart
        {
            get => m_playOnStart;
            set
            {
                m_playOnStart = value;
                // Unity does not replay on awake for an object that is already live.
                // TryLoadingAudioClip reads this flag after each load and starts playback itself.
                m_audioSource.playOnAwake = m_playOnStart;
            }
        }

        public float Volume
        {
            get => m_volume;
            set
            {
                m_volume = value;
                // Example: Volume 100 gives 100 / 200 = 0.5 on the AudioSource.
                m_audioSource.volume = Volume/200;
            }
        }

        public float MaxDistance
        {
            get => m_maxDistance;
            set
            {
                m_maxDistance = value;
                m_audioSource.maxDistance = MaxDistance;
            }
        }

        public string DefaultAudioGlobalPath
        {
            // Returns an empty string rather than null when no path has been set.
            get => !string.IsNullOrEmpty(m_defaultAudioGlobalPath) ? m_defaultAudioGlobalPath :"";
            set
            {
                // A null or empty path is refused with a warning, and the current clip and path
                // stay as they were.
                if (string.IsNullOrEmpty(value))
                {
                    Debug.LogWarning("[AudioSource] Set audio path to empty is not allowed");
                    return;
                }
                if(m_audioSource.isPlaying)
                    m_audioSource.Stop();
                // Usage is released only when a clip was actually obtained, so each release pairs
                // with a GetClipAndAddUsage call.
                if (m_clipToPlay != null)
                    FileLoaderManager.Instance.RemoveClipUsage(m_defaultAudioGlobalPath);
                // Cleared before the new load so PlayClip cannot replay the old clip while the new
                // one is still loading.
                m_clipToPlay = null;
                m_defaultAudioGlobalPath = value;
                TryLoadingAudioClip();
            }
        }

        #endregion

        /// <summary>
        /// async void, so callers cannot await it: the clip is assigned after the setter or Init
        /// has returned.
        /// </summary>
        private async void TryLoadingAudioClip()
        {
            FileInfo info = new FileInfo(m_defaultAudioGlobalPath);
            // When the file does not exist, nothing is loaded and m_clipToPlay stays null, so
            // PlayClip only resets the buttons.
            if (info.Exists)
            {
                m_clipToPlay = await FileLoaderManager.Instance.GetClipAndAddUsage(m_defaultAudioGlobalPath);
                m_audioSource.clip = m_clipToPlay;
                // Play-on-start is honoured here, once the clip has arrived, and only if the
                // source is not already playing.
                if (m_audioSource.playOnAwake && !m_audioSource.isPlaying)
                    m_audioSource.Play();
            }
        }


        public override APIObjectType GetAPIType()
        {
            return APIObjectType.AudioSource;
        }


        /// <summary>
        /// Reapplies the stored volume, loop and max distance, then loads the clip from the stored
        /// path. playOnAwake is not set here; it comes only from the PlayOnStart setter.
        /// </summary>
        public void Init()
        {
            
            m_audioSource.volume = Volume / 200;
            m_audioSource.loop = IsLooping;
            m_audioSource.maxDistance = MaxDistance;
            TryLoadingAudioClip();
        }

        private void Start()
        {
            // Falls back to the component on the same GameObject when none is assigned in the
            // inspector.
            if (!m_defaultSelectionnable)
                m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();

            // These are static events, so the matching unsubscriptions in OnDestroy keep them from
            // calling into a destroyed object.
            Formation.Data.FormationUnit.OnFormationEpisodeLaunched += HideRepresentation;
            Formation.Data.FormationUnit.OnFormationEpisodeStopped += ShowRepresentation;
            HandleFormationInitialization();
            
        }

        public override void HandleFormationInitialization()
        {
            RvAudioSourceItem saveItem = Item;
            if (saveItem?.FormationData != null)
            {
                // Objects that carry formation data get the Default trash type.
                m_defaultSelectionnable.m_trashType = DefaultSelectionnable.TrashableType.Default;
            }
        }

        private string m_defaultAudioGlobalPath;
        public AudioClip m_clipToPlay;


        private void OnDestroy()
        {
            
            // The object is removed from the workspace first, then its clip usage and vignette are
            // released, and the formation events are unsubscribed last.
            ApiWorkspaceV2.RemoveApiObject(ID, false);
            OnWorldDestruction();
            Formation.Data.FormationUnit.OnFormationEpisodeLaunched -= HideRepresentation;
            Formation.Data.FormationUnit.OnFormationEpisodeStopped -= ShowRepresentation;
        }

        private void OnDetachedFromHand()
        {
            UpdateSession();
        }

        public override void OnWorldDestruction()
        {
            // Uses the getter, so an object that never had a path releases the empty string.
            FileLoaderManager.Instance.RemoveClipUsage(DefaultAudioGlobalPath);
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(gameObject);
        }

        public override void UpdateSession()
        {
            // The path is pushed to the item only when it has changed.
            if (Item.AudioFileGlobalPath != m_defaultAudioGlobalPath)
                Item.UpdateDefaultAudioPath(m_defaultAudioGlobalPath);
            // Reports REMOVE when the selection component has been destroyed, and UPDATE
            // otherwise.
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(
                Item, m_defaultSelectionnable.IsDestroyed()
                    ? SessionManager.ActionType.REMOVE
                    : SessionManager.ActionType.UPDATE
            );
        }

        public void AddToSession()
        {
            // Makes sure Item exists before the ADD is sent.
            ToItem();
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(
                Item, SessionManager.ActionType.ADD);
        }


        public override RvDEItemAPI ToItem()
        {
            // Created lazily; later calls return the same instance.
            if (Item == null) Item = new RvAudioSourceItem(this);

            return Item;
        }

        public override void RemoveFromSessionManager(bool saveSession = true)
        {
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.REMOVE);
        }
        public override void HideRepresentation()
        {
            // Hiding affects only the canvas. Showing it again also closes the edition panel,
            // hides the contextual menu and shows the miniature, which resets the resting look.
            m_isRepresentationHidden = true;
            m_canvas.SetActive(false);
        }
        public override void ShowRepresentation()
        {
            m_isRepresentationHidden = false;
            m_canvas.SetActive(true);
            CloseEdition();
            m_contextualMenu.SetActive(false);
            m_miniature.SetActive(true);
        }

        #region Enable state


        public void SetAppState(byte state)
        {
            // The raw byte is cast straight to the enum.
            m_apiState = (AppState.PossibleStates)state;
        }

        public void SetAppState(AppState.PossibleStates state)
        {
            m_apiState = state;
        }

        #endregion
        
        [SerializeField] private GameObject m_stopSoundButton;
        [SerializeField] private APIContextualMenuFacePlayerOnEnable m_APIContextualMenuFacePlayerOnEnable;

        /// <summary>
        /// With no clip, only the buttons are reset. For a non-looping clip, the buttons swap back
        /// after the clip length; a 3.5 s clip, for example, swaps them 3.5 s later. A looping clip
        /// keeps the stop button shown until StopClip.
        /// </summary>
        public void PlayClip()
        {
            if (!m_clipToPlay)
            {
                ToggleButtonOnAudioEnd();
                return;
            }
            
            m_audioSource.clip = m_clipToPlay;
            m_audioSource.Play();
            if(!IsLooping)
                Invoke(nameof(ToggleButtonOnAudioEnd), m_audioSource.clip.length);
        }

        public void ToggleButtonOnAudioEnd()
        {
            m_playSoundButton.SetActive(true);
            m_stopSoundButton.SetActive(false);
        }

        public void StopClip()
        {
            ToggleButtonOnAudioEnd();
            m_audioSource.Stop();
            // Restores the configured looping, which SetActivationStatus PlayContinue may have
            // forced to true.
            m_audioSource.loop = m_isLooping;
        }

        public void ToggleContextualMenu()
        {
            m_contextualMenu.SetActive(!m_contextualMenu.activeSelf);
            if(m_contextualMenu.activeSelf)
                m_APIContextualMenuFacePlayerOnEnable.SetPositionInFrontOfUser();
            else
                m_APIContextualMenuFacePlayerOnEnable.SetPositionToDefault();
            // activeInHierarchy is also false when a parent is inactive, so the miniature shows
            // whenever the menu is not actually visible.
            m_miniature.SetActive(!m_contextualMenu.activeInHierarchy);
            // On opening, the play and stop buttons are synced with whether the source is playing.
            if (m_contextualMenu.activeInHierarchy)
                InitSoundButton();
        }
        

        /// <summary>
        /// Load the audio clip from the given file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        IEnumerator LoadAudio(FileInfo file)
        {
            // Only an exact ".mp3" extension selects MPEG. Every other extension, including
            // ".MP3", is requested as WAV.
            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(file.FullName, file.Extension == ".mp3" ? AudioType.MPEG : AudioType.WAV);
            yield return request.SendWebRequest();
            // Only a successful request replaces the clip; a failed one leaves the previous clip
            // in place.
            if (request.result == UnityWebRequest.Result.Success)
            {
                m_clipToPlay = DownloadHandlerAudioClip.GetContent(request);
                m_audioSource.clip = m_clipToPlay;
            }
        }

        public void SetActivationStatus(SoundActivationStatus newStatus, bool overrideStatusLocked)
        {
            // A locked status ignores requests unless the caller sets overrideStatusLocked.
            if (m_isStatusLocked && !overrideStatusLocked) return;
            switch (newStatus)
            {
                case SoundActivationStatus.PlayOnce:
                    // PlayOneShot plays on top of any current playback and leaves the loop flag
                    // untouched.
                    m_audioSource.PlayOneShot(m_audioSource.clip);
                    break;
                case SoundActivationStatus.PlayContinue:
                    // Forces looping whatever IsLooping says. PlayDefault and Stop restore the
                    // configured value.
                    m_audioSource.loop = true;
                    m_audioSource.Play();
                    break;
                case SoundActivationStatus.PlayDefault:
                    m_audioSource.loop = m_isLooping;
                    m_audioSource.Play();
                    break;
                case SoundActivationStatus.Stop:
                    m_audioSource.Stop();
                    m_audioSource.loop = m_isLooping;
                    break;
            }
        }

        public void OpenEdition()
        {
            // Edition opens only from the visible contextual menu. The clip is stopped and the
            // pushing button is disabled before the delayed swap.
            if (m_contextualMenu.activeInHierarchy)
            {
                StopClip();
                m_pushingButton.enabled = false;
                Invoke(nameof(DelayedOpenEdition), 0.1f);
            }
        }

        private void DelayedOpenEdition()
        {
            m_contextualMenu.SetActive(false);
            // Binds the panel to this object before it is shown.
            m_soundPanel.CurrentItem = this;
            m_soundPanel.gameObject.SetActive(true);
        }

        public void CloseEdition()
        {
            // Runs only while the panel is open. The pushing button is re-enabled 0.1 s after the
            // menu returns.
            if (m_soundPanel.gameObject.activeInHierarchy)
            {
                
                m_contextualMenu.SetActive(true);
                m_soundPanel.gameObject.SetActive(false);
                InitSoundButton();
                Invoke(nameof(DelayEnablePushingMenu), 0.1f);
            }
        }

        private void DelayEnablePushingMenu()
        {
            m_pushingButton.enabled = true;
        }

        private void InitSoundButton()
        {
            
            bool isPlaying = m_audioSource.isPlaying;
            
            m_playSoundButton.SetActive(!isPlaying);
            m_stopSoundButton.SetActive(isPlaying);
        }

        #region Gizmo
        
        
        /// <summary>
        /// State that the interface's ExecuteToggleShowGizmo and ExecuteHandAttachedUpdate use
        /// through the explicit members below.
        /// </summary>
        private bool m_showingGizmo = false;
        [SerializeField] private GameObject m_btnShowGizmo;
        [SerializeField] private GameObject m_btnHideGizmo;
        [SerializeField] Tools.InfobulleNova.ObjectController m_apiObjectController;

        bool IAPIContextMenuGizmoable.ShowingGizmo
        {
            get => m_showingGizmo;
            set => m_showingGizmo = value;
        }
        GameObject IAPIContextMenuGizmoable.BtnShowGizmo { get => m_btnShowGizmo; }
        GameObject IAPIContextMenuGizmoable.BtnHideGizmo { get => m_btnHideGizmo; }
        Tools.InfobulleNova.ObjectController IAPIContextMenuGizmoable.ApiObjectController { get => m_apiObjectController; }
        GameObject IAPIContextMenuGizmoable.MyselfAsGO { get => gameObject; }

        public void OnToggleShowGizmo()
        {
            ((IAPIContextMenuGizmoable)this)?.ExecuteToggleShowGizmo();
        }

        public void HandAttachedUpdate(Valve.VR.InteractionSystem.Hand hand)
        {
            ((IAPIContextMenuGizmoable)this)?.ExecuteHandAttachedUpdate(hand);
        }
        #endregion

    }
}
