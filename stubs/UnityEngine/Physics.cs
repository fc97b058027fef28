// Stand-in for UnityEngine.Physics (the Unity engine is not here): no simulation runs. The scene
// queries test rays, spheres, boxes and capsules against the world bounds of the enabled colliders
// of active objects in the layer mask, which is enough for picking and proximity jobs. As the engine's,
// a ray doesn't hit a collider it starts inside.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        public static bool queriesHitTriggers { get; set; } = true;

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            bool withTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return Object.FindObjectsOfType<Collider>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (withTriggers || !c.isTrigger));
        }

        private static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction triggers, float radius = 0f)
        {
            foreach (var collider in Candidates(layerMask, triggers))
            {
                Bounds box = collider.bounds;
                if (radius > 0f) box.Expand(radius * 2f);
                if (!box.IntersectRay(ray, out float distance) || distance > maxDistance || (radius == 0f && distance < 0f)) continue;
                RaycastHit hit = RaycastHit.On(collider, ray, distance, box);
                // A swept sphere touches the collider at the collider's point nearest the sphere's centre.
                if (radius > 0f && distance > 0f) hit.point = collider.bounds.ClosestPoint(hit.point);
                yield return hit;
            }
        }

        /// <summary>
        /// Hits are sorted nearest first here. Unity documents the order of RaycastAll results as
        /// undefined.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Hits(ray, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance).ToArray();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction), results);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Hits(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction, radius).OrderBy(h => h.distance).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (orientation == default) orientation = Quaternion.identity;
            Bounds box = Renderer.TransformBounds(Matrix4x4.TRS(center, orientation, Vector3.one), new Bounds(Vector3.zero, halfExtents * 2f));
            return Fill(Candidates(mask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray(), results);
        }

        /// <summary>
        /// The capsule is tested as the axis-aligned box around its segment, grown by the radius.
        /// Colliders near that box's corners therefore count here, though Unity's capsule test
        /// would miss them.
        /// </summary>
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(point0, Vector3.zero);
            box.Encapsulate(point1);
            box.Expand(radius * 2f);
            return Fill(Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray(), results);
        }

        /// <summary>How far, and along which axis, collider A placed at its pose must move to leave
        /// collider B placed at its pose, from the boxes of both.</summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            // rotationA and rotationB are ignored. Only the world boxes are shifted to the given
            // positions, so the answer is always an axis-aligned push, whereas Unity works from
            // the real collider shapes at the given rotations.
            direction = Vector3.zero;
            distance = 0f;
            Bounds a = colliderA.bounds, b = colliderB.bounds;
            a.center += positionA - colliderA.transform.position;
            b.center += positionB - colliderB.transform.position;
            if (!a.Intersects(b)) return false;
            distance = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float push = b.max[axis] - a.min[axis], pull = a.max[axis] - b.min[axis];
                float depth = Mathf.Min(push, pull);
                if (depth >= distance) continue;
                distance = depth;
                direction = Vector3.zero;
                direction[axis] = push < pull ? 1f : -1f;
            }
            return distance > 0f;
        }

        private static int Fill<T>(T[] found, T[] results)
        {
            int count = Mathf.Min(found.Length, results.Length);
            System.Array.Copy(found, results, count);
            return count;
        }
    }
}
