// Stand-in for UnityEngine.Sprite (the Unity engine is not here): a texture and the rectangle of it the sprite shows.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>The sprite's box in units, around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                if (pixelsPerUnit == 0f || rect.width == 0f || rect.height == 0f) return new Bounds(Vector3.zero, Vector3.zero);
                Vector2 units = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                var center = new Vector3((0.5f - pivot.x / rect.width) * units.x, (0.5f - pivot.y / rect.height) * units.y, 0f);
                return new Bounds(center, new Vector3(units.x, units.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }
}
