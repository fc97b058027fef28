// Stand-in for UnityEngine.RaycastHit (the Unity engine is not here): what a physics query hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;

        /// <summary>The hit of a ray on a box at a distance: the normal is the one of the face reached.</summary>
        internal static RaycastHit On(Collider collider, Ray ray, float distance, Bounds box)
        {
            Vector3 point = ray.GetPoint(distance);
            Vector3 local = point - box.center, ext = box.extents;
            Vector3 normal = Vector3.zero;
            float best = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float gap = Mathf.Abs(ext[axis] - Mathf.Abs(local[axis]));
                if (gap >= best) continue;
                best = gap;
                normal = Vector3.zero;
                normal[axis] = local[axis] >= 0 ? 1f : -1f;
            }
            if (distance == 0f) normal = -ray.direction;
            return new RaycastHit { collider = collider, point = point, normal = normal, distance = distance };
        }
    }
}
