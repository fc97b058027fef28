// Stand-in for UnityEngine.Video.VideoPlayer (the Unity engine is not here): keeps its source, time and
// play state; no video is decoded, so a prepared video has no texture, and its frame rate and length
// are only those given to it (what the engine's decoder would read from the clip).
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        private readonly Dictionary<ushort, bool> m_audioMute = new Dictionary<ushort, bool>();

        public VideoSource source { get; set; }
        public string url { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Texture texture => null;
        public float playbackSpeed { get; set; } = 1f;
        public double time { get; set; }
        public long frame { get; set; } = -1;
        public float frameRate { get; set; }
        public double length { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Prepare() => isPrepared = true;
        public void Play() { isPrepared = true; isPlaying = true; isPaused = false; }
        public void Pause() { isPlaying = false; isPaused = true; }
        public void Stop() { isPlaying = false; isPaused = false; isPrepared = false; time = 0d; frame = -1; }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => m_audioMute[trackIndex] = mute;
        public bool GetDirectAudioMute(ushort trackIndex) => m_audioMute.TryGetValue(trackIndex, out bool mute) && mute;
    }
}
