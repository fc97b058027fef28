// Stand-in for UnityEngine.Collider (the Unity engine is not here): keeps enabled, isTrigger and its
// surface material; no physics runs. Its world bounds are what Physics queries test against.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get => material; set => material = value; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>A collider without a shape of its own: a point at its position.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Bounds b = bounds;
            if (!b.IntersectRay(ray, out float distance) || distance > maxDistance) return false;
            hitInfo = RaycastHit.On(this, ray, distance, b);
            return true;
        }
    }
}
