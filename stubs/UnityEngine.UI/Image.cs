// Stand-in for UnityEngine.UI.Image (the Unity UI package is not here): a sprite on a canvas; it
// keeps its sprite and fill settings and draws nothing.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
    }
}
