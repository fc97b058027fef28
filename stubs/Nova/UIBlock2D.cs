// Stand-in for Nova.UIBlock2D (Nova UI library, not here): a 2D block keeping its border, gradient
// and image (a sprite or a texture, the last one set wins).
using UnityEngine;

namespace Nova
{
    public class UIBlock2D : UIBlock
    {
        private Border m_border;
        private RadialGradient m_gradient;

        public ref Border Border => ref m_border;
        public ref RadialGradient Gradient => ref m_gradient;
        public Sprite Sprite { get; private set; }
        public Texture2D Texture { get; private set; }

        public void SetImage(Sprite sprite)
        {
            Sprite = sprite;
            Texture = null;
        }

        public void SetImage(Texture2D texture)
        {
            Texture = texture;
            Sprite = null;
        }
    }
}
