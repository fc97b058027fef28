/*
 * Records and replays a learning step. The media player's UnityEvents are wired in Start to the
 * recording and reading handlers. While recording, every new frame of media time (at m_frameRate
 * frames per second) appends a player state and one update per tracked object to a
 * LearningSerializationHandler that writes to a FileStream from Step. Stopping flushes the
 * buffers, stores the initializer on the step, and reloads the file for reading. Reading converts
 * media time back into frame indices and applies player states, avatar descriptions, object
 * states, object events and audio clip boundaries, forward or backward. Step,
 * SerializationHandler, FrameIndex, IsForward, m_others and m_stream are shared by all of these
 * paths, so Open or OnEnable with a Step must run before any recording or playback call.
 */
using Paroxe.PdfRenderer;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Learning;
using Script.Learning.Data;
using Script.Learning.GH;
using Script.Licensing.Cryptlex;
using Script.Serialization.Objects;
using Script.Tools;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VS.Interaction;
using WebSocketSharp;

namespace Script.Learning
{
    public class StepEditionMenu : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Menu that Back reactivates when leaving the step.
        /// </summary>
        [SerializeField] GameObject m_focusMenu;
        /// <summary>
        /// Two alternate toggle buttons: SetMicrophoneOff shows m_microphoneOn and hides
        /// m_microphoneOff, and SetMicrophoneOn does the opposite.
        /// </summary>
        [SerializeField] GameObject m_microphoneOn, m_microphoneOff;
        [SerializeField] UnityEngine.UI.Slider m_slider;
        /// <summary>
        /// Confirmation panel that StartRecording shows and Back hides.
        /// </summary>
        [SerializeField] GameObject m_confirmationPrefab;
        /// <summary>
        /// Panel that OverrideRecording shows, and that StartRecording and Back hide again.
        /// </summary>
        [SerializeField] GameObject m_overrideRecordingConfirmation;
        [SerializeField] GameObject m_stepEditionPrefab;
        /// <summary>
        /// Shown while a step deserializes asynchronously. It is updated from
        /// SerializationHandler.PercentageOfLoaded, then reset to 0 and hidden by
        /// DeactivateProgressBar.
        /// </summary>
        [SerializeField] RadialProgressBarBehaviour m_progressBarBehaviour;
        /// <summary>
        /// Swapped between the two sprites below by StartFollowing and StopFollowing.
        /// </summary>
        [SerializeField] Image m_followingModeImage;
        [SerializeField] Sprite m_isFollowingSprite, m_isNotFollowingSprite;
        /// <summary>
        /// Countdown prefab that StartCounterCoroutine instantiates under the overlay camera.
        /// </summary>
        [SerializeField] GameObject m_panelCountDown;
        /// <summary>
        /// Parent transform of the small editable flag that CreateFlagMiniature creates in VR mode.
        /// </summary>
        [SerializeField] Transform m_targetFlagMiniatureTransform;
        /// <summary>
        /// Turned yellow and shown by FlagMoved, turned green then hidden by
        /// ValidationOfChangesCoroutine, and reset to white and hidden by ClearStepEditionMenu.
        /// </summary>
        [SerializeField] UnityEngine.UI.Button m_saveChangesButton;

        /// <summary>
        /// Checked together with IsRecording in StopRecording and OnStopRecording, so the stop
        /// logic also runs while this flag is set. Record and StopRecording reset it to false.
        /// </summary>
        bool m_pauseRecording = false;

        /// <summary>
        /// Set by OverrideRecording and ConfirmOverriding, and cleared by CancelRecording. When
        /// Record starts while it is true, the edit metric is incremented once and the flag is
        /// cleared.
        /// </summary>
        bool m_isOverriding = false;
        /// <summary>
        /// Frame index captured by OnTimeLineAttached. OnTimeLineRelease replays object events
        /// between this frame and the frame the timeline was released on.
        /// </summary>
        int m_savedFrameWhenUsingTimeLine;
        public LearningStep Step { get; private set; }
        
        /// <summary>
        /// List loaded from Resources under "SpawnableList". During playback it instantiates
        /// objects from the prefab index stored in their update messages.
        /// </summary>
        SpawnablePrefab m_allowedPrefabScript;
        /// <summary>
        /// Last frame of the loaded recording. The media player's maximum time is this value
        /// divided by the frame rate, for example 600 frames at 20 fps give 30 s.
        /// </summary>
        int m_receivedIterationNumber;

        AudioRecordingBehavior m_audioController;
        TabletteMiniatureBehavior m_miniatureBehavior;

        /// <summary>
        /// Opened by Step.ReadyToRecord or Step.ReadyToRead and closed by ClearStream. During an
        /// asynchronous load the handler keeps using it, so it is only closed once loading ends or
        /// is stopped.
        /// </summary>
        FileStream m_stream;

        public bool IsRecording { get; private set; } = false;
        public bool IsReading { get; private set; } = false;
        /// <summary>
        /// While recording, the last frame that was sampled. While reading, the frame whose data
        /// has been applied. TryRecordFrameViaTime, TryReadingFrameViaTime and the timeline methods
        /// move it, and StopRecording and StopPlaying reset it to 0.
        /// </summary>
        public int FrameIndex { get; private set; } = 0;
        public int PlayingSpeed => m_playingSpeed;

        /// <summary>
        /// Last menu that was opened, or that started playing or recording. Start, Open,
        /// StartRecording, StartPlaying and OnStepSelected all reassign it.
        /// </summary>
        public static StepEditionMenu Instance;

        bool m_isRecordingMicrophone = false;
        bool m_isPlayingMicrophone = false;
        public bool IsRecordingMicrophone => m_isRecordingMicrophone;
        public bool IsPlayingMicrophone => m_isPlayingMicrophone;
        /// <summary>
        /// When true, Record truncates the action file and deletes the step's audio clips and
        /// stored avatars before writing. StopRecording sets it back to true.
        /// </summary>
        bool m_alwaysResetRecording = true;
        /// <summary>
        /// Reading direction. It decides which end of each four-message window is used and whether
        /// event cursors move up or down.
        /// </summary>
        public bool IsForward { get; private set; } = true;

        /// <summary>
        /// True while the media player drives time. OnTimeLineAttached sets it to false so that
        /// SetFrameIndexFromTimeline can take over, and OnTimeLineRelease sets it back.
        /// </summary>
        private bool HasControlOverTime { get; set; } = true;
        /// <summary>
        /// 1 at normal speed and 5 after FastForward or FastBackward. Audio only starts at speed 1.
        /// </summary>
        int m_playingSpeed = 1;

        /// <summary>
        /// Static hooks invoked at the start and at the end of each recording with the menu that
        /// raised them.
        /// </summary>
        public static UnityAction<StepEditionMenu> OnStartRecording;
        public static UnityAction<StepEditionMenu> OnEndRecording;

        public LearningSerializationHandler SerializationHandler { get; private set; }
        /// <summary>
        /// Lookalike avatars replayed from the recording. A description with Id n is stored at
        /// index n - 1, so index 0 holds Id 1, which is the id every recorded description gets.
        /// That entry is the one followed, linked to audio and used as the teleport target.
        /// </summary>
        List<LearningOtherUserBehaviour> m_others = new List<LearningOtherUserBehaviour>();

        /// <summary>
        /// Set by ZoneInitialization. Invoked with a new zone and an editing flag, it assigns the
        /// zone to Step and saves it.
        /// </summary>
        Action<RecordingZone, bool> OnZoneCreation;

        /// <summary>
        /// True while the desktop camera follows the first lookalike. Update only polls Escape
        /// while it is set.
        /// </summary>
        bool m_isFollowingLearningMainUser = false;

        /// <summary>
        /// BufferLength given to every LearningSerializationHandler this menu creates.
        /// </summary>
        [SerializeField] int m_maxBufferLength = 100;
        [SerializeField] float m_minDistToAttach = 0.095f;

        /// <summary>
        /// Miniature flag created in VR when the step has no zone yet. It is set to null once the
        /// flag is placed, so that ClearPathFinderAndFlag no longer destroys it.
        /// </summary>
        FlagBehaviour m_miniatureFlag;
        /// <summary>
        /// Makes the save warning appear only on the first flag move. ClearStepEditionMenu sets it
        /// back to true.
        /// </summary>
        bool m_firstTimeMovingFlag = true;

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Notification shown the first time a flag is moved.
        /// </summary>
        const string WARNING_CHANGES_NEED_TO_BE_SAVED = "Attention, n'oubliez pas d'enregistrer vos modifications";
        ScreenCounter m_currentScreenCounter;

        [SerializeField] GameObject m_otherToInstantiate;
        [SerializeField] MediaPlayerBehaviour m_mediaPlayer;
        [SerializeField] GameObject m_pathFinderPrefab;
        [SerializeField] GameObject m_editableFlagPrefab;
        [SerializeField] GameObject m_readOnlyFlagPrefab;
        [SerializeField] ToolBehaviour m_toolBehaviour;

        /// <summary>
        /// Frames per second used to turn media time into frame indices while recording. It is
        /// stored in the initializer and used as a fallback when a loaded recording has no frame
        /// rate. For example, 2.5 s × 20 gives frame 50.
        /// </summary>
        public float m_frameRate = 20f;
        /// <summary>
        /// Gets the audio and miniature components, loads the spawnable prefab list, and wires the
        /// media player. Miniature tools stop before subscribing to player mode switches, and
        /// OnDestroy applies the same test so that unsubscribing matches.
        /// </summary>
        void Start()
        {
            if (!m_audioController)
            {
                m_audioController = GetComponent<AudioRecordingBehavior>();
                // Fixed velocity updates for the audio source that plays recorded clips through
                // the lookalikes.
                m_audioController.m_audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
            }
            if (!m_miniatureBehavior)
            {
                m_miniatureBehavior = GetComponent<TabletteMiniatureBehavior>();
            }
            m_allowedPrefabScript = Resources.Load<SpawnablePrefab>("SpawnableList");
            Instance = this;

            LinkingMediaPlayerToStepEdition();

            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature)
                return;

