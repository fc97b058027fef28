// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessRenderContext (the Unity engine is not here): what an effect renders with.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessRenderContext
    {
        public Camera camera { get; set; }
        public CommandBuffer command { get; set; } = new CommandBuffer();
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public PropertySheetFactory propertySheets { get; } = new PropertySheetFactory();
    }
}
