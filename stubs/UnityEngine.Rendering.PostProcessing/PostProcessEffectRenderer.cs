// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessEffectRenderer (the Unity engine is not
// here): the renderer of an effect; no post-processing pass runs here to call it.
namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        public abstract void Render(PostProcessRenderContext context);
    }
}
