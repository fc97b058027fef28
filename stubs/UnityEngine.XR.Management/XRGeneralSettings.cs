// Stand-in for UnityEngine.XR.Management.XRGeneralSettings (the Unity engine is not here): the XR
// plug-in settings, whose manager has no XR loader to start.
namespace UnityEngine.XR.Management
{
    public class XRGeneralSettings : ScriptableObject
    {
        public static XRGeneralSettings Instance { get; } = new XRGeneralSettings();

        public XRManagerSettings Manager { get; } = new XRManagerSettings();
    }
}
