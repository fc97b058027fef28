// Stand-in for UnityEngine.AudioType (the Unity engine is not here): the encodings an audio file may have.
namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN,
        WAV,
        MPEG
    }
}
