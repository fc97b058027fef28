using System.Collections.Generic;
using System.Linq;

namespace Script.My4D.Refacto
{
    /// <summary>
    /// Plays the selected 4D scenarios with a media player: the player's time (seconds from the
    /// start) moves every selected scenario to that time after its own start.
    /// </summary>
    public class ScenarioDriver
    {
        private List<Scenario4D> m_selected = new List<Scenario4D>();
        private MediaPlayerBehaviour m_mediaPlayer;

        public void Initialize(List<Scenario4D> selected)
        {
            m_selected = selected;
        }

        public void AddToSelectedList(Scenario4D scenario)
        {
            if (!m_selected.Contains(scenario)) m_selected.Add(scenario);
            RefreshMediaPlayer();
        }

        public void RemoveFromSelectedList(Scenario4D scenario)
        {
            m_selected.Remove(scenario);
            RefreshMediaPlayer();
        }

        public void InitializeMediaPlayer(MediaPlayerBehaviour mediaPlayer)
        {
            m_mediaPlayer = mediaPlayer;
            mediaPlayer.OnPlay.AddListener(OnPlay);
            mediaPlayer.Stop.AddListener(OnStop);
            RefreshMediaPlayer();
        }

        public void RemoveAllListenersFromMediaPlayer(MediaPlayerBehaviour mediaPlayer)
        {
            mediaPlayer.OnPlay.RemoveListener(OnPlay);
            mediaPlayer.Stop.RemoveListener(OnStop);
            if (m_mediaPlayer == mediaPlayer) m_mediaPlayer = null;
        }

        /// <summary>The player offers to play when a scenario is selected, up to the longest one.</summary>
        private void RefreshMediaPlayer()
        {
            if (m_mediaPlayer == null) return;
            m_mediaPlayer.Initialize(m_selected.Count > 0);
            long longest = m_selected.Select(scenario => scenario.EndTimeMillisec - scenario.StartTimeMillisec).DefaultIfEmpty(0).Max();
            m_mediaPlayer.SetMaxTimeValue(longest / 1000f);
        }

        private void OnPlay(double seconds)
        {
            foreach (Scenario4D scenario in m_selected)
                scenario.UpdateState(scenario.StartTimeMillisec + (long)(seconds * 1000));
        }

        private void OnStop() => OnPlay(0);
    }
}
