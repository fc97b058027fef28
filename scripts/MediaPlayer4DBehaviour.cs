/*
 * Shows the media player and hands it to the 4D manager's scenario driver, or hides it after
 * stopping playback and removing the driver's listeners. Start finds the player, subscribes to its
 * End event, hides it and then opens the scenario. Each End opens the scenario again, so the
 * driver re-initializes the same player. On destroy, the miniature is reset and playback and
 * listeners are cleared, but only when both the manager and the player exist.
 */
using UnityEngine;
using Script.General.Managers;
using Script.My4D;
using TMPro;

public class MediaPlayer4DBehaviour : MonoBehaviour
{
    [SerializeField] private MediaPlayerBehaviour m_mediaPlayerBehaviour;
    [SerializeField] private TextMeshProUGUI m_scenarioTitle;

    [SerializeField] private GameObject m_openButton;
    [SerializeField] private GameObject m_closeButton;

    [SerializeField] private TabletteMiniatureBehavior m_miniatureBehavior;

    private Manager4D m_manager4D;

    private void Start()
    {
        // OpenScenario, CloseScenario and OnDestroy all go through this manager, so it must be
        // read before any of them runs.
        m_manager4D = GlobalManager.Instance.Manager4D;

        if (!m_mediaPlayerBehaviour)
        {
            // Falls back to a child search only when no player was assigned in the inspector.
            m_mediaPlayerBehaviour = GetComponentInChildren<MediaPlayerBehaviour>();
        }

        if (!m_mediaPlayerBehaviour)
        {
            Debug.LogError("No MediaPlayerBehaviour referenced or found on the gameObject or it's children");
            // Removing this component leaves the GameObject in place. The player is null here, so
            // the null check in OnDestroy skips its cleanup.
            Destroy(this);
            return;
        }

        ListenToMediaPlayerEvents();
        // The player is hidden first so that OpenScenario below activates it before the driver
        // initializes it.
        m_mediaPlayerBehaviour.gameObject.SetActive(false);

        OpenScenario();
    }

    public void OpenScenario()
    {
        m_mediaPlayerBehaviour.gameObject.SetActive(true);
        m_manager4D.ScenarioDriver.InitializeMediaPlayer(m_mediaPlayerBehaviour);
    }

    public void CloseScenario()
    {
        m_mediaPlayerBehaviour.StopPlaying();
        m_manager4D.ScenarioDriver.RemoveAllListenersFromMediaPlayer(m_mediaPlayerBehaviour);
        // The listeners are removed before the player is hidden.
        m_mediaPlayerBehaviour.gameObject.SetActive(false);
    }

    private void ListenToMediaPlayerEvents()
    {
        m_mediaPlayerBehaviour.End.AddListener(OnEnd);
    }

    void OnEnd()
    {
        OpenScenario();
    }

    private void OnDestroy()
    {
        if (m_manager4D && m_mediaPlayerBehaviour != null)
        {
            m_miniatureBehavior.SetNormal();
            m_mediaPlayerBehaviour.StopPlaying();
            m_manager4D.ScenarioDriver.RemoveAllListenersFromMediaPlayer(m_mediaPlayerBehaviour);
        }
    }
}
