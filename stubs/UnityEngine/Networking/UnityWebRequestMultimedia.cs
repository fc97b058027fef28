// Stand-in for UnityEngine.Networking.UnityWebRequestMultimedia (the Unity engine is not here): web requests for audio files.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
            => new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType));
    }
}
