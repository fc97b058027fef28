// Stand-in for UnityEngine.QueryTriggerInteraction (the Unity engine is not here): whether physics queries see triggers.
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }
}
