// Stand-in for ReadyPlayerMe.VoiceHandler (the Ready Player Me avatar SDK is not here): moves an avatar's mouth with a sound; plain here, it keeps its sound settings.
using UnityEngine;

namespace ReadyPlayerMe
{
    public class VoiceHandler : MonoBehaviour
    {
        public AudioProviderType AudioProvider;
        public AudioClip AudioClip;
        public AudioSource AudioSource;
    }
}
