/*
 * Two modes for facing the camera: always, or on toggle.
 */
namespace VRUiKits.Demo
{
    public enum FaceCameraType
    {
        Always,
        OnToggle
    }
}
