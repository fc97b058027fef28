// Stand-in for UnityEngine.Video.VideoSource (the Unity engine is not here): where a video comes from.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }
}
