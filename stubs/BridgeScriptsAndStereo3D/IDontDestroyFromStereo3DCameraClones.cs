// Stand-in for BridgeScriptsAndStereo3D.IDontDestroyFromStereo3DCameraClones (the Stereo3D plug-in is not here): marks a camera script that the plug-in keeps on its camera clones.
namespace BridgeScriptsAndStereo3D
{
    public interface IDontDestroyFromStereo3DCameraClones
    {
    }
}
