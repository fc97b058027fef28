// Stand-in for UnityEngine.AudioSource (the Unity engine is not here): a sound emitter that keeps its
// clip, settings and play state; no sound is made, and a clip plays until stopped.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float time { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; time = 0f; }
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { isPlaying = false; time = 0f; }
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = clip != null;
    }
}
