// Stand-in for UnityEngine.BoxCollider (the Unity engine is not here): a box given by a local centre and size.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => Renderer.TransformBounds(transform.localToWorldMatrix, new Bounds(center, size));
    }
}
