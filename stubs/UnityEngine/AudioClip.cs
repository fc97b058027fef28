// Stand-in for UnityEngine.AudioClip (the Unity engine is not here): a sound whose samples are kept
// in memory; nothing is played.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] m_data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        /// <summary>
        /// The stream argument is ignored in this stub, so the clip always keeps every sample in
        /// memory, unlike Unity, which streams the clip's data when stream is true.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(m_data, start, data, 0, Math.Min(data.Length, Math.Max(0, m_data.Length - start)));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, m_data, start, Math.Min(data.Length, Math.Max(0, m_data.Length - start)));
            return true;
        }
    }
}
