// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessEffectSettings (the Unity engine is not here): the settings of one effect.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value;
    }
}
