using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using VS;

/// <summary>
/// Drives a Unity VideoPlayer from the media player controls and lists imported videos as
/// selectable groups; reverse playback is emulated by stepping frames back in FixedUpdate.
/// </summary>
public class VideoPlayerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Get the behaviour of the media player
    /// </summary>
    /// <returns>Media player behaviour</returns>
    public MediaPlayerBehaviour GetMediaPlayer() {
        return m_mediaPlayer;
    }

    /// <summary>
    /// Get the list of groups that are instantiated in the video player
    /// </summary>
    /// <returns></returns>
    public List<GameObject> GetInstancedGroups() {
        return m_instanciedGroups;
    }

    /// <summary>
    /// Get the reverse speed
    /// </summary>
    /// <returns></returns>
    public int GetReverseSpeed() {
        return m_reverseSpeed;
    }

    /// <summary>
    /// Set the video player
    /// </summary>
    /// <param name="videoPlayer">Video player</param>
    public void SetVideoPlayer(VideoPlayer videoPlayer) {
        m_videoPlayer = videoPlayer;
    }

    /// <summary>
    /// Get the video player
    /// </summary>
    /// <returns>Video Player</returns>
    public VideoPlayer GetVideoPlayer() {
        return m_videoPlayer;
    }

    /// <summary>
    /// Set the url of the video and play it
    /// </summary>
    /// <param name="url">Video path</param>
    public void SetUrlVideo(string url)
    {
        // StartCoroutine throws on an inactive object, so a URL set while the panel is hidden is
        // ignored rather than queued.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(LoadVideoFromUrl(url));
    }

    /// <summary>
    /// Load the video from its url
    /// </summary>
    /// <param name="url">Video path</param>
    private IEnumerator LoadVideoFromUrl(string url) {
        // Stopping first resets the controls before the new source replaces the current one.
        m_mediaPlayer.Stop.Invoke();
        m_videoPlayer.source = VideoSource.Url;
        m_videoPlayer.url = url;
        m_videoPlayer.Prepare();
        SetVideoName(url);

        // Texture size and length are only known once preparation completes, so the rest waits
        // here one frame at a time.
        while (!m_videoPlayer.isPrepared) { yield return null; }
        // The render texture must be released before its width and height can be changed, then
        // recreated at the new size.
        m_usedTexture.Release();
        SetVideoPlayerAspectRatioAuto();
        ResetTimer();
        m_usedTexture.Create();

        m_mediaPlayer.SetMaxTimeValue((float)m_videoPlayer.length);
    }

    /// <summary>
    /// Set the video player aspect ration according to its original ratio
    /// </summary>
    private void SetVideoPlayerAspectRatioAuto()
    {
        if(m_videoPlayer.texture != null)
        {
            Texture videoTexture = m_videoPlayer.texture;

            Debug.Log("Width = " + videoTexture.width + "; Height = " + videoTexture.height);

            // The texture is made square on the larger side, e.g. 1920x1080 gives 1920x1920, so
            // either orientation fits without cropping.
            int maxValue = Math.Max(videoTexture.width, videoTexture.height); // get the biggest
            m_usedTexture.width = maxValue;
            m_usedTexture.height = maxValue;


            // The screen becomes a square on the base size's height when the clip is narrower than
            // the base, otherwise on its width; for example 1080x1920 against a 16:9 base uses the
            // height.
            float clientRatio = (float)videoTexture.width / (videoTexture.height * 1.0f);
            float baseRatio = m_originalRatio.x / m_originalRatio.y;

            m_screen.GetComponent<RectTransform>().sizeDelta = clientRatio < baseRatio ? new Vector2(m_originalRatio.y, m_originalRatio.y) : new Vector2(m_originalRatio.x, m_originalRatio.x);
        }
    }

    /// <summary>
    /// Get the url of the video 
    /// </summary>
    /// <returns>Video url</returns>
    public string GetVideoUrl()
    {
        return m_url;
    }

    #region Unity Event Functions 
    void Start()
    {
        // The list is shared by reference, so Update notices new imports by comparing its count.
        m_listVideoPaths = Script.General.Managers.FileLoaderManager.Instance.ImportedVideoPath;
        LinkingMediaPlayer();
        SetVideoPlayerAspectRatioAuto();
        m_mediaPlayer.Initialize(true);
    }

    void Update() {
        // Only a change in count triggers a rebuild; replacing a path while keeping the same count
        // is not detected.
        if (m_updatedCount != m_listVideoPaths.Count) {
            RefreshList();
        }
    }

    /// <summary>
    /// Set the time of the by clicking
    /// </summary>
    public void SetSliderTimeByClicking()
    {
        float time = m_slider.value;
        m_mediaPlayer.m_time = time;
        // Frame and time are both set from the slider value in seconds, e.g. 2.5 s at 30 fps gives
        // frame 75.
        m_videoPlayer.frame = (long)(time * m_videoPlayer.frameRate);
        m_videoPlayer.time = time;
    }

    public void ResetTimer()
    {
        m_slider.value = 0;
        m_mediaPlayer.m_time = 0f;
    }

    #endregion

    #region Video frame Management Method

    private void FixedUpdate()
    {
        if(Reverse)
        {
            m_timer += Time.fixedDeltaTime;
            // Every half second the frame goes back by half the reverse speed in seconds of video,
            // so reverse at speed 1 covers one second of video per second.
            if( m_timer >= 0.5)
            {
                // The integer division happens after the multiplication, so at 25 fps and speed 1
                // this is 25/2 = 12 frames per step.
                m_videoPlayer.frame -= (int)m_videoPlayer.frameRate * m_reverseSpeed/2; // reverse "speed" + shortening half the reverse speed (default: 1 second)
                m_timer = 0f;
            }
        }
    }

    #endregion

    #region Video display Management Method

    /// <summary>
    /// Display all the imported videos
    /// </summary>
    public void RefreshList() {
        // All previous entries are destroyed before rebuilding, so the list never holds
        // duplicates.
        foreach (GameObject toDestroy in m_instanciedGroups) {
            Destroy(toDestroy);
        }

        m_instanciedGroups.Clear();

        InstantiateNamesAsGroup();
    }

    /// <summary>
    /// Instantiating button for all files available
    /// </summary>
    private void InstantiateNamesAsGroup() {
        foreach (string path in m_listVideoPaths) {
            // Both error checks stop the whole loop, leaving the list partially built, while the
            // count below still marks it as up to date.
            if (!m_nameGroupPrefab) {
                Debug.LogError("[VideoPlayer] NameGroupPrefab is null.");
                break;
            }
            GameObject instantiatedObject = Instantiate(m_nameGroupPrefab, m_contentTransform);
            m_instanciedGroups.Add(instantiatedObject);

            NameGroupVideo fileManagerComponent = instantiatedObject.GetComponent<NameGroupVideo>();
            if (!fileManagerComponent) {
                Debug.LogError("[VideoPlayer] Prefab doesn't have NameGroupVideo component.");
                break;
            }
            fileManagerComponent.SetPath(path);
            fileManagerComponent.SetBehaviour(this);
        }

        // Recording the count stops Update from rebuilding again until the path list changes.
        m_updatedCount = m_listVideoPaths.Count;
    }

    /// <summary>
    /// Get the amount of displayed videos
    /// </summary>
    /// <returns></returns>
    public int GetUpdatedCount()
    {
        return m_updatedCount;
    }
    #endregion

    /// <summary>
    /// Set the name of the video on top of the screen
    /// </summary>
    /// <param name="videoPath">Video path</param>
    public void SetVideoName(string videoPath)
    {
        m_videoTitle.text = GetVideoNameFromPath(videoPath);
    }

    /// <summary>
    /// Get the name of the video from a path
    /// </summary>
    /// <param name="path">Video path</param>
    /// <returns></returns>
    private string GetVideoNameFromPath(string path)
    {
        // Only backslashes are treated as separators; a path without one is returned whole.
        int index = path.LastIndexOf('\\') + 1;
        return path.Substring(index);
    }

    #region Video media controller Management Method

    /// <summary>
    /// Link the external buttons to the player behaviour
    /// </summary>
    private void LinkingMediaPlayer() {
        m_mediaPlayer.Unpause.AddListener(PlayVideo);
        m_mediaPlayer.Play.AddListener(PlayVideo);
        m_mediaPlayer.Pause.AddListener(PauseVideo);
        m_mediaPlayer.Stop.AddListener(StopVideo);
        m_mediaPlayer.Forward.AddListener(SetForward);
        m_mediaPlayer.FastForward.AddListener(FastForward);
        m_mediaPlayer.FastReverse.AddListener(FastBackward);
        m_mediaPlayer.Reverse.AddListener(SetBackward);
        // End triggers StopVideo before OnEnd, so the video is rewound before the controls
        // reinitialise.
        m_mediaPlayer.End.AddListener(StopVideo);
        m_mediaPlayer.End.AddListener(OnEnd);
    }

    /// <summary>
    /// Call OnEnd() from the media player
    /// </summary>
    private void OnEnd() {
        m_mediaPlayer.Initialize(true);
    }

    /// <summary>
    /// Mute the audio of the video
    /// </summary>
    public void MuteVideo()
    {
        m_unmuteVideoButton.SetActive(true);
        m_muteVideoButton.SetActive(false);
        // Track 0 is the only audio track muted or unmuted.
        m_videoPlayer.SetDirectAudioMute(0, true);
    }

    /// <summary>
    /// Unmute the audio of the video
    /// </summary>
    public void UnmuteVideo()
    {
        m_muteVideoButton.SetActive(true);
        m_unmuteVideoButton.SetActive(false);
        m_videoPlayer.SetDirectAudioMute(0, false);
    }
  
    /// <summary>
    /// Set the forward speed to 1x speed
    /// </summary>
    public void SetForward()
    {
        Reverse = false;
        m_videoPlayer.playbackSpeed = 1f;
        m_videoPlayer.Play();
    }

    /// <summary>
    /// Set the forward speed to 4x speed
    /// </summary>
    public void FastForward()
    {
        Reverse = false;
        m_videoPlayer.playbackSpeed = 4;
        m_videoPlayer.Play();
    }

    /// <summary>
    /// Set the backward to 4x speed
    /// </summary>
    public void FastBackward()
    {
        // The player is paused during reverse because FixedUpdate moves the frame by hand.
        m_videoPlayer.Pause();
        Reverse = true;
        m_reverseSpeed = 4;
    }

    /// <summary>
    /// Set the backward to normal speed
    /// </summary>
    public void SetBackward()
    {
        m_videoPlayer.Pause();
        Reverse = true;
        m_reverseSpeed = 1;
    }

    /// <summary>
    /// Play the loaded video at normal speed
    /// </summary>
    public void PlayVideo()
    {
        Reverse = false;
        m_videoPlayer.playbackSpeed = 1;
        m_videoPlayer.Play();
    }

    /// <summary>
    /// Pause the loaded video
    /// </summary>
    public void PauseVideo()
    {
        Reverse = false;
        m_videoPlayer.Pause();
    }

    /// <summary>
    /// Stop the loaded video
    /// </summary>
    public void StopVideo()
    {
        Reverse = false;
        m_videoPlayer.Stop();
        // Recreating the texture clears the last shown frame, and Prepare makes the clip ready to
        // play again immediately.
        m_usedTexture.Release();
        m_usedTexture.Create();
        m_videoPlayer.Prepare();
        m_videoPlayer.playbackSpeed = 1;
    }
    #endregion

    /// <summary>
    /// Shows the list of current loaded videos.
    /// </summary>
    public void DisplayListImportedVideos()
    {
        Reverse = false;
        // Both the controller state and its Pause event are used so listeners such as PauseVideo
        // also run.
        m_mediaPlayer.PausePlaying();
        m_mediaPlayer.Pause.Invoke();
        m_secondaryScreenGameObject.SetActive(true);
        m_screenGameObject.SetActive(false);
        m_controlGameObject.SetActive(false);
    }

    /// <summary>
    /// Reverse to video player
    /// </summary>
    public void DisplayVideos()
    {
        Reverse = false;
        m_mediaPlayer.PausePlaying();
        m_mediaPlayer.Pause.Invoke();
        m_screenGameObject.SetActive(true);
        m_controlGameObject.SetActive(true);
        m_secondaryScreenGameObject.SetActive(false);
    }

    /// <summary>
    /// Pause the video when closing the panel.
    /// </summary>
    private void OnDisable()
    {
        m_mediaPlayer.PausePlaying();
        m_mediaPlayer.Pause.Invoke();
    }

    /// <summary>
    /// UI elements
    /// </summary>
    #region UI

    /// <summary>
    /// Set the aspect ratio.
    /// </summary>
    private void Awake()
    {
        // The screen's initial size is captured before anything resizes it, giving the base ratio
        // for every later video.
        m_originalRatio = m_screen.GetComponent<RectTransform>().rect.size;
        // A separate copy is used so the serialized asset itself is never resized or released.
        m_usedTexture = new RenderTexture(m_renderTexture);
        m_usedTexture.Create();
        m_screen.GetComponent<RawImage>().texture = m_usedTexture;
        m_videoPlayer.targetTexture = m_usedTexture;
    }

    /// <summary>
    /// ture if backward, false if forward
    /// </summary>
    public bool Reverse { get; set; } = false;
    private List<GameObject> m_instanciedGroups = new List<GameObject>();
    private int m_updatedCount;
    private int m_reverseSpeed = 1;
    private Vector2 m_originalRatio = Vector2.zero;
    private Vector3 m_displayedSize;

    [SerializeField]
    private VideoPlayer m_videoPlayer;
    [SerializeField]
    private MediaPlayerBehaviour m_mediaPlayer;
    [SerializeField]
    private GameObject m_screenGameObject;
    [SerializeField]
    private GameObject m_controlGameObject;
    [SerializeField]
    private GameObject m_secondaryScreenGameObject;
    [SerializeField]
    public List<string> m_listVideoPaths;
    [SerializeField]
    private GameObject m_nameGroupPrefab;
    [SerializeField]
    private GameObject m_muteVideoButton;
    [SerializeField]
    private GameObject m_unmuteVideoButton;
    [SerializeField]
    private Transform m_contentTransform;
    [SerializeField]
    private RenderTexture m_renderTexture;
    [SerializeField]
    private RenderTexture m_usedTexture;
    [SerializeField]
    private Slider m_slider;
    [SerializeField]
    private GameObject m_screen;
    [SerializeField]
    private TextMeshPro m_videoTitle;
    #endregion

    public string m_url;
    private float m_timer;

    #region avoid double trigger at the scene beginig
    /// <summary>
    /// -1 means no frame has been injected yet.
    /// </summary>
    private long m_injectedFrame = -1;

    /// <summary>
    /// Get frame count.
    /// </summary>
    /// <returns></returns>
    public long GetVideoCurrentFrame()
    {
        return m_videoPlayer.frame;
    }

    /// <summary>
    /// inject a new frame
    /// </summary>
    /// <param name="newFrame">Next frame</param>
    public void InjectFrame(long newFrame)
    {
        m_injectedFrame = newFrame;
    }

    /// <summary>
    /// trip one frame.
    /// </summary>
    public void TryPlayJustOneFrame()
    {
        StartCoroutine(CoroutinePlayOneFrameAndReturnToInjectedFrame());
    }

    /// <summary>
    /// Coroutine in order to display one frame to force unity to refresh and restore the video to his 'realframe exection moment'
    /// Use it to prevent abnormal double event when the scene start.
    /// </summary>
    IEnumerator CoroutinePlayOneFrameAndReturnToInjectedFrame()
    {
        // Playing for one frame and pausing forces the displayed frame to refresh before seeking
        // back to the injected frame.
        m_mediaPlayer.StartPlaying();

        yield return 0;
        m_mediaPlayer.PausePlaying();
        yield return 0;
        SetVideoCurrentFrame(m_injectedFrame);
    }

    /// <summary>
    /// Shange the video frame
    /// </summary>
    /// <param name="newFrame">Next frame</param>
    private void SetVideoCurrentFrame(long newFrame)
    {
        // Frame to seconds, e.g. frame 90 at 30 fps gives 3 s, applied to the slider, controller
        // and player together.
        float time = newFrame / (float)m_videoPlayer.frameRate;
        m_slider.value = time;
        m_mediaPlayer.m_time = time;
        m_videoPlayer.time = time;
        m_videoPlayer.frame = newFrame;
    }

    /// <summary>
    /// Is video loaded and ready to be played ? <br></br>
    /// Use it to ignore frame double trigger due to resume of unity.
    /// </summary>
    /// <returns></returns>
    public bool IsVideoPlayerReady()
    {
        return m_videoPlayer.isPrepared;
    }
    #endregion

}
