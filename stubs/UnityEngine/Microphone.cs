// Stand-in for UnityEngine.Microphone (the Unity engine is not here): the host has no microphone
// device read here, so a recording is silence: Start gives a clip of the asked length, filled as
// real time passes, until End.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Microphone
    {
        private static AudioClip s_clip;
        private static Stopwatch s_clock;
        private static bool s_loop;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            s_clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            s_loop = loop;
            s_clock = Stopwatch.StartNew();
            return s_clip;
        }

        public static int GetPosition(string deviceName)
        {
            if (s_clock == null || s_clip == null) return 0;
            long recorded = (long)(s_clock.Elapsed.TotalSeconds * s_clip.frequency);
            return (int)(s_loop ? recorded % s_clip.samples : System.Math.Min(recorded, s_clip.samples));
        }

        public static void End(string deviceName) { s_clock = null; }
    }
}
