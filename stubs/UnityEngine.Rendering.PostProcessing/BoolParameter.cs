// Stand-in for UnityEngine.Rendering.PostProcessing.BoolParameter (the Unity engine is not here): a bool effect setting.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }
}
