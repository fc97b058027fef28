// Stand-in for UnityEngine.SendMessageOptions (the Unity engine is not here): whether SendMessage needs a receiver.
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
