// Stand-in for UnityEngine.WaitForFixedUpdate (the Unity engine is not here): resumes after FixedUpdate.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction { }
}
