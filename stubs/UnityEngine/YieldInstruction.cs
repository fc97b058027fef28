// Stand-in for UnityEngine.YieldInstruction (the Unity engine is not here): the base of what a coroutine yields.
namespace UnityEngine
{
    public class YieldInstruction { }
}
