// Stand-in for UnityEngine.Rendering.PostProcessing.FloatParameter (the Unity engine is not here): a float effect setting.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }
}
