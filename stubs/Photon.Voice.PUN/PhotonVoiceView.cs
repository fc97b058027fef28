// Stand-in for Photon.Voice.PUN.PhotonVoiceView (the Photon Voice library is not here): ties a networked
// object to its voice. It records when its object's Recorder records; nothing remote speaks here.
using Photon.Voice.Unity;
using UnityEngine;

namespace Photon.Voice.PUN
{
    public class PhotonVoiceView : MonoBehaviour
    {
        public bool IsRecording
        {
            get
            {
                Recorder recorder = GetComponentInChildren<Recorder>();
                return recorder && recorder.IsRecording;
            }
        }

        public bool IsSpeaking => false;
    }
}
