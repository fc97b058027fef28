// Stand-in for ReadyPlayerMe.AudioProviderType (the Ready Player Me avatar SDK is not here): where a VoiceHandler's sound comes from.
namespace ReadyPlayerMe
{
    public enum AudioProviderType
    {
        Microphone,
        AudioClip
    }
}
