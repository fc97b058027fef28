// Stand-in for Photon.Voice.Unity.Recorder (the Photon Voice library and the microphone are not here): a
// plain recorder that keeps its settings and recording state; it captures and transmits nothing.
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon.Voice.Unity
{
    public class Recorder : MonoBehaviour
    {
        public enum MicType
        {
            Unity,
            Photon
        }

        public DebugLevel LogLevel { get; set; } = DebugLevel.ERROR;
        public MicType MicrophoneType { get; set; }
        public bool ReactOnSystemChanges { get; set; }
        public bool SkipDeviceChangeChecks { get; set; }
        public bool AutoStart { get; set; } = true;
        public bool IsRecording { get; set; }
        public bool TransmitEnabled { get; set; }
        public bool VoiceDetection { get; set; }
        public float VoiceDetectionThreshold { get; set; } = 0.01f;

        /// <summary>Set when a setting needs the recording restarted; no device change is seen here.</summary>
        public bool RequiresRestart { get; private set; }

        public void RestartRecording(bool force = false)
        {
            RequiresRestart = false;
            IsRecording = true;
        }

        public void StopRecording()
        {
            IsRecording = false;
        }
    }
}
