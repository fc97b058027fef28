// Stand-in for UnityEngine.Rendering.CommandBuffer (the Unity engine is not here): a list of GPU commands; none are run.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
    }
}
