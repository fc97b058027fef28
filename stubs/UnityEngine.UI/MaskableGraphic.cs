// Stand-in for UnityEngine.UI.MaskableGraphic (the Unity UI package is not here): a graphic that a
// Mask may clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }
}
