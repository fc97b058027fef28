/*
 * Supported VR platforms, with NONE as the unset default.
 */
namespace VRUiKits.Utils
{
    public enum VRPlatform
    {
        NONE,
        OCULUS,
        VIVE,
        VIVE_STEAM2
    }
}
