// Stand-in for UnityEngine.AnimationCurve (the Unity engine is not here): a curve set in the editor;
// the scripts only hold it.
namespace UnityEngine
{
    public class AnimationCurve
    {
    }
}
