// Stand-in for Photon.Voice.PUN.PhotonVoiceNetwork (the Photon Voice library is not here): the voice
// connection that goes with PUN, one per scene, made on first use.
using Photon.Voice.Unity;
using UnityEngine;

namespace Photon.Voice.PUN
{
    public class PhotonVoiceNetwork : VoiceConnection
    {
        private static PhotonVoiceNetwork s_instance;

        public static PhotonVoiceNetwork Instance
        {
            get
            {
                if (!s_instance) s_instance = FindObjectOfType<PhotonVoiceNetwork>(true);
                if (!s_instance) s_instance = new GameObject("PhotonVoiceNetwork").AddComponent<PhotonVoiceNetwork>();
                return s_instance;
            }
        }
    }
}
