// Stand-in for UnityEngine.WaitForEndOfFrame (the Unity engine is not here): resumes after LateUpdate.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
