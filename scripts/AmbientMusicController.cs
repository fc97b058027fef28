using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;

/// <summary>
/// Manages the state of the ambient ost
/// </summary>
public class AmbientMusicController : MonoBehaviour
{
    /// <summary>
    /// Current amient music.
    /// </summary>
    [SerializeField]
    private AudioSource m_ambientMusic;
    
    /// <summary>
    /// State of the ambient music
    /// </summary>
    private bool m_wasPaused;

    #region Control from desktop UI
    [SerializeField]
    private Image m_desktopSoundController;
    
    [SerializeField]
    private Color m_desktopColorOn;
    
    [SerializeField]
    private Color m_desktopColorOff;
    #endregion
    
    private void Start()
    {
        // Music already playing at start is paused through the desktop path so the icon colour
        // matches. The source is then disabled; the next toggle enables it again.
        if (m_ambientMusic && m_ambientMusic.isPlaying)
        {
            PauseOrUnpauseMusicViaDesktop();
            m_ambientMusic.enabled = false;
        }
    }
    
    /// <summary>
    /// Changes the state pause/no-pause of the current music
    /// </summary>
    public void PauseOrUnpauseMusic()
    {
        // True when the music was not playing, so this call resumes it.
        m_wasPaused = !m_ambientMusic.isPlaying;
        if (!m_ambientMusic.enabled)
            m_ambientMusic.enabled = true;
        
        if (m_wasPaused)
            m_ambientMusic.UnPause();
        else
            m_ambientMusic.Pause();
            
    }

    /// <summary>
    /// Changes the state pause/no-pause of the current music from the UI.
    /// </summary>
    public void PauseOrUnpauseMusicViaDesktop()
    {
        PauseOrUnpauseMusic();
        if (!m_desktopSoundController) 
            return;
        // The "on" colour follows a resume, the "off" colour a pause.
        m_desktopSoundController.color = m_wasPaused 
            ? m_desktopColorOn 
            : m_desktopColorOff;
    }
}
