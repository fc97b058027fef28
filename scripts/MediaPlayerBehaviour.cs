using Script;
using Script.General.Managers;
using System;
using UnityEngine;
using UnityEngine.Events;
using VS.Interaction;

/// <summary>
/// This class defines the behavior of the "pellicule" for the learning module.
/// The pellicule is a Unity UI slider that can read or write messages about a subject. 
/// The pellicule can't be write or read simultaneously.
/// </summary>
public class MediaPlayerBehaviour : MonoBehaviour
{
    // State of the reading machine
    [SerializeField]
    private State m_state = State.Stopped;

    // Events of the reading and writing, can be hooked to change the UI or anything else.
    public UnityEvent Play, Record, Stop, End, Pause, AskingToRecord, AskingToOverrideRecording, Unpause;
    public UnityEvent<double> OnPlay, OnRecording;
    public UnityEvent Forward, Reverse, FastForward, FastReverse;

    // Buttons
    public GameObject  m_pausePlayingButton;
    public GameObject  m_stopPlayingButton;
    public GameObject  m_unpausePlayingButton;
    public GameObject  m_playingChangesButton;

    public GameObject  m_playButton;

    public GameObject  m_overrideRecordingButton;
    public GameObject  m_recordButton;
    public GameObject  m_stopRecordingButton;

    public static event Action<MediaPlayerBehaviour> OnSaveableSessionChanges;

    public static event Action<MediaPlayerBehaviour> OnVideoEnded;

    [SerializeField]
    private UnityEngine.UI.Slider m_slider = null;

    [SerializeField]
    private ToolBehaviour m_toolBehaviour = null;

    public double m_time = 0.0; 

    /// <summary>
    /// used to save the state of the stop button when the player is deactivated
    /// </summary>
    private Color m_color;

    public int m_speed = 0;

    private int m_minSpeed = 1;

    [SerializeField]
    private int m_maxSpeed = 3;

    public bool m_allowedToRecord = true;

    public enum State
    {
        Playing,
        Recording,
        Paused,
        Stopped,
        BeforeRecording,
        BeforeOverriding,
        Unpaused,
        FastForwarding,
        FastReversing,
        Reversing,
        Forwarding,
        Initialized,
        Ended
    }

    public State GetCurrentState()
    {
        return m_state;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Mini UI is using instantiate there is no need to have something done here
        if (this.m_toolBehaviour && this.m_toolBehaviour.m_isMiniature)
        {
            return;
        }

        // Add the bound keys for play/pause
        InputManager manager = InputManager.Instance;
        manager.MediaPlayerPausePlay += StartPausePlayingHotkey;
        manager.MediaPlayerFastBackward += FastBackwardHotkey;
        manager.MediaPlayerBackward += BackwardHotkey;
        manager.MediaPlayerStop += StopHotkey;
        manager.MediaPlayerFastForward += FastForwardHotkey;
        manager.MediaPlayerForward += ForwardHotkey;

    }

    /// <summary>
    /// The FixedUpdate method is a good practice because event that takes time are
    /// easier to refresh evenly if computation time isn't the same for each frame.
    /// </summary>
    void Update(){}

