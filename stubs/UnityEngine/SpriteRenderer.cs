// Stand-in for UnityEngine.SpriteRenderer (the Unity engine is not here): a sprite renderer that keeps
// its sprite, colour and sorting; draws nothing. Its local bounds are its sprite's.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
        public int sortingOrder { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }

        public override Bounds localBounds => sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }
}
