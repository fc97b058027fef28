// Stand-in for Nova.UIBlock (Nova UI library, not here): a block of the Nova UI tree keeping its
// color, size, position and visibility. Size and Position return references, so callers set
// single axes in place (block.Size.X = 10). Nothing is drawn or laid out.
using UnityEngine;

namespace Nova
{
    public class UIBlock : MonoBehaviour
    {
        private Length3 m_size;
        private Length3 m_position;

        public Color Color { get; set; } = Color.white;
        public bool Visible { get; set; } = true;
        public ref Length3 Size => ref m_size;
        public ref Length3 Position => ref m_position;

        /// <summary>The layer of the block's object.</summary>
        public int GameObjectLayer
        {
            get => gameObject.layer;
            set => gameObject.layer = value;
        }

        /// <summary>Sizes come only from the values set here, so there is nothing to recompute.</summary>
        public void CalculateLayout() { }
    }
}
