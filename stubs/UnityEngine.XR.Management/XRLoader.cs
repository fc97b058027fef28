// Stand-in for UnityEngine.XR.Management.XRLoader (the Unity engine is not here): an XR runtime's loader; none is here.
namespace UnityEngine.XR.Management
{
    public abstract class XRLoader : ScriptableObject
    {
    }
}
