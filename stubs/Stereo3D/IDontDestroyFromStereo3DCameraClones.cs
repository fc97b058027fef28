// Stand-in for BridgeScriptsAndStereo3D.IDontDestroyFromStereo3DCameraClones, the stereo plug-in's
// marker for camera components its camera clones keep.
namespace BridgeScriptsAndStereo3D
{
    public interface IDontDestroyFromStereo3DCameraClones
    {
    }
}
