// Stand-in for Valve.VR.OpenVR (OpenVR, a VR device runtime that is not here): its interfaces; none is loaded.
namespace Valve.VR
{
    public class OpenVR
    {
        public static object Input => null;
    }
}
