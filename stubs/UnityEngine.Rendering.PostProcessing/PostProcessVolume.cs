// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessVolume (the Unity engine is not here): a volume that keeps its profile.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile { get; set; }
    }
}