    void FixedUpdate()
    {
        switch (m_state)
        {
            case State.Playing:
            case State.Unpaused:
                // Speed is in slider units per second of scaled time: at speed 3 with a 0.02 s
                // fixed step and timeScale 1, time advances 0.06 per tick, and a negative speed
                // moves it back toward zero.
                m_time += m_speed * Time.fixedDeltaTime * Time.timeScale;
                // Leaving the range at either end, past maxValue going forward or below zero in
                // reverse, ends playback instead of clamping, so the slider keeps its last
                // in-range value.
                if (m_time < 0 || m_time > m_slider.maxValue)
                {
                    OnFinished();
                }
                else
                {
                    m_slider.value = (float)m_time;
                    OnPlay?.Invoke(m_time);
                }
                break;
            case State.Recording:
                // Recording ignores m_speed and timeScale, so recorded time follows fixed steps
                // only.
                m_time += Time.fixedDeltaTime;
                // While recording the slider's maximum grows with elapsed time, so the recorded
                // length becomes the playback range for later reading.
                m_slider.maxValue = (float) m_time;
                m_slider.value = m_slider.maxValue;
                OnRecording?.Invoke(m_time);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Centralized way to change the state of the State machine.
    /// We could prevent inconsistency about the state machine but it's not the case.
    /// </summary>
    /// <param name="state"></param>
    private void ChangeStateTo(State state)
    {
        // Re-entering the current state is a no-op, so its event is not raised twice; a speed
        // change while already Playing still raises its own event, because the requested state
        // differs.
        if (state == m_state)
            return;

        switch (state)
        {
            case State.Playing:
                m_state = state;
                Play?.Invoke();
                break;
            case State.Recording:
                m_state = state;
                // Entering Recording restarts time from zero, so the new recording replaces the
                // timeline rather than extending it.
                m_time = 0;
                Record?.Invoke();
                break;
            case State.Paused:
                m_state = state;
                Pause?.Invoke();
                break;
            case State.Stopped:
                m_state = state;
                m_time = 0;
                m_slider.value = 0;
                Stop?.Invoke();
                break;
            case State.BeforeRecording:
                m_state = state;
                AskingToRecord?.Invoke();
                break;
            case State.BeforeOverriding:
                m_state = state;
                AskingToOverrideRecording?.Invoke();
                break;
            case State.Unpaused:
                m_state = state;
                Unpause?.Invoke();
                break;
            case State.Forwarding:
                // The four speed states are never stored: the machine stays in Playing and only
                // the matching event tells listeners which speed was chosen.
                m_state = State.Playing;
                Forward?.Invoke();
                break;
            case State.Reversing:
                m_state = State.Playing;
                Reverse?.Invoke();
                break;
            case State.FastForwarding:
                m_state = State.Playing;
                FastForward?.Invoke();
                break;
            case State.FastReversing:
                m_state = State.Playing;
                FastReverse?.Invoke();
                break;
            case State.Initialized:
                m_state = State.Initialized;
                break;
            case State.Ended:
                m_state = State.Ended;
                End?.Invoke();
                break;
            default:
                break;
        }
    }

    public void EnterRecording()
    {
        ChangeStateTo(State.BeforeRecording);
    }

    public void OverrideRecording()
    {
        ChangeStateTo(State.BeforeOverriding);
    }

    public void StopPlaying()
    {
        // Returning early from Stopped or Initialized avoids touching the buttons and raising the
        // save event again, for example when OnDestroy calls this on an idle player.
        if(m_state == State.Stopped || m_state == State.Initialized)
            return;
        m_pausePlayingButton.SetActive(false);
        m_stopPlayingButton.SetActive(false);
        m_unpausePlayingButton.SetActive(false);
        m_playingChangesButton.SetActive(false);

        m_playButton.SetActive(true);

        // The override button only comes back when recording is allowed, so a read-only player
        // never offers it.
        m_overrideRecordingButton.SetActive(m_allowedToRecord);
        GlobalManager.Instance.IHMManager.ShowAllDesktopUI();
        ChangeStateTo(State.Stopped);
        OnSaveableSessionChanges?.Invoke(this);
    }

    public void OnFinished()
    {
        m_pausePlayingButton.SetActive(false);
        m_stopPlayingButton.SetActive(false);
        m_unpausePlayingButton.SetActive(false);
        m_playingChangesButton.SetActive(false);

        m_playButton.SetActive(true);

        m_overrideRecordingButton.SetActive(m_allowedToRecord);
        GlobalManager.Instance.IHMManager.ShowAllDesktopUI();
        // Ended is kept apart from Stopped so the slider keeps its final position and time is not
        // reset to zero.
        ChangeStateTo(State.Ended);
        OnVideoEnded?.Invoke(this);
    }

    /// <summary>
    /// False play button which actually calls start playing method
    /// </summary>
    /// <param name="context"></param>
    public void StartPlaying(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        StartPlaying();
    }

    public void StartPausePlayingHotkey(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // Don't record shortcut if player in VR mode
        if (VSPlayer.Instance.IsVRMode())
            return;

        // Hotkeys act on release only, so one key press toggles once rather than on both press and
        // release.
        if(context.canceled)
        {
            if(m_state == State.Playing)
            {
                PausePlaying();
            }
            else if(m_state == State.Paused)
            {
                UnPausePlaying();
            } else
            {
                // Any state other than Playing or Paused, including Unpaused, starts a fresh
                // playback.
                StartPlaying();
            }
        }
    }

    public void ForwardHotkey(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // Don't record shortcut if player in VR mode
        if (VSPlayer.Instance.IsVRMode())
            return;

        if (context.canceled)
            SetForward();
    }

    public void FastForwardHotkey(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // Don't record shortcut if player in VR mode
        if (VSPlayer.Instance.IsVRMode())
            return;

        if (context.canceled)
            SetFastForward();
    }

    public void FastBackwardHotkey(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // Don't record shortcut if player in VR mode
        if (VSPlayer.Instance.IsVRMode())
            return;

        if (context.canceled)
            SetFastBackward();
    }

    public void BackwardHotkey(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // Don't record shortcut if player in VR mode
        if (VSPlayer.Instance.IsVRMode())
            return;

        if (context.canceled)
            SetBackward();
    }

    public void StopHotkey(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // Don't record shortcut if player in VR mode
        if (VSPlayer.Instance.IsVRMode())
            return;

        if (context.canceled)
            StopPlaying();
    }

    public void StartPlaying()
    {
        // Restarting while playing first goes through StopPlaying, which resets time and the
        // slider to zero and raises the save event.
        if(m_state == State.Playing)
            StopPlaying();
        else if(m_state == State.Ended)
        {
            m_time = 0;
            m_slider.value = 0;
        }

        m_overrideRecordingButton.SetActive(false);
        m_recordButton.SetActive(false);

        m_playButton.SetActive(false);

        m_stopPlayingButton.SetActive(true);
        m_pausePlayingButton.SetActive(true);
        m_playingChangesButton.SetActive(true);

        ChangeStateTo(State.Playing);
        // Every start plays forward at the minimum speed, whatever speed was last chosen.
        SetForward();
    }

    public void SetMaxTimeValue(float time)
    {
        m_slider.maxValue = time;
    }

    public void PausePlaying()
    {
        m_stopPlayingButton.SetActive(true);
        m_playButton.SetActive(false);

        m_pausePlayingButton.SetActive(false);
        m_unpausePlayingButton.SetActive(true);
        m_playingChangesButton.SetActive(false);

        ChangeStateTo(State.Paused);
        // Pausing counts as a session change to save, like stopping.
        OnSaveableSessionChanges?.Invoke(this);
    }

    public void UnPausePlaying()
    {
        m_pausePlayingButton.SetActive(true);
        m_unpausePlayingButton.SetActive(false);
        m_playingChangesButton.SetActive(true);

        ChangeStateTo(State.Unpaused);
        // Unpausing also resets the speed to normal forward; the Unpaused state keeps time
        // advancing in FixedUpdate like Playing, and the call stores Playing.
        SetForward();
    }

    public void StartRecording()
    {
        // Stops any playback first so recording begins from a reset timeline and the stop buttons
        // are hidden.
        StopPlaying();
        m_playButton.SetActive(false);

        m_overrideRecordingButton.SetActive(false);
        m_recordButton.SetActive(false);
        m_stopRecordingButton.SetActive(true);
        ChangeStateTo(State.Recording);
    }

    public void Initialize(bool hasSomethingToRead)
    {
        m_playButton.SetActive(hasSomethingToRead);

        if (m_allowedToRecord)
        {
            // With content present, recording is offered as an override; with none, as a fresh
            // record, and never both at once.
            m_overrideRecordingButton.SetActive(hasSomethingToRead);
            m_recordButton.SetActive(!hasSomethingToRead);
        }
        else
        {
            m_overrideRecordingButton.SetActive(false);
            m_recordButton.SetActive(false);
        }
        
        m_stopRecordingButton.SetActive(false);

        m_stopPlayingButton.SetActive(false);
        m_pausePlayingButton.SetActive(false);
        m_playingChangesButton.SetActive(false);
        m_unpausePlayingButton.SetActive(false);
        m_time = 0;
        m_slider.value = 0;
        // Time and slider are zeroed directly here because the change to Initialized raises no
        // event.
        ChangeStateTo(State.Initialized);
    }

    public void SetForward()
    {
        m_speed = m_minSpeed;
        ChangeStateTo(State.Forwarding);
    }

    public void SetBackward()
    {
        m_speed = -m_minSpeed;
        ChangeStateTo(State.Reversing);
    }

    public void SetFastForward()
    {
        m_speed = m_maxSpeed;
        ChangeStateTo(State.FastForwarding);
    }

    public void SetFastBackward()
    {
        m_speed = -m_maxSpeed;
        ChangeStateTo(State.FastReversing);
    }


    public void BackToInitializedState()
    {
        ChangeStateTo(State.Initialized);
    }

    /// <summary>
    /// Occurs to edit the toolbox in the descktop mode
    /// Removes the key binds to avoid a key pressed exception
    /// </summary>
    private void OnDestroy()
    {
        // Mini UI is using instantiate there is no need to have something done here
        if (this.m_toolBehaviour && this.m_toolBehaviour.m_isMiniature)
        {
            return;
        }

        StopPlaying();

        // Don't use the instance method here because it might not be there anymore.
        InputManager manager = InputManager.Instance;
        // The input manager may already be destroyed during scene teardown, so the unsubscribe is
        // guarded.
        if(manager != null) { 
            manager.MediaPlayerPausePlay -= StartPausePlayingHotkey;
            manager.MediaPlayerFastBackward -= FastBackwardHotkey;
            manager.MediaPlayerBackward -= BackwardHotkey;
            manager.MediaPlayerStop -= StopHotkey;
            manager.MediaPlayerFastForward -= FastForwardHotkey;
            manager.MediaPlayerForward -= ForwardHotkey;
        }
    }

    public void SetCurrentTime(float newTime)
    {
        // Only the time is set; the slider catches up on the next playing tick.
        m_time = newTime;
    }
}
