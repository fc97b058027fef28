// Stand-in for UnityEngine.CapsuleCollider (the Unity engine is not here): a capsule given by a local centre,
// radius, height and axis (0 = X, 1 = Y, 2 = Z).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                float half = Mathf.Max(height * 0.5f, radius);
                var size = new Vector3(radius, radius, radius);
                size[direction] = half;
                return Renderer.TransformBounds(transform.localToWorldMatrix, new Bounds(center, size * 2f));
            }
        }
    }
}
