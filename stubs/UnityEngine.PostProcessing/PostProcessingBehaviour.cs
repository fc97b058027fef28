// Stand-in for UnityEngine.PostProcessing.PostProcessingBehaviour (the Unity engine is not here): the camera's post-processing (v1) component; keeps its profile.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile { get; set; }
    }
}
