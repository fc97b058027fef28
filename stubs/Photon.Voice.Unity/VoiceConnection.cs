// Stand-in for Photon.Voice.Unity.VoiceConnection (the Photon Voice library is not here): the voice
// client's settings and its primary recorder, kept; it connects to nothing.
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Voice.Unity
{
    public class VoiceConnection : MonoBehaviour
    {
        public Recorder PrimaryRecorder { get; set; }
        public LoadBalancingClient Client { get; } = new LoadBalancingClient();
        public DebugLevel LogLevel { get; set; } = DebugLevel.ERROR;
    }
}
