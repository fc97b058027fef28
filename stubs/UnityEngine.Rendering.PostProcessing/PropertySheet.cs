// Stand-in for UnityEngine.Rendering.PostProcessing.PropertySheet (the Unity engine is not here): a shader's material and its property block.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PropertySheet
    {
        internal PropertySheet(Material material) { this.material = material; }

        public Material material { get; }
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
    }
}