            // A switch between VR and desktop puts the miniature back to its normal state.
            VSPlayer.OnAfterSwitchingToVr += ResetToNormalOnPlayerModeChange;
            VSPlayer.OnAfterSwitchingToDesktop += ResetToNormalOnPlayerModeChange;
        }

        /// <summary>
        /// Lets Escape leave follow mode on desktop. Polling is skipped entirely when nothing is
        /// being followed.
        /// </summary>
        void Update()
        {
            if (m_isFollowingLearningMainUser == false)
                return;

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                StopFollowing();
            }
        }

        void ResetToNormalOnPlayerModeChange()
        {
            if (m_miniatureBehavior)
            {
                m_miniatureBehavior.SetNormal();
            }
        }

        /// <summary>
        /// Connects media player commands to this menu. Stop and End each trigger both StopPlaying
        /// and StopRecording, and each of those returns at once when its own mode is not active.
        /// OnPlay and OnRecording carry the running time that drives reading and sampling.
        /// </summary>
        void LinkingMediaPlayerToStepEdition()
        {
            m_mediaPlayer = GetComponent<MediaPlayerBehaviour>();

            //Linking So Controller have access to its method
            m_mediaPlayer.Unpause.AddListener(UnPausePlaying);
            m_mediaPlayer.Play.AddListener(StartPlaying);
            m_mediaPlayer.Pause.AddListener(PausePlaying);

            m_mediaPlayer.Record.AddListener(Record);

            m_mediaPlayer.Stop.AddListener(StopPlaying);
            m_mediaPlayer.Stop.AddListener(StopRecording);
            
            m_mediaPlayer.End.AddListener(StopPlaying);
            m_mediaPlayer.End.AddListener(StopRecording);

            // Reading part
            m_mediaPlayer.OnPlay.AddListener(TryReadingFrameViaTime);
            m_mediaPlayer.OnRecording.AddListener(TryRecordFrameViaTime);

            m_mediaPlayer.AskingToRecord.AddListener(StartRecording);
            m_mediaPlayer.AskingToOverrideRecording.AddListener(OverrideRecording);

            m_mediaPlayer.Forward.AddListener(SetForward);
            m_mediaPlayer.Reverse.AddListener(SetBackward);
            m_mediaPlayer.FastForward.AddListener(FastForward);
            m_mediaPlayer.FastReverse.AddListener(FastBackward);
        }

        /// <summary>
        /// Called when the corresponding Canvas is activated.
        /// </summary>
        private void OnEnable()
        {
            //If this tablet is in VR, we block any "desktop only functions", like all desktop Canvases
            if (VSPlayer.Instance.IsVRMode())
                return;

            // Reopens the selected step when the canvas comes back, which rebuilds the handler,
            // flag and first-frame avatar.
            if (Step != null)
            {
                OnStepSelected();
            }
        }

        /// <summary>
        /// Called when the corresponding Canvas is deactivated.
        /// </summary>
        private void OnDisable()
        {
            // Passes forceClearance because isActiveAndEnabled is already false here. Without it,
            // StopRecording and StopPlaying would return without cleaning up.
            StopFollowing();
            ClearStepEditionMenu(true);
        }

        /// <summary>
        /// Stops the media player, tears down recording, playback, lookalikes and flags, then
        /// forgets the step and returns to the focus menu. Step is set to null only after
        /// ClearStepEditionMenu, because that method needs it.
        /// </summary>
        public void Back()
        {
            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.StopPlaying();
            }

            ClearStepEditionMenu();
            m_audioController.Clear();
            Step = null;
            m_overrideRecordingConfirmation.SetActive(false);
            m_confirmationPrefab.SetActive(false);
            if (m_stepEditionPrefab != null)
            {
                m_stepEditionPrefab.SetActive(false);
            }

            m_focusMenu.gameObject.SetActive(true);
        }

        /// <summary>
        /// ZoneInitialization runs before OnStepSelected, because the flags created there invoke
        /// OnZoneCreation when placed or edited.
        /// </summary>
        public void Open(LearningStep step)
        {
            Instance = this;
            Step = step;
            ZoneInitialization();
            OnStepSelected();
        }

        //Legacy method : doesnt manage multi avatars
        private void DisplayFirstFrameAvatar()
        {
            // Only shows a still avatar when a handler with data exists and playback is not
            // running.
            if (Step == null)
                return;

            if (SerializationHandler.IsNullOrEmpty() || IsReading)
                return;

            // Searches the whole description buffer for messages at frame 0. Only the first one
            // found is used.
            var playerDescriptionsForFirstFrame = SerializationHandler.ClientDescriptionBuffer.FindAll(x => x.m_frameIndex == 0);

            if (playerDescriptionsForFirstFrame.IsNullOrEmpty())
                return;

            //Gets the first description of frame 0
            LearningPlayerDescriptionStateMessage firstDescription = playerDescriptionsForFirstFrame[0];
            int id = firstDescription.Id;

            if (m_others.IsNullOrEmpty())
                m_others = new List<LearningOtherUserBehaviour>();

            // Pads the list with nulls up to the id. For example, id 1 on an empty list adds one
            // null, which makes index 0 available.
            if (m_others.Count <= id)
            {
                var nbOfNull = id - m_others.Count; //Avoid overcounting
                for (int i = 0; i < nbOfNull; i++)
                    m_others.Add(null);
            }

            if (m_others[0] == null) //if the user with id 0 has no look alike instantiated, we create one
            {
                m_others[0] = InstantiateUserFirstFrame(id);
            }

            //Set the description to this user
            m_others[0].SetLearningDescription(firstDescription, Step.GetRpmAvatarFolderPathBasedOnUrl(firstDescription.PlayerDescriptionState.AvatarUrl));

            //Set the update state if possible
            LearningPlayerStateUpdateMessage[] playerStateUpdatesForFirstFrame = SerializationHandler.ClientStateBuffer.GetRange(0, 1).ToArray();
            m_others[0]?.SetFirstFrame(playerStateUpdatesForFirstFrame[0].PlayerUpdateState);
        }

        /// <summary>
        /// Builds a lookalike for the still first-frame view. Unlike InstantiateNewUser, it does
        /// not link the audio source.
        /// </summary>
        private LearningOtherUserBehaviour InstantiateUserFirstFrame(int id)
        {
            LearningOtherUserBehaviour newUser = Instantiate(m_otherToInstantiate).GetComponent<LearningOtherUserBehaviour>();
            newUser.Initialize(id);
            newUser.gameObject.name = "LearningSingleUserCopy";
            return newUser;
        }

        /// <summary>
        /// Samples the scene once per new frame. For example, time 0.52 s × 20 = 10.4 rounds to 10.
        /// If FrameIndex was 9, the state is stored under frame 9 and FrameIndex becomes 10.
        /// Several calls that land in the same frame record nothing.
        /// </summary>
        private void TryRecordFrameViaTime(double time)
        {
            if (!isActiveAndEnabled)
                return;

            int currentFrame = Mathf.RoundToInt((float)time * m_frameRate);

            if (currentFrame != FrameIndex)
            {
                // Records under the previous FrameIndex before advancing, so frame 0 is stored on
                // the first frame change.
                RecordViaManager();
                FrameIndex = currentFrame;
            }
        }

        /// <summary>
        /// Starts a recording. It clears the lookalikes, makes sure a start zone exists, cancels
        /// any ongoing load, opens the step file for writing, resets the old data, creates a fresh
        /// handler and subscribes to the scene events that produce messages. If the stream cannot
        /// be written or the action file is missing, recording does not start, although the zone
        /// and lookalike changes made before that point remain.
        /// </summary>
        public void Record()
        {
            if (!isActiveAndEnabled)
                return;
            ClearLearningUsers();

            //Zone initialisation : set starting point to actual pos if no zone has been defined
            if (!Step.HasZone || Step.Zone.IsEmpty)
            {
                NotificationManager.Get().CreateNotification("Vous n'avez pas défini de point de départ. Par défaut, votre position a été sauvegardée.");
                // The zone is built from the current HMD position. The editing flag true makes
                // SaveAndSerializeZone store it, when the pack is writable.
                OnZoneCreation?.Invoke(new RecordingZone(VSPlayer.Instance.hmdTransform.position), true);
            }

            // Cancel deserialization.
            if (!Step.Handler.IsInvalid() && Step.Handler.IsLoading)
            {
                Step.Handler.StopDeserializationAndStorePosition();
                ClearStream();
            }

            m_stream = Step.ReadyToRecord();
            if (m_stream != null && m_stream.CanWrite)
            {
                try
                {
                    var actionPathInfo = new FileInfo(Step.data.ActionPath);
                    if (!actionPathInfo.Exists)
                    {
                        Debug.LogError("[Learning] ActionsPath doesn't exist.");
                        return;
                    }
                }
                catch (IOException e)
                {
                    Debug.LogError(e);
                    return;
                }

                if (m_alwaysResetRecording)
                {
                    ClearFile(m_stream);
                    Step.DeleteAudioClips();
                    Step.DeleteStoredAvatars();
                }
                // After ClearFile this is position 0. When no reset happens, new data is appended
                // after the existing bytes.
                m_stream.Position = m_stream.Length;
                SerializationHandler = new LearningSerializationHandler(m_stream)
                {
                    BufferLength = m_maxBufferLength
                };

                SerializationHandler.Initializer.m_frameRate = m_frameRate;
                // Without a zone, the initial position is the null vector marker that OnStepOpened
                // checks before creating a path finder.
                Step.InitialPosition = Step.HasZone ? new LearningTransformStructure(Step.Zone.StartPoint, Quaternion.identity) : new LearningTransformStructure
                {
                    Position = Script.Serialization.StandardSerialization.SerializableVector3.Null()
                };

                ClearPathFinderAndFlag();

                IsRecording = true;
                m_pauseRecording = false;
                // Marks the step as not loaded so that the next StartPlaying deserializes the new
                // recording.
                Step.HasLoaded = false;

                if (m_isRecordingMicrophone)
                {
                    m_audioController.StartRecordingAudio();
                    m_audioController.IncrementNumberOfAudioFile();
                    // Audio control frames alternate start and stop, so the first entry, at an
                    // even index, marks the start of clip 0.
                    SerializationHandler.Initializer.m_framesAudioControls = new List<int>();
                    SerializationHandler.Initializer.m_framesAudioControls.Add(FrameIndex);
                }

                OnStartRecording?.Invoke(this);

                // Writes the initial avatar description at the current frame and saves the avatar
                // files into the step.
                OnAvatarChanged();

                InitializeMainEventsListeningWhileRecording();

                if (m_isOverriding)
                {
                    // The edit metric counts only recordings that replace an existing one after
                    // the override path was taken.
                    LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.VrlEdit);
                    m_isOverriding = false;
                }
            }
        }

        /// <summary>
        /// These are static or player events. The subscriptions last one recording, and
        /// OnStopRecording removes them with the matching method.
        /// </summary>
        private void InitializeMainEventsListeningWhileRecording()
        {
            //There are 4 possibilities that will require a message sent in the buffer regarding the player : object creation, event, switching modes, user description(different avatar, etc.) change.
            //We have to listen to this and link the associated methods
            SerializableObjectBehaviour.OnSerializableObjectAwake += LinkToRecorder;
            SerializableObjectBehaviour.OnSerializableObjectEvent += RecordEventTypeMessages;
            VSPlayer.OnAfterSwitchingToDesktop += RecordPlayerDescription;
            VSPlayer.OnAfterSwitchingToVr += RecordPlayerDescription;
            VSPlayer.Instance.OnAvatarChanged += OnAvatarChanged;
            VSPlayer.Instance.OnUserDescriptionChanged += RecordPlayerDescription;
        }

        private void RemoveMainEventsListeningOnEndRecording()
        {
            SerializableObjectBehaviour.OnSerializableObjectAwake -= LinkToRecorder;
            SerializableObjectBehaviour.OnSerializableObjectEvent -= RecordEventTypeMessages;
            VSPlayer.OnAfterSwitchingToDesktop -= RecordPlayerDescription;
            VSPlayer.OnAfterSwitchingToVr -= RecordPlayerDescription;
            VSPlayer.Instance.OnAvatarChanged -= OnAvatarChanged;
            VSPlayer.Instance.OnUserDescriptionChanged -= RecordPlayerDescription;
        }

        /// <summary>
        /// Called once from Record and then on each avatar change. The description is recorded only
        /// while recording, and so is the avatar save.
        /// </summary>
        private void OnAvatarChanged()
        {
            RecordPlayerDescription();

            if (IsRecording)
            {
                Step.SaveRpmAvatarIntoStep();
            }
        }

        /// <summary>
        /// Add the latest created serializable to the recording manager
        /// </summary>
        /// <param name="serializableObjectBehaviour">serializable gameObject to add to the recording list. Needs to have a SerializableObjectBehaviour script attached to it.</param>
        private void LinkToRecorder(SerializableObjectBehaviour serializableObjectBehaviour)
        {
            // 3D model objects are never tracked by the recorder, here or in the two methods
            // below.
            if (serializableObjectBehaviour is Model3dSerializableObjectBehaviour)
                return;
            serializableObjectBehaviour.LinkToRecorderOnInstantiation(this);
        }

        /// <summary>
        /// Adds the object to the handler's recorded set. This needs a live SerializationHandler,
        /// so it only works during a recording.
        /// </summary>
        public void AddToFollowedObjects(SerializableObjectBehaviour serializableObjectBehaviour)
        {
            if (serializableObjectBehaviour is Model3dSerializableObjectBehaviour)
                return;

            SerializationHandler.AddToSerializedMultiable(serializableObjectBehaviour, false);
        }

        public void RemoveFromFollowedObjects(SerializableObjectBehaviour serializableObjectBehaviour)
        {
            if (serializableObjectBehaviour is Model3dSerializableObjectBehaviour)
                return;

            SerializationHandler.RemoveFromSerializedMultiable(serializableObjectBehaviour, false);
        }

        /// <summary>
        /// Writes one player state and one state per tracked object under the current FrameIndex.
        /// Reading relies on this one-player-state-per-frame layout when it indexes
        /// ClientStateBuffer by frame.
        /// </summary>
        private void RecordViaManager()
        {
            SerializationHandler.AddSingleMessageToBuffer(VSPlayer.Instance.GetLearningPlayerStateUpdate(), FrameIndex);

            foreach (var behaviour in SerializationHandler.SerializableBehavioursCreatedDuringRecording)
            {
                SerializationHandler.AddSingleMessageToBuffer(behaviour.GetLearningObjectUpdateState(), FrameIndex);
            }
        }

        /// <summary>
        /// Stores a discrete object event under the current FrameIndex. During playback,
        /// TryReadingObjectEventFrame replays it when reading reaches that frame.
        /// </summary>
        public void RecordEventTypeMessages(SerializableObjectBehaviour behaviour)
        {
            if (behaviour is Model3dSerializableObjectBehaviour)
                return;

            if (IsRecording)
            {
                SerializationHandler.AddSingleMessageToBuffer(behaviour.GetLearningObjectEventState(), FrameIndex);
            }
        }

        /// <summary>
        /// This method is called when there is a change of description (=look) for an user => the avatar has been changed of simply the user switched from desktop to vr.
        /// </summary>
        public void RecordPlayerDescription()
        {
            if (IsRecording)
            {
                var learningDescription = VSPlayer.Instance.GetLearningPlayerDescription();
                // Every recorded description gets Id 1, so playback stores it in m_others[0]
                // (index id - 1).
                learningDescription.Id = 1; //Wont k now nmbers of users until its reading because no link to other players yet
                SerializationHandler.AddSingleMessageToBuffer(learningDescription, FrameIndex);
            }
        }

        /// <summary>
        /// Replaces any running countdown and starts a new 3-second one on the overlay camera. When
        /// it ends, it calls the media player's StartRecording.
        /// </summary>
        public void StartCounterCoroutine()
        {
            if (m_currentScreenCounter)
            {
                Destroy(m_currentScreenCounter);
            }

            m_currentScreenCounter = Instantiate(m_panelCountDown, VSPlayer.Instance.GetOverlayCamera().transform).GetComponent<ScreenCounter>();
            StartCoroutine(m_currentScreenCounter.StartCountdown(m_mediaPlayer.StartRecording, 3, VSPlayer.Instance.GetOverlayCamera(), "Votre enregistrement commence dans :"));
        }

        private void ForceRecordBuffers()
        {
            SerializationHandler?.SerializeFlush();
        }

        /// <summary>
        /// Flushes the buffers and records the last frame in the initializer before the initializer
        /// is stored on the step and cleared. The handler is then handed to Step so it can be
        /// reused for playback. Event subscriptions are removed even when no recording was active.
        /// </summary>
        private void OnStopRecording()
        {
            if (IsRecording || m_pauseRecording)
            {
                ForceRecordBuffers();
                SerializationHandler.Initializer.m_lastFrameValue = FrameIndex;
                Step.SetInitializationMessage(SerializationHandler.Initializer);
                Step.SerializeExtras(true);
                SerializationHandler.Initializer = null;
                Step.Handler = SerializationHandler;
            }

            // Stops the microphone and appends the clip, so clip k of Step.m_audioClips matches
            // control frames 2k and 2k+1.
            if (IsRecording && m_isRecordingMicrophone)
            {
                m_audioController.StopRecordingAudio();
                Step.m_audioClips.Add(m_audioController.m_audioSource.clip);
            }

            RemoveMainEventsListeningOnEndRecording();

            OnEndRecording?.Invoke(this);
            SerializationHandler = null;
        }

        //Zone
        private void SaveAndSerializeZone(bool readOnly)
        {
            // Dont want to modify the menucreationzone so dont serialize it in this case.
            if (Step.ParentLearningPack.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite || readOnly)
            {
                return;
            }
            if (Step.HasZone && Step.Zone.IsEmpty)
            {
                Step.InitialPosition = LearningTransformStructure.Null();
                Step.Zone = null;
            }

            if (Step.HasZone && !Step.Zone.IsEmpty)
            {
                Step.Zone.SaveRepresentationPosition();
                Step.SerializeExtras(false);
            }
        }

        // Serialize
        public void StopRecording()
        {
            StopRecording(false);
        }

        /// <summary>
        /// Ends a recording and turns it into something playable. FrameIndex is reset to 0, the
        /// audio file counter to -1, and the write stream is closed. Load then reopens the file for
        /// reading, and OnStepOpened rebuilds the first-frame avatar, path finder and flag.
        /// forceClearance lets this run from OnDisable and ClearStepEditionMenu while the component
        /// is inactive.
        /// </summary>
        public void StopRecording(bool forceClearance)
        {
            if (!isActiveAndEnabled && !forceClearance)
                return;

            if (!IsRecording && !m_pauseRecording)
                return;

            OnStopRecording();

            IsRecording = false;
            m_pauseRecording = false;
            m_alwaysResetRecording = true;
            FrameIndex = 0;

            m_audioController.SetNumberOfAudioFile(-1);

            ClearStream();

            Load();
            OnStepOpened();

            if (m_miniatureBehavior)
            {
                m_miniatureBehavior.SetNormal(forceClearance);
            }
        }

        /// <summary>
        /// Only writable packs may override. Otherwise a notification is shown for 3 seconds. On
        /// success, the override confirmation is shown and the override flag is set.
        /// </summary>
        public void OverrideRecording()
        {
            if (!isActiveAndEnabled)
                return;

            if (Step.ParentLearningPack.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite)
            {
                Debug.Log("[DEBUG VRL] ReadAndWrite Access denied :: override recording");
                NotificationManager.Get()
                    .CreateTemporaryNotification(
                        "Vous ne pouvez pas faire cette action car vous n'avez pas accès en écriture au Learning concerné.",
                        3f);
                return;
            }

            m_overrideRecordingConfirmation.SetActive(true);
            m_isOverriding = true;
        }

        /// <summary>
        /// Checks write access, then swaps the override panel for the recording confirmation panel.
        /// </summary>
        public void StartRecording()
        {
            if (!isActiveAndEnabled)
                return;
            if (Step.ParentLearningPack.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite)
            {
                Debug.Log("[DEBUG VRL] ReadAndWrite Access denied :: startRecording");
                NotificationManager.Get()
                    .CreateTemporaryNotification(
                        "Vous ne pouvez pas faire cette action car vous n'avez pas accès en écriture au Learning concerné.",
                        3f);
                return;
            }
            Instance = this;
            m_overrideRecordingConfirmation.SetActive(false);
            m_confirmationPrefab.SetActive(true);
        }

        /// <summary>
        /// Sets the override flag that Record consumes. It does nothing when the pack is read-only
        /// or the menu is inactive.
        /// </summary>
        public void ConfirmOverriding()
        {
            if (!isActiveAndEnabled)
                return;
            if (Step.ParentLearningPack.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite)
                return;
            m_isOverriding = true;
        }

        /// <summary>
        /// Clears the override flag, with the same access guards as ConfirmOverriding.
        /// </summary>
        public void CancelRecording()
        {
            if (!isActiveAndEnabled)
                return;
            if (Step.ParentLearningPack.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite)
                return;
            m_isOverriding = false;
        }

        /// <summary>
        /// During a recording this adds a stop frame at an odd index. For example, start at 0, stop
        /// at 120 and start at 200 give [0, 120, 200], so clip 1 begins at index 2. Outside a
        /// recording only the flag and buttons change.
        /// </summary>
        public void SetMicrophoneOff()
        {
            m_isRecordingMicrophone = false;
            if (IsRecording)
            {
                m_audioController.StopRecordingAudio();
                SerializationHandler.Initializer.m_framesAudioControls.Add(FrameIndex);
            }

            m_microphoneOn.SetActive(true);
            m_microphoneOff.SetActive(false);
        }

        /// <summary>
        /// During a recording this starts a new clip and adds its start frame. The list is created
        /// first if Record ran with the microphone off.
        /// </summary>
        public void SetMicrophoneOn()
        {
            m_isRecordingMicrophone = true;

            if (IsRecording)
            {
                m_audioController.StartRecordingAudio();
                m_audioController.IncrementNumberOfAudioFile();
                if (SerializationHandler.Initializer.m_framesAudioControls == null)
                {
                    SerializationHandler.Initializer.m_framesAudioControls = new List<int>();
                }

                SerializationHandler.Initializer.m_framesAudioControls.Add(FrameIndex);
            }

            m_microphoneOn.SetActive(false);
            m_microphoneOff.SetActive(true);
        }

        // Reading
        private void TryReadingFrameViaTime(double time)
        {
            if (!isActiveAndEnabled)
                return;

            var floatFrame = (float)time * SerializationHandler.Initializer.m_frameRate;
            var currentFrame = Mathf.Abs(floatFrame - FrameIndex) < 0.95f ? FrameIndex : Mathf.RoundToInt(floatFrame);
            var nFrames = Mathf.Abs(currentFrame - FrameIndex);

            if (currentFrame != FrameIndex)
            {
                CheckIfStartOrEndOfAnAudioClip();

                CheckIfChangeOfDescription(); //Order matter

                // Forward needs FrameIndex + 4 to be inside the buffer, and backward needs
                // FrameIndex of at least 4. Near the edges the method returns without moving
                // FrameIndex.
                int beginIndexForUpdate = IsForward ? FrameIndex : FrameIndex - 4;
                if (FrameIndex + (IsForward ? 4 : 0) >= SerializationHandler.ClientStateBuffer.Count || FrameIndex < 0 || beginIndexForUpdate < 0)
                {
                    return;
                }

                int beginIndex = IsForward ? FrameIndex : FrameIndex - 4;
                // Takes four consecutive messages. Reversing them and reading element 0 gives
                // FrameIndex going forward and FrameIndex - 1 going backward. For example,
                // backward at 10 reads 6..9, reversed to 9, 8, 7, 6, so frame 9 is used.
                LearningPlayerStateUpdateMessage[] playerStateUpdates = SerializationHandler.ClientStateBuffer.GetRange(beginIndex, 4).ToArray();

                if (!IsForward)
                    Array.Reverse(playerStateUpdates);

                m_others[0]?.SetPlayerUpdate(playerStateUpdates[0].PlayerUpdateState);

                // A jump of more than one frame makes each object's cursor stale, so the cursors
                // are realigned to the old frame before its states are read.
                if (nFrames > 1)
                {
                    SetObjectsIndexAccordingToFrame(FrameIndex);
                }
                TryReadingObjectFrame(FrameIndex);
                if (nFrames > 1)
                {
                    // Events on the frames that were skipped are replayed one by one, so that
                    // attachments and creations stay consistent after a jump.
                    DoAllObjectEventsBetweenFrames(FrameIndex, currentFrame, IsForward);
                }

                FrameIndex = currentFrame;
            }
        }

        /// <summary>
        /// Applies avatar changes recorded at the current frame. Going forward, it creates missing
        /// lookalikes and applies each new description. Going backward, it restores the previous
        /// description of the same id. For example, with descriptions at frames 0 and 300, stepping
        /// back over 300 reapplies the one from frame 0.
        /// </summary>
        private void CheckIfChangeOfDescription()
        {
            var playerDescriptionsForTheCurrentFrame =
                SerializationHandler.ClientDescriptionBuffer.FindAll(
                    x => x.m_frameIndex == FrameIndex);

            if (playerDescriptionsForTheCurrentFrame.IsNullOrEmpty())
                return;

            //A priori, on ne devrait pas avoir plusieurs description pour une seule frame.

            if (IsForward)
            {
                foreach (var newDescription in playerDescriptionsForTheCurrentFrame)
                {
                    //Prendre la description et find by id
                    int id = newDescription.Id;
                    if (m_others.IsNullOrEmpty())
                        m_others = new List<LearningOtherUserBehaviour>();

                    if (m_others.Count <= id)
                    {
                        var nbOfNull = id - m_others.Count; //Avoid overcounting
                        for (int i = 0; i < nbOfNull; i++)
                            m_others.Add(null);
                    }

                    // Ids start at 1, so the lookalike for id n lives at index n - 1, which the
                    // padding above has made available.
                    var idUser = id - 1;
                    if (m_others[idUser] == null) //if it doesnt exist, create one
                    {
                        m_others[idUser] = InstantiateNewUser(id);
                    }

                    //Update changes in avatar images : (check si le scriptablerpmavatar a changé skin ou couleurs => à mettre dans le script scriptable associé)
                    m_others[idUser].SetLearningDescription(newDescription, Step.GetRpmAvatarFolderPathBasedOnUrl(newDescription.PlayerDescriptionState.AvatarUrl));
                }
            }
            else
            {
                foreach (var descriptionStateMessage in playerDescriptionsForTheCurrentFrame)
                {
                    int id = descriptionStateMessage.Id;
                    var descriptionsForThisId = SerializationHandler.ClientDescriptionBuffer.FindAll(x => x.Id == descriptionStateMessage.Id);

                    //order by frame index so that we can get the element our current description comes from
                    descriptionsForThisId = descriptionsForThisId.OrderBy(x => x.m_frameIndex).ToList();

                    int indexOfCurrentDescription = descriptionsForThisId.IndexOf(descriptionStateMessage);

                    if (indexOfCurrentDescription - 1 < 0) //In theory, for that case to be happening, there would have to be no change at frame 0, which is impossible
                    {
                        Debug.LogError("[VRL] On backward reading description : index in list of before msg is inferior to 0, which shouldn't be happening");
                        // This return ends the whole method, so the descriptions that follow at
                        // this frame are not processed.
                        return;
                    }

                    var learningOlderDescriptionMsg = descriptionsForThisId[indexOfCurrentDescription - 1]; //Previous look for this avatar
                    if (learningOlderDescriptionMsg.m_frameIndex < FrameIndex)
                    {
                        int idUser = id - 1;
                        m_others[idUser].SetLearningDescription(learningOlderDescriptionMsg, Step.GetRpmAvatarFolderPathBasedOnUrl(learningOlderDescriptionMsg.PlayerDescriptionState.AvatarUrl));
                    }
                    else
                    {
                        Debug.LogError(
                            "[VRL] On backward reading description : the frame index of the msg before is not inferior to the read msg (current)");
                    }
                }
            }
        }

        /// <summary>
        /// Events are applied before states. Event handling can itself spawn a missing object
        /// through TryReadingObjectStateFrame.
        /// </summary>
        void TryReadingObjectFrame(int frameIndex)
        {
            TryReadingObjectEventFrame(frameIndex);

            TryReadingObjectStateFrame(frameIndex);
        }

        /// <summary>
        /// For each recorded object, ObjectCurrentIndexDictionary holds a cursor into its list of
        /// update messages. If a four-message window fits around the cursor, every message at this
        /// frame is consumed, spawning the object if needed and applying its state. If the window
        /// does not fit but the cursor lies strictly inside the list, the cursor only skips this
        /// frame's messages. Otherwise the spawned instance is removed and destroyed. The updated
        /// cursor is stored back at the end.
        /// </summary>
        void TryReadingObjectStateFrame(int frameIndex)
        {
            if (SerializationHandler.ObjectDictionary.Keys.Count <= 0)
                return;

            foreach (var keyValuePairObject in SerializationHandler.ObjectDictionary)
            {
                if (SerializationHandler.ObjectCurrentIndexDictionary.ContainsKey(keyValuePairObject.Key))
                {
                    var indexOffset = SerializationHandler.ObjectCurrentIndexDictionary[keyValuePairObject.Key];
                    int currentObjectIndex = indexOffset;
                    var myListOfFrameForTheCurrentObject = keyValuePairObject.Value;

                    int beginIndexForUpdate = IsForward ? currentObjectIndex : currentObjectIndex - 4;
                    // Forward needs the cursor plus 3 inside the list, and backward needs a cursor
                    // of at least 4, matching the window read below.
                    if (currentObjectIndex + (IsForward ? 3 : 0) < myListOfFrameForTheCurrentObject.Count && beginIndexForUpdate >= 0)
                    {
                        var msg = myListOfFrameForTheCurrentObject[currentObjectIndex];
                        while (msg != null && msg.m_frameIndex == frameIndex)
                        {
                            SerializableObjectBehaviour behaviour =
                                SerializationHandler.SerializableBehavioursCreatedDuringRecording.Find(x => x.LearningObjectId == msg.ObjId);
                            if (behaviour == null)
                            {
                                if (msg.PrefabIndex == 17) // Prefab index 17 should instantiate nothing for now
                                {
                                    currentObjectIndex = NextMessage(myListOfFrameForTheCurrentObject,
                                        ref indexOffset, out msg);
                                    continue;
                                }
                                // Objects are spawned lazily, the first time playback reaches one
                                // of their messages. A failed spawn skips the message and retries
                                // on the next one.
                                GameObject spawnedObject =
                                    m_allowedPrefabScript.Instantiate(msg.PrefabIndex);

                                if (!spawnedObject)
                                {
                                    currentObjectIndex = NextMessage(myListOfFrameForTheCurrentObject,
                                        ref indexOffset, out msg);
                                    continue;
                                }

                                behaviour = spawnedObject.GetComponent<SerializableObjectBehaviour>();
                                behaviour.SetLearningDistantObjectId(msg.ObjId, Step);
                                SerializationHandler.AddToDeSerializedMultiable(behaviour);

                                // An object spawned while reading backward must show the result of
                                // its earlier events. Direction is switched to forward so those
                                // events apply normally, then switched back.
                                if (!IsForward && SerializationHandler.ObjectEventDictionary.ContainsKey(behaviour.LearningObjectId))
                                {
                                    // Temporarily read forward to replay the object's events from the beginning (handles Destroy).
                                    IsForward = true;
                                    behaviour.Initialize();
                                    DoAllSingleObjectEventsFromBeginningToFrame(FrameIndex, behaviour);
                                    IsForward = false;
                                }
                            }

                            if (behaviour != null)
                            {
                                int beginIndex = IsForward ? currentObjectIndex : currentObjectIndex - 4;
                                // Same window rule as the player pose: the state at the cursor
                                // going forward, the one just before it going backward.
                                var objMessages = myListOfFrameForTheCurrentObject.GetRange(beginIndex, 4).ToArray();

                                if (!IsForward)
                                    Array.Reverse(objMessages);

                                behaviour.SetObjectUpdateState(objMessages[0].ObjectUpdateStateMessage);
                            }

                            currentObjectIndex = NextMessage(myListOfFrameForTheCurrentObject, ref indexOffset, out msg);
                        }
                    }
                    else if (indexOffset > 0 && indexOffset < myListOfFrameForTheCurrentObject.Count - 1)
                    {
                        var msg = myListOfFrameForTheCurrentObject[currentObjectIndex];
                        while (msg != null && msg.m_frameIndex == frameIndex)
                        {
                            if (IsForward)
                            {
                                indexOffset++;
                            }
                            else
                            {
                                indexOffset--;
                            }

                            msg = myListOfFrameForTheCurrentObject[indexOffset];
                        }
                    }
                    else
                    {
                        //GESTION d'erreur pour création et destruction d'object pendant l'enregistrement
                        SerializableObjectBehaviour behaviour =
                            SerializationHandler.SerializableBehavioursCreatedDuringRecording.Find(x => x.LearningObjectId == keyValuePairObject.Key);

                        if (!behaviour)
                            continue;

                        SerializationHandler.RemoveFromDeSerializedMultiable(behaviour);
                        Destroy(behaviour.gameObject);
                        continue;
                    }

                    SerializationHandler.ObjectCurrentIndexDictionary[keyValuePairObject.Key] = indexOffset;
                }
                else
                {
                    Debug.LogError("Debug StepEditionMenu : TryReadingObjectFrame : object with id " +
                              keyValuePairObject.Key + " was not added to ObjectCurrentIndexDictionary on deserialization");
                }
            }
        }

        /// <summary>
        /// Moves the cursor one step in the current direction and returns the new value. msg is set
        /// to null when the four-message window no longer fits, which ends the caller's loop. For
        /// example, with 10 messages going forward, a cursor of 6 becomes 7, and the last index 10
        /// is out of range, so msg is null.
        /// </summary>
        private int NextMessage(List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage> myListOfFrameForTheCurrentObject, ref int currentObjectIndex, out SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage msg)
        {
            if (IsForward)
            {
                currentObjectIndex += 1;
            }
            else
            {
                currentObjectIndex -= 1;
            }
            int actualObjectIndex = currentObjectIndex;
            int beginIndexForUpdate = IsForward ? actualObjectIndex : actualObjectIndex - 4;
            int lastIndex = IsForward ? actualObjectIndex + 3 : actualObjectIndex;
            msg = lastIndex < myListOfFrameForTheCurrentObject.Count && beginIndexForUpdate >= 0 ? myListOfFrameForTheCurrentObject[actualObjectIndex] : null;
            return actualObjectIndex;
        }

        /// <summary>
        /// Applies every event of each object recorded at this frame, using cursors in
        /// ObjectEventCurrentIndexDictionary. Going forward the event at the cursor is read. Going
        /// backward the one at cursor - 1 is read, because the cursor points past the last applied
        /// event. For example, after applying events 0 to 2 the cursor is 3, and going backward
        /// reads event 2 and leaves the cursor at 2.
        /// </summary>
        void TryReadingObjectEventFrame(int frameIndex)
        {
            if (SerializationHandler.ObjectEventDictionary.Keys.Count <= 0)
                return;

            foreach (var keyValuePairObject in SerializationHandler.ObjectEventDictionary)
            {
                if (SerializationHandler.ObjectEventCurrentIndexDictionary.ContainsKey(keyValuePairObject.Key))
                {
                    var currentIndex = SerializationHandler.ObjectEventCurrentIndexDictionary[keyValuePairObject.Key];
                    var currentObjectIndex = IsForward ? currentIndex : currentIndex - 1;
                    var myListOfFrameForTheCurrentObject = keyValuePairObject.Value;
                    int beginIndexForUpdate = currentObjectIndex;
                    if (currentObjectIndex < myListOfFrameForTheCurrentObject.Count && beginIndexForUpdate >= 0)
                    {
                        var msg = myListOfFrameForTheCurrentObject[currentObjectIndex];
                        while (msg != null && msg.m_frameIndex == frameIndex)
                        {
                            SerializableObjectBehaviour behaviour =
                                SerializationHandler.SerializableBehavioursCreatedDuringRecording.Find(x => x.LearningObjectId == msg.ObjId);

                            if (behaviour != null)
                            {
                                int backwardIndex = currentObjectIndex;
                                behaviour.SetObjectEvent(myListOfFrameForTheCurrentObject[backwardIndex].EventStateMessage);
                            }
                            else
                            {
                                // When the target object does not exist yet, this frame's states
                                // are read first so that it gets spawned, and the lookup is tried
                                // again.
                                TryReadingObjectStateFrame(frameIndex); // try to resolve object instantiation failure by forcing the instantiation,.
                                
                                behaviour = SerializationHandler.SerializableBehavioursCreatedDuringRecording.Find(x => x.LearningObjectId == msg.ObjId);
                                if (behaviour != null)
                                {
                                    int backwardIndex = currentObjectIndex;
                                    behaviour.SetObjectEvent(myListOfFrameForTheCurrentObject[backwardIndex].EventStateMessage);

                                }
                                else
                                {
                                    Debug.LogError("StepEditionMenu :: Reading Object Event Frame :: Couldn't find the object concerned by the read event message.");
                                }
                            }

                            if (IsForward)
                            {
                                currentIndex++;
                            }
                            else
                            {
                                currentIndex--;
                            }

                            currentObjectIndex = IsForward ? currentIndex : currentIndex - 1;
                            msg = currentObjectIndex < myListOfFrameForTheCurrentObject.Count &&
                                  currentObjectIndex >= 0
                                ? myListOfFrameForTheCurrentObject[currentObjectIndex]
                                : null;
                        }

                        SerializationHandler.ObjectEventCurrentIndexDictionary[keyValuePairObject.Key] = currentIndex;
                    }
                }
                else
                {
                    Debug.LogError("[VrL] StepEditionMenu : TryReadingObjectFrame : object with id " +
                              keyValuePairObject.Key + " was not added to ObjectCurrentIndexDictionary on deserialization");
                }
            }
        }

        /// <summary>
        /// Applies, in order, every event of one object recorded before the target frame.
        /// FrameIndex is set to each event's frame while it is applied, then set to the target
        /// again so reading continues from there.
        /// </summary>
        private void DoAllSingleObjectEventsFromBeginningToFrame(int targetedFrameIndex, SerializableObjectBehaviour serializable)
        {
            var events = SerializationHandler.ObjectEventDictionary[serializable.LearningObjectId];
            for (int i = 0; i < events.Count; i++)
            {
                var frameOfEvent = events[i].m_frameIndex;
                if (frameOfEvent >= targetedFrameIndex)     //we stop when we reach the frame of the target
                    break;

                FrameIndex = frameOfEvent;
                serializable.SetObjectEvent(events[i].EventStateMessage);
            }

            // Restore frame index for playing proccess and timeline update.
            FrameIndex = targetedFrameIndex;
        }

        /// <summary>
        /// This method is used when jumping into the time line to reset all attachements where they should be. Goes on a interation loop on each frame, using the reverse method is the target is in the past and the forward method if the target is in the future.
        /// </summary>
        private void DoAllObjectEventsBetweenFrames(int previousFrame, int targetedFrameIndex, bool isForward)
        {
            bool isTargetInOppositeDirection = (isForward && previousFrame > targetedFrameIndex) ||
                                (!isForward && previousFrame < targetedFrameIndex);
          
            FrameIndex = previousFrame;
            IsForward = isForward;
            if (isTargetInOppositeDirection)
            {
                CheckIfStartOrEndOfAnAudioClip();
                return;
            }

            while (previousFrame != targetedFrameIndex) // Do all the events in the intermediate frame
            {
                TryReadingObjectEventFrame(previousFrame);
                CheckIfStartOrEndOfAnAudioClip();
                previousFrame = isForward ? previousFrame + 1 : previousFrame - 1;
                FrameIndex = previousFrame;
            }
        }
        
        /// <summary>
        /// Lets a timeline drag set the frame directly, only while reading with time control taken
        /// away from the media player. The recorded frame rate is used when known, otherwise
        /// m_frameRate. For example, 3.2 s × 20 gives 64. The sign of the jump sets the direction,
        /// and object cursors are realigned, but events are replayed only when the drag is
        /// released.
        /// </summary>
        public void SetFrameIndexFromTimeline(float time)
        {
            if (HasControlOverTime || !IsReading)
                return;

            var lastFrameIndex = FrameIndex;

            if (SerializationHandler.Initializer.m_frameRate > 0)
            {
                FrameIndex = Mathf.RoundToInt(time * SerializationHandler.Initializer.m_frameRate);
            }
            else
            {
                FrameIndex = Mathf.RoundToInt(time * m_frameRate);
            }

            if (SerializationHandler != null && !SerializationHandler.ClientStateBuffer.IsNullOrEmpty()) //quick fix to avoid destroy issue with lists.
            {
                IsForward = FrameIndex - lastFrameIndex >= 0;
                SetObjectsIndexAccordingToFrame(FrameIndex);
            }
        }

        /// <summary>
        /// THis function is used to set the index of the events for all objects based on the targeted frame index. It has all possible cases and has a clean tree of possibilities.
        /// </summary>
        /// <param name="frame">frame where the frame should currently be at.</param>
        private void SetObjectsIndexAccordingToFrame(int frame)
        {
            // This function should never be called while recording.

            foreach (var keyValuePairObject in SerializationHandler.ObjectDictionary)
            {
                var myListOfFrameForTheCurrentObject = keyValuePairObject.Value;
                int index = myListOfFrameForTheCurrentObject.FindIndex(x => x.m_frameIndex == frame);

                index = index >= 0 ? index : 0;

                if (index == 0)
                {
                    var lastFrameIndex = myListOfFrameForTheCurrentObject.Count - 1;
                    var maxFrameIndex = myListOfFrameForTheCurrentObject[lastFrameIndex].m_frameIndex;
                    SerializationHandler.ObjectCurrentIndexDictionary[keyValuePairObject.Key] = frame > maxFrameIndex ? lastFrameIndex : 0;

                    var behaviour =
                        SerializationHandler.SerializableBehavioursCreatedDuringRecording.Find(x =>
                            x.LearningObjectId == keyValuePairObject.Key);
                    if (behaviour)
                    {
                        Destroy(behaviour.gameObject);
                    }
                }
                else
                {
                    SerializationHandler.ObjectCurrentIndexDictionary[keyValuePairObject.Key] = index;
                }
            }
        }

        /// <summary>
        /// Saves the frame at the moment of the grab, pauses audio and hands time control to the
        /// timeline.
        /// </summary>
        public void OnTimeLineAttached()
        {
            if (!IsReading)
                return;
            m_savedFrameWhenUsingTimeLine = FrameIndex;
            m_audioController.m_audioSource.Pause();
            HasControlOverTime = false;
        }

        /// <summary>
        /// Replays events between the saved frame and the release frame in the direction of the
        /// drag. It then restores FrameIndex, which the replay may have moved, and resumes forward
        /// reading at normal speed with audio placed by SetForward.
        /// </summary>
        public void OnTimeLineRelease()
        {
            if (!IsReading)
                return;
            var tmpFrame = FrameIndex;

            bool forward = (tmpFrame - m_savedFrameWhenUsingTimeLine) >= 0;

            DoAllObjectEventsBetweenFrames(m_savedFrameWhenUsingTimeLine, tmpFrame, forward);

            FrameIndex = tmpFrame;
            SetForward();
            HasControlOverTime = true;
        }

        /// <summary>
        /// Returning from fast speed realigns the object cursors, because frames were skipped.
        /// CheckIfPlayAudio then resumes the current clip at the right offset.
        /// </summary>
        public void SetForward()
        {
            if (!isActiveAndEnabled)
                return;

            if (m_isPlayingMicrophone)
            {
                m_audioController.m_audioSource.Stop();
            }

            IsForward = true;
            if (m_playingSpeed != 1) SetObjectsIndexAccordingToFrame(FrameIndex);
            m_playingSpeed = 1;
            CheckIfPlayAudio();
        }

        /// <summary>
        /// Audio is always stopped, since clips only play forward at normal speed.
        /// </summary>
        public void SetBackward()
        {
            if (!isActiveAndEnabled)
                return;

            m_audioController.m_audioSource.Stop();

            IsForward = false;
            if (m_playingSpeed != 1) SetObjectsIndexAccordingToFrame(FrameIndex);
            m_playingSpeed = 1;
        }

        /// <summary>
        /// SetForward may restart audio at speed 1, so audio is stopped again after switching to
        /// speed 5.
        /// </summary>
        public void FastForward()
        {
            if (!isActiveAndEnabled)
                return;

            SetForward();
            IncreaseSpeed();
            m_audioController.m_audioSource.Stop();
        }

        public void FastBackward()
        {
            if (!isActiveAndEnabled)
                return;

            SetBackward();
            IncreaseSpeed();
        }

        void IncreaseSpeed() { m_playingSpeed = 5; }

        void ResumeSpeed() { m_playingSpeed = 1; }

        public void StopPlaying()
        {
            StopPlaying(false);
        }

        /// <summary>
        /// Ends playback. Clearing IsReading first lets OnStepOpened show the first-frame avatar
        /// again. It also stops following, destroys spawned objects and resets FrameIndex to 0. The
        /// stream stays open while an asynchronous load still reads from it. Finally one microphone
        /// button is shown again, depending on the microphone setting.
        /// </summary>
        public void StopPlaying(bool forceClearance)
        {
            if (!isActiveAndEnabled && !forceClearance)
                return;

            if (!IsReading)
                return;


            if (m_audioController.m_audioSource.clip)
            {
                m_audioController.m_audioSource.Stop();
            }

            IsReading = false;
            if (!m_others.IsNullOrEmpty())
            {
                var learningDecsribtion = m_others[0];

                if (learningDecsribtion)
                {
                    learningDecsribtion.Reset();
                }
            }

            StopFollowing();

            OnStepOpened();
            ClearSerializedObjects();
            FrameIndex = 0;

            m_isPlayingMicrophone = false;
            if (Step.Handler.IsNullOrEmpty() || !Step.Handler.IsLoading) // No stream when loading steps
            {
                ClearStream();
            }

            if (m_miniatureBehavior)
                m_miniatureBehavior.SetNormal();

            if (m_isRecordingMicrophone == true)
            {
                m_microphoneOff.SetActive(true);
            }
            else
            {
                m_microphoneOn.SetActive(true);
            }
        }

        /// <summary>
        /// Loads the step if it is not loaded and either no valid handler exists or its load can be
        /// resumed. If the handler is still invalid afterwards, playback does not start. Otherwise
        /// reading starts forward and the play metric is incremented.
        /// </summary>
        public void StartPlaying()
        {
            if (!isActiveAndEnabled)
                return;

            Instance = this;

            if (!Step.HasLoaded)
            {
                if (Step.Handler.IsInvalid() || Step.Handler.CanContinueToDeserialize)
                {
                    Load();
                }
            }

            if (Step.Handler.IsInvalid())
            {
                return;
            }

            m_isPlayingMicrophone = false;

            ClearPathFinderAndFlag();
            IsReading = true;
            IsForward = true;
            LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.VrlPlay);
        }

        /// <summary>
        /// Builds a lookalike for playback and links the shared audio source to it, so recorded
        /// voice comes from that avatar.
        /// </summary>
        private LearningOtherUserBehaviour InstantiateNewUser(int id)
        {
            LearningOtherUserBehaviour newUser = Instantiate(m_otherToInstantiate).GetComponent<LearningOtherUserBehaviour>();
            newUser.Initialize(id);
            newUser.gameObject.name = "LearningSingleUserCopy";
            newUser.LinkAudioSourceToThisUser(m_audioController.m_audioSource);

            return newUser;
        }

        /// <summary>
        /// Destroys every lookalike's GameObject, then empties the list.
        /// </summary>
        private void ClearLearningUsers()
        {
            foreach (var user in m_others)
            {
                VS.Util.GameObjectUtil.Destroy(user.gameObject);
            }

            m_others.Clear();
        }

        /// <summary>
        /// Only pauses the audio clip, when one is assigned. Object states simply stop changing
        /// when no new frames are read.
        /// </summary>
        public void PausePlaying()
        {
            if (!isActiveAndEnabled)
                return;

            foreach (var behaviour in SerializationHandler.SerializableBehavioursCreatedDuringRecording)
            {
            }

            if (m_audioController.m_audioSource.clip)
            {
                m_audioController.m_audioSource.Pause();
            }
        }

        /// <summary>
        /// Resuming goes through SetForward, which resets the speed to 1 and seeks audio to the
        /// current frame.
        /// </summary>
        public void UnPausePlaying()
        {
            if (!isActiveAndEnabled)
                return;

            foreach (var behaviour in SerializationHandler.SerializableBehavioursCreatedDuringRecording)
            {
            }

            SetForward();
        }

        public void SwitchFollowingState()
        {
            if (m_isFollowingLearningMainUser)
            {
                StopFollowing();
            }
            else
            {
                StartFollowing();
            }
        }

        /// <summary>
        /// Desktop only, and only when there is a lookalike. The desktop controller follows
        /// m_others[0], the desktop UI is hidden, and the UI selection is cleared.
        /// </summary>
        void StartFollowing()
        {
            if (VSPlayer.Instance.IsVRMode())
                return;

            if (m_isFollowingLearningMainUser == true)
                return;

            if (m_others.IsNullOrEmpty())
                return;

            VSPlayer.Instance.DesktopFallbackController.SwitchToFollowingMode(m_others[0]);
            m_isFollowingLearningMainUser = true;
            m_followingModeImage.sprite = m_isFollowingSprite;
            GlobalManager.Instance.IHMManager.HideAllDesktopUI(true);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Reverses StartFollowing: it puts the miniature back to normal, restores standard desktop
        /// control and the UI, and shows the not-following sprite. It does nothing in VR mode or
        /// when not following.
        /// </summary>
        void StopFollowing()
        {
            if (VSPlayer.Instance.IsVRMode())
                return;

            if (m_isFollowingLearningMainUser == false)
                return;

            m_miniatureBehavior.SetNormal();

            VSPlayer.Instance.DesktopFallbackController.ReturnToStandardControlMode();
            GlobalManager.Instance.IHMManager.ShowAllDesktopUI();
            m_isFollowingLearningMainUser = false;
            m_followingModeImage.sprite = m_isNotFollowingSprite;
        }

        /// <summary>
        /// Audio control frames alternate start and stop: an even index is a start and an odd index
        /// is an end, and reading backward swaps the two. The clip number is index / 2. For
        /// example, with [0, 120, 200, 260], reaching 200 forward starts clip 1, while reaching 200
        /// backward stops it. A clip is played from its beginning only forward at normal speed.
        /// </summary>
        void CheckIfStartOrEndOfAnAudioClip()
        {
            var framesAudioControls = SerializationHandler.Initializer.m_framesAudioControls;

            // Always check nearby frames index. Or check if an audio should be played. Actual way USES == operator.
            int index = -1;
            if (framesAudioControls != null && (index = framesAudioControls.IndexOf(FrameIndex)) >= 0)
            {
                bool startPoint = index % 2 == 0;
                m_isPlayingMicrophone = IsForward ? startPoint : !startPoint;
                if (m_isPlayingMicrophone)
                {
                    int currentAudioClipIndex = index / 2;
                    if (currentAudioClipIndex >= 0 && currentAudioClipIndex < Step.m_audioClips.Count)
                    {
                        m_audioController.m_audioSource.clip = Step.m_audioClips[index / 2];
                        if (IsForward && m_playingSpeed == 1)
                        {
                            m_others[0].LinkAudioSourceToThisUser(m_audioController.m_audioSource);
                            m_audioController.m_audioSource.time = 0; // We force start, because we may starting an audio clip while playing.
                            m_audioController.m_audioSource.Play();
                            m_audioController.m_audioSource.mute = false;
                        }
                    }
                }
                else
                {
                    m_audioController.m_audioSource.Stop();
                    m_audioController.m_audioSource.mute = true;
                }
            }
        }

        /// <summary>
        /// Resumes the assigned clip at the current frame. The clip's start frame is at 2 × its
        /// index in the control list, and the offset is (FrameIndex - start) / frame rate. For
        /// example, a start at 200, FrameIndex 260 and 20 fps give 3 s. An offset within the clip
        /// length seeks, unmutes and plays. An offset outside it while audio was marked as playing
        /// logs an error and mutes.
        /// </summary>
        private void CheckIfPlayAudio()
        {
            // Audio on reading mode at x1 speed.
            var clip = m_audioController.m_audioSource;
            var actualClip = clip.clip;
            int index = Step.m_audioClips.IndexOf(actualClip);
            if (index >= 0)
            {
                index *= 2;
                var framesAudioControls = SerializationHandler.Initializer.m_framesAudioControls;
                if (index < framesAudioControls.Count)
                {
                    if (SerializationHandler.Initializer.m_frameRate > 0)
                    {
                        float time = (FrameIndex - framesAudioControls[index]) / SerializationHandler.Initializer.m_frameRate;
                        if (time >= 0 && time <= actualClip.length)
                        {
                            clip.time = time;
                            m_isPlayingMicrophone = true;
                            clip.mute = false;
                        }
                        else if (m_isPlayingMicrophone)
                        {
                            // This branch should never be hit
                            Debug.LogErrorFormat(
                                "Invalid time value passed to the audioSource. Calculated time for audioClip {0} is {1} whereas length (in sec) of said audioClip is {2}",
                                actualClip.name, time, actualClip.length);

                            m_isPlayingMicrophone = false;
                            clip.mute = true;
                            return;
                        }
                    }
                    else
                    {
                        clip.time = (FrameIndex - framesAudioControls[index]) * 1.0f / m_frameRate;
                        Debug.LogError("SerializationHandler's Initializer has no frame rate. Not Normal");
                        clip.mute = true;
                    }
                }
                else
                {
                    Debug.LogError(
                        "SerializationHandler's Initializer should have at least two frames for audio controls if there are audio clips. Not Normal");
                }

                if (m_isPlayingMicrophone)
                {
                    clip.Play();
                }
            }
        }

        // Utility
        private void ClearFile(FileStream stream)
        {
            stream.SetLength(0);
            stream.Position = 0;
            var sw = new StreamWriter(stream);
            sw.Write("");
        }

        /// <summary>
        /// Flushes and closes the stream, then drops the reference. A second call returns
        /// immediately.
        /// </summary>
        private void ClearStream()
        {
            if (m_stream == null)
                return;

            m_stream.Flush();
            m_stream.Close();
            m_stream = null;
        }

        /// <summary>
        /// Destroys playback objects whose IsLearning is set, removing them from the session
        /// manager first when they carry IExportToDEItem. Other objects are kept in the list. The
        /// cursor dictionaries are reset so the next playback starts from the beginning.
        /// </summary>
        private void ClearSerializedObjects()
        {
            List<SerializableObjectBehaviour> objectNotToDestroyList = new List<SerializableObjectBehaviour>();

            for (int i = 0; i < SerializationHandler.SerializableBehavioursCreatedDuringRecording.Count; i++)
            {
                var behaviour = SerializationHandler.SerializableBehavioursCreatedDuringRecording[i];
                if (behaviour)
                {
                    if (behaviour.IsLearning)
                    {
                        var exportToDeItem = behaviour.GetComponent<IExportToDEItem>();
                        if (exportToDeItem != null)
                        {
                            exportToDeItem.RemoveFromSessionManager(true);
                        }

                        Destroy(behaviour.gameObject);
                    }
                    else
                    {
                        objectNotToDestroyList.Add(behaviour);
                    }
                }
            }

            SerializationHandler.SerializableBehavioursCreatedDuringRecording = objectNotToDestroyList;
            SerializationHandler.ResetObjectIndexDictionary();
        }

        /// <summary>
        /// Uses the same miniature test as Start, so only instances that subscribed unsubscribe.
        /// </summary>
        private void OnDestroy()
        {
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature)
                return;

            VSPlayer.OnAfterSwitchingToVr -= ResetToNormalOnPlayerModeChange;
            VSPlayer.OnAfterSwitchingToDesktop -= ResetToNormalOnPlayerModeChange;

            StopFollowing();
            ClearStepEditionMenu();
        }

        /// <summary>
        /// Adds a path finder to the player object and points it at the step's initial position.
        /// </summary>
        private void CreatePathFinder()
        {
            PlayerLearningPathFinder playerLearningPathFinder = Valve.VR.InteractionSystem.Player.instance.gameObject.AddComponent<PlayerLearningPathFinder>();
            playerLearningPathFinder.m_pathFinderPrefab = m_pathFinderPrefab;
            playerLearningPathFinder.m_learningStepMenu = this;
            playerLearningPathFinder.SetTargetPosition(Step.InitialPosition.Position.ToVector3());
        }

        /// <summary>
        /// Removes the path finder, the zone's flag and any unplaced miniature flag. It is called
        /// before recording, before playing and whenever the step view is rebuilt.
        /// </summary>
        private void ClearPathFinderAndFlag()
        {
            PlayerLearningPathFinder playerLearningPathFinder = Valve.VR.InteractionSystem.Player.instance.GetComponent<PlayerLearningPathFinder>();
            if (playerLearningPathFinder)
            {
                Destroy(playerLearningPathFinder);
            }

            DestroyFlag();

            if (m_miniatureFlag)
            {
                Destroy(m_miniatureFlag.gameObject);
            }
        }

        /// <summary>
        /// Not while reading. If the step has a non-empty zone, a flag is placed at its start
        /// point. Otherwise the miniature flag is offered so one can be placed.
        /// </summary>
        private void CreateFlag()
        {
            if (IsReading)
                return;

            if (Step != null && Step.HasZone && !Step.Zone.IsEmpty)
            {
                CreateFlagAtPosition(Step.Zone.StartPoint, Step.ParentLearningPack.OpeningMode);
            }
            else
            {
                CreateFlagMiniature();
            }
        }

        /// <summary>
        /// Writable packs get an editable flag that reports moves. Other packs get a read-only
        /// flag. The zone then takes the flag as its start point representation.
        /// </summary>
        private void CreateFlagAtPosition(Vector3 flagPosition, LearningManager.LearningAccessMode accessMode)
        {
            GameObject flag = null;

            if (accessMode == LearningManager.LearningAccessMode.ReadAndWrite)
            {
                flag = Instantiate(m_editableFlagPrefab, flagPosition, Quaternion.identity);
                FlagBehaviour fB = flag.GetComponent<FlagBehaviour>();
                fB.OnMoved += FlagMoved;
            }
            else
            {
                flag = Instantiate(m_readOnlyFlagPrefab, flagPosition, Quaternion.identity);
            }

            Step.Zone.ShowStartPoint(flag);
        }

        /// <summary>
        /// Created only in VR and only for writable packs. It is a flag at 0.05 scale on the
        /// tablet. Placing it builds a zone from it in editing mode, which saves the zone. The
        /// reference is then cleared so that clearing the menu keeps the placed flag.
        /// </summary>
        private void CreateFlagMiniature()
        {
            if (VSPlayer.Instance.IsVRMode() == false)
                return;

            if (Step.ParentLearningPack.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite)
            {
                Debug.LogError("[StepEditionMenu] Error on miniature flag creation :: is not Editable");
                return;
            }

            m_miniatureFlag = Instantiate(m_editableFlagPrefab, m_targetFlagMiniatureTransform).GetComponent<FlagBehaviour>();
            var flagTransform = m_miniatureFlag.transform;
            flagTransform.localPosition = Vector3.zero;
            flagTransform.localRotation = Quaternion.identity;
            flagTransform.localScale = Vector3.one * 0.05f;

            m_miniatureFlag.OnCreation += () =>
            {
                OnZoneCreation?.Invoke(new RecordingZone(m_miniatureFlag.gameObject), true);
                m_miniatureFlag = null;
            };
            m_miniatureFlag.OnMoved += FlagMoved;
        }

        /// <summary>
        /// Shows the save button in yellow and, once per session, reminds the user that changes
        /// must be saved.
        /// </summary>
        private void FlagMoved()
        {
            if (!m_saveChangesButton)
            {
                return;
            }

            m_saveChangesButton.gameObject.SetActive(true);
            if (m_firstTimeMovingFlag)
            {
                NotificationManager.Get().CreateNotification(WARNING_CHANGES_NEED_TO_BE_SAVED);
                m_firstTimeMovingFlag = false;
            }
            m_saveChangesButton.image.color = Color.yellow;
        }

        /// <summary>
        /// Turns the save button green for 2 seconds, then hides it.
        /// </summary>
        private IEnumerator ValidationOfChangesCoroutine()
        {
            if (!m_saveChangesButton)
            {
                yield break;
            }

            m_saveChangesButton.image.color = Color.green;
            yield return new WaitForSeconds(2);
            m_saveChangesButton.gameObject.SetActive(false);
        }

        private void DestroyFlag()
        {
            Step?.Zone?.Destroy();
        }

        /// <summary>
        /// Destroys the countdown and resets the flag warning. With a step, it also stops any load,
        /// recording and playback, then removes lookalikes, the path finder and flags, and resets
        /// the save button. Recording is stopped before playing, so a finished recording is
        /// reloaded and then cleared.
        /// </summary>
        private void ClearStepEditionMenu(bool forceClearance = false)
        {
            if (m_currentScreenCounter)
            {
                Destroy(m_currentScreenCounter.gameObject);
                m_currentScreenCounter = null;
            }

            m_firstTimeMovingFlag = true;

            if (Step == null)
                return;

            if (!Step.Handler.IsInvalid() && Step.Handler.IsLoading)
            {
                Step.Handler.StopDeserializationAndStorePosition();
            }

            StopRecording(forceClearance);
            StopPlaying(forceClearance);
            ClearLearningUsers();
            ClearPathFinderAndFlag();

            m_saveChangesButton.image.color = Color.white;
            m_saveChangesButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the handler kept on the step when it exists. Without a version, the maximum time
        /// comes from the last buffered state. With a version, it comes from the initializer's last
        /// frame and frame rate. A new load starts when there is no handler, the handler is
        /// invalid, or its load can be resumed.
        /// </summary>
        private void FillLocalSerializationHandlerOnStepOpening()
        {
            SerializationHandler = null;
            if (!Step.Handler.IsNullOrEmpty())
            {
                SerializationHandler = Step.Handler;
                if (Step.Version == null || Step.Version.ToString().IsNullOrEmpty())
                {
                    SetMediaPlayerMaxTimeValueWhenStepFullyLoaded();
                }
                else if (!SerializationHandler.Initializer.IsInvalid())
                {
                    m_receivedIterationNumber = SerializationHandler.Initializer.m_lastFrameValue;
                    float frameRate = SerializationHandler.Initializer.m_frameRate;
                    if (frameRate > 0)
                    {
                        m_mediaPlayer.SetMaxTimeValue(m_receivedIterationNumber * 1f / frameRate);
                    }
                    else if(m_receivedIterationNumber != 0)
                    {
                        // This condition should alerady been catch previously so there is down scenario there where it would be happening
                        Debug.LogError("The FrameRate can't be equal to zero if the step is not empty. See why.");
                    }
                }
            }

            if ((SerializationHandler == null || Step.Handler.IsInvalid() || Step.Handler.CanContinueToDeserialize))
            {
                Load();
            }
        }

        // Set MediaPlayer Time Value once the step has been loaded 
        private void SetMediaPlayerMaxTimeValueWhenStepFullyLoaded()
        {
            m_receivedIterationNumber = SerializationHandler.ClientStateBuffer[SerializationHandler.ClientStateBuffer.Count - 1].m_frameIndex;
            if (Step.HasLoaded)
            {
                if (SerializationHandler.Initializer.m_frameRate > 0)
                {
                    m_mediaPlayer.SetMaxTimeValue(m_receivedIterationNumber * 1f / SerializationHandler.Initializer.m_frameRate);
                }
                else if (m_receivedIterationNumber != 0)
                {
                    // This condition should already been catch previously so there is down scenario there where it would be happening
                    Debug.LogError("The FrameRate can't be equal to zero if the step is not empty. See why.");
                }
            }
        }

        /// <summary>
        /// Opens the step file for reading. If the action file is missing or cannot be checked, it
        /// returns before deserializing. Audio clips are fetched when no load has started or
        /// finished yet. Deserialize runs even when no readable stream was obtained.
        /// </summary>
        private void Load()
        {
            m_isPlayingMicrophone = false;

            if (Step == null)
                return;

            m_stream = Step.ReadyToRead();
            if (m_stream != null && m_stream.CanRead)
            {
                try
                {
                    var actionPathInfo = new FileInfo(Step.data.ActionPath);
                    if (!actionPathInfo.Exists)
                    {
                        Debug.LogError("[Learning] ActionsPath doesn't exist.");
                        return;
                    }
                }
                catch (IOException e)
                {
                    Debug.LogError(e);
                    return;
                }

                if (Step.Handler.IsInvalid() || (!Step.Handler.IsLoading && !Step.Handler.HasLoaded))
                {
                    Step.GetAudioClips();
                }
            }

            Deserialize();
        }

        /// <summary>
        /// Resumes a load in progress by giving it the new stream, or else creates a fresh handler.
        /// Steps without a version or without an initialization message are read synchronously, and
        /// the others asynchronously.
        /// </summary>
        private void Deserialize()
        {
            if (!Step.Handler.IsInvalid() && Step.Handler.IsLoading)
            {
                SerializationHandler = Step.Handler;
                SerializationHandler.Stream = m_stream;
            }
            else
            {
                SerializationHandler = new LearningSerializationHandler(m_stream)
                {
                    BufferLength = m_maxBufferLength
                };
            }

            if (Step.Version == null || Step.Version.ToString().IsNullOrEmpty() || Step.InitializationMessage == null) // Version null if old VRL format
            {
                DeserializeInSync();
            }
            else
            {
                DeserializeInAsync();
            }
        }

        /// <summary>
        /// Starts a background load that reports progress and closes the stream when it ends. The
        /// media player's maximum time is set right away from the stored initializer, so the
        /// timeline is complete before all frames have arrived.
        /// </summary>
        private void DeserializeInAsync()
        {
            if (m_stream != null && SerializationHandler.CanContinueToDeserialize)
            {
                if (m_progressBarBehaviour)
                {
                    m_progressBarBehaviour.gameObject.SetActive(true);
                }
                SerializationHandler.StartDeserialization(UpdateProgressBarOnLoading, DeactivateProgressBar, OnEndLoadingStep);
            }

            SerializationHandler.Initializer = Step.InitializationMessage;
            m_receivedIterationNumber = SerializationHandler.Initializer.m_lastFrameValue;
            if (SerializationHandler.Initializer.m_frameRate > 0)
            {
                m_mediaPlayer.SetMaxTimeValue(m_receivedIterationNumber * 1f / SerializationHandler.Initializer.m_frameRate);
            }
            else
            {
                // No recorded frame rate: fall back to the current one
                m_mediaPlayer.SetMaxTimeValue(m_receivedIterationNumber * 1f / m_frameRate);
            }
            Step.Handler = SerializationHandler;
        }

        /// <summary>
        /// Reads the whole stream at once, derives the last frame from the final player state,
        /// marks the step loaded and closes the stream.
        /// </summary>
        private void DeserializeInSync()
        {
            if (m_stream != null) // Synchronous loading - Or sequencial reading
            {
                SerializationHandler.Deserialize();
            }

            m_receivedIterationNumber = 0;
            if (SerializationHandler.ClientStateBuffer.Count > 0)
                m_receivedIterationNumber = SerializationHandler.ClientStateBuffer[SerializationHandler.ClientStateBuffer.Count - 1].m_frameIndex;
            if (SerializationHandler.Initializer.m_frameRate > 0)
            {
                m_mediaPlayer.SetMaxTimeValue(m_receivedIterationNumber * 1f / SerializationHandler.Initializer.m_frameRate);
            }
            else
            {
                // No recorded frame rate: fall back to the current one
                m_mediaPlayer.SetMaxTimeValue(m_receivedIterationNumber * 1f / m_frameRate);
            }

            // To handle using past VRL version, before T2R :
            if (Step.InitializationMessage != null)
            {
                SerializationHandler.Initializer = Step.InitializationMessage;
            }
            Step.HasLoaded = true;
            Step.Handler = SerializationHandler;
            ClearStream();
        }

        void UpdateProgressBarOnLoading()
        {
            if (!m_progressBarBehaviour)
            {
                return;
            }
            float progressBarvalue = SerializationHandler.PercentageOfLoaded;
            m_progressBarBehaviour.SetPercentage(progressBarvalue);
        }

        void OnEndLoadingStep()
        {
            Step.HasLoaded = true;
            DeactivateProgressBar();
            ClearStream();
        }
        void DeactivateProgressBar()
        {
            if (m_progressBarBehaviour)
            {
                m_progressBarBehaviour.SetPercentage(0);
                m_progressBarBehaviour.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Replaces earlier handlers so that repeated Open calls do not stack zone saves. An
        /// editing flag of true means the zone is not read-only and gets saved.
        /// </summary>
        private void ZoneInitialization()
        {
            OnZoneCreation = null;
            OnZoneCreation += (zone, editing) =>
            {
                Step.Zone = zone;
                SaveAndSerializeZone(!editing);
            };
        }

        /// <summary>
        /// This method is set when a step is selected (in read or write mode).
        /// </summary>
        private void OnStepSelected()
        {
            Instance = this;
            Step.DeserializeExtras();
            FillLocalSerializationHandlerOnStepOpening();
            OnStepOpened();
        }

        /// <summary>
        /// This method is called at a step opening (lookalike and objects position are updated) as well as additional information such as MediaPlayer and the loading of a pathFinder and flag.
        /// </summary>
        private void OnStepOpened()
        {
            ClearPathFinderAndFlag();
            DisplayFirstFrameAvatar();

            if (SerializationHandler.IsNullOrEmpty())
            {
                m_mediaPlayer.Initialize(false);
                m_mediaPlayer.SetMaxTimeValue(0);
                DeactivateProgressBar();
            }
            else
            {
                m_mediaPlayer.Initialize(true);
                if (!SerializationHandler.IsInvalid() && !Step.InitialPosition.IsNull()) //lookalike will not move if there is a problem with the initial position of the serialization
                {
                    CreatePathFinder();
                }
            }

            CreateFlag();
        }

        /// <summary>
        /// Returns true for read-only packs, and for writable packs only when a zone and an initial
        /// position both exist.
        /// </summary>
        private bool CheckIfZone()
        {
            if (Step.ParentLearningPack.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite)
                return true;

            if (Step.HasZone && !Step.InitialPosition.IsNull())
                return true;
            return false;
        }

        /// <summary>
        /// Saves the zone and rebuilds the view outside playback and recording, then confirms with
        /// the green save button. Read-only packs get a notification instead.
        /// </summary>
        public void SaveAndLoadChangesNotRelativeToRecordData()
        {
            if (Step.ParentLearningPack.OpeningMode != LearningManager.LearningAccessMode.ReadAndWrite)
            {
                Debug.Log("[DEBUG VRL] ReadAndWrite Access denied :: Save and load changes not relative to record data");
                NotificationManager.Get().CreateTemporaryNotification("Vous ne pouvez pas faire cette action car vous n'avez pas accès en écriture au Learning concerné.", 3f);
                return;
            }
            
            if (IsReading || IsRecording)
            {
                Debug.Log("We can't save and load while playing or recording.");
                return;
            }

            SaveAndSerializeZone(false);
            OnStepOpened();
            StartCoroutine(ValidationOfChangesCoroutine());
        }

        /// <summary>
        /// During playback with lookalikes, the user is moved next to the first lookalike.
        /// Otherwise the step teleports the user to its recorded start.
        /// </summary>
        public void TeleportToStepStart()
        {
            if (IsRecording)
            {
                Debug.Log("We can't teleport to start while recording.");
                return;
            }

            if (!m_others.IsNullOrEmpty() && IsReading == true)
            {
                TeleportToLocalAvatar();
            }
            else
            {
                //TP à l'emplacement initial si l'on ne suit pas le lookalike
                Step?.TeleportToAvatarStartPosition();
            }
        }

        /// <summary>
        /// Moves the user 2 m opposite to the lookalike's horizontal facing direction, then turns
        /// the user toward the lookalike's head. When the lookalike's application mode differs from
        /// the current one, it switches world: white room, or back to the world unless both modes
        /// are point cloud or panoramic.
        /// </summary>
        private void TeleportToLocalAvatar()
        {
            if (m_others.IsNullOrEmpty())
            {
                return;
            }

            var lookalike = m_others[0]; 

            var globalManager = Script.General.Managers.GlobalManager.Instance;

            var userManager = globalManager.UserManager;

            Transform lookalikeTransform = lookalike.AvatarRealHeadTransform;

            var lookalikePosition = lookalikeTransform.position;
            var lookalikeForward = Vector3.ProjectOnPlane(lookalikeTransform.forward, Vector3.up).normalized;

            var offsetToActualPosition = lookalikePosition - lookalikeForward * 2f; //User will be 'infront' of the lookalike.

            var actualState = Script.General.AppState.GetApplicationMode();
            if(lookalike.CurrentState == actualState)
                UserManager.SetUserHMDPositionToSpecificPosition(offsetToActualPosition);
            else
            {
                switch (lookalike.CurrentState)
                {
                    case Script.General.AppState.PossibleStates.IDLING:
                        UserManager.SetUserHMDPositionToSpecificPosition(offsetToActualPosition);
                        break;
                    case Script.General.AppState.PossibleStates.WHITE_ROOM:
                        userManager.TeleportPlayerToWhiteRoom(offsetToActualPosition);
                        break;
                    case Script.General.AppState.PossibleStates.POINT_CLOUD_MODE:
                    case Script.General.AppState.PossibleStates.PANORAMIC_VIEW_MODE:
                        {
                            if (actualState == Script.General.AppState.PossibleStates.PANORAMIC_VIEW_MODE || actualState == Script.General.AppState.PossibleStates.POINT_CLOUD_MODE)
                            {
                                UserManager.SetUserHMDPositionToSpecificPosition(offsetToActualPosition);
                            }
                            else
                            {
                                userManager.TeleportPlayerBackToWorld(offsetToActualPosition);

                            }
                            break;
                        }
                }
            }
            UserManager.FacePosition(lookalikePosition);
        }
        #endregion
    }
}
