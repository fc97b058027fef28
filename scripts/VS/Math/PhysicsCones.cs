using System.Collections.Generic;
using UnityEngine;

namespace VS.Math
{
    /// <summary>
    /// Cone casts: what a cone from an origin along a direction touches, widening from a point at the
    /// origin to maxRadius at maxDistance.
    /// </summary>
    public static class PhysicsCones
    {
        public static RaycastHit[] ConeCastAll(Vector3 origin, float maxRadius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // A sphere as wide as the cone's mouth, swept from behind the origin, holds the whole
            // cone; the hits outside the cone's angle are then dropped.
            Vector3 startPoint = origin - direction.normalized * maxRadius;
            RaycastHit[] sphereHits = Physics.SphereCastAll(startPoint, maxRadius, direction, maxDistance + maxRadius, layerMask, queryTriggerInteraction);
            float coneAngle = Mathf.Atan2(maxRadius, maxDistance) * Mathf.Rad2Deg;
            var coneHits = new List<RaycastHit>();
            foreach (RaycastHit hit in sphereHits)
            {
                Vector3 toHit = hit.point - origin;
                if (toHit == Vector3.zero || Vector3.Angle(direction, toHit) <= coneAngle)
                {
                    coneHits.Add(hit);
                }
            }
            return coneHits.ToArray();
        }
    }
}
