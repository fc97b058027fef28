// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessLayer (the Unity engine is not here): the post-processing v2 camera layer.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
    }
}
