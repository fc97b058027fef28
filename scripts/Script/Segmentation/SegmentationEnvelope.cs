/*
 * Holds three alternative colliders for a segmentation envelope (a sphere, a box and a box used as
 * a cylinder) and exposes whichever one ChangeEnvelope activated. That active collider, kept in
 * m_envelope, feeds the physics overlap query in GetColliders, the region built by GetVolume, and
 * the renderer, collider and bounds getters. Before ChangeEnvelope runs, m_envelope is null, so
 * Representation returns null and those getters throw. IsPointIn works differently: it tests a
 * point against the sphere or against bounds supplied by the caller.
 */
using System;
using System.Linq;
using Script.PointCloudDisplay;
using UnityEngine;

namespace Script.Segmentation
{
    public class SegmentationEnvelope : MonoBehaviour
    {
        [SerializeField] private SphereCollider m_sphereEnvelope;
        [SerializeField] private BoxCollider m_cubeEnvelope;
        [SerializeField] private BoxCollider m_cylinderEnvelope;
        [SerializeField] private Renderer m_sphereEnvelopeRenderer;

        private float m_radius;
        
        private Collider m_envelope;

        public GameObject Representation => m_envelope != null ? m_envelope.gameObject : null;
        public SegmentationItem.SegmentationEnvelopeType Type { get; private set; }
        public Transform Transform => Representation.transform;

        public float GetSphereRadius()
        {
            // Gives the world radius as the local radius scaled by the x component of the lossy
            // scale, so it assumes uniform scale; for example, radius 0.5 with scale 4 gives 2.
            return m_sphereEnvelope.radius * m_sphereEnvelope.transform.lossyScale.x;
        }

        public Renderer GetRenderer()
        {
            return Representation.GetComponent<Renderer>();
        }

        public Collider GetCollider()
        {
            return Representation.GetComponent<Collider>();
        }

        public Material[] GetSharedMaterials()
        {
            return GetRenderer().sharedMaterials;
        }

        public Bounds GetBounds()
        {
            return GetRenderer().bounds;
        }

        public void ChangeEnvelope(SegmentationItem.SegmentationEnvelopeType envelopeType)
        {
            Type = envelopeType;
            
            // Exactly one child collider is left active, and it becomes the envelope used by the
            // other members.
            switch (Type)
            {
                case SegmentationItem.SegmentationEnvelopeType.Sphere:
                    m_sphereEnvelope.gameObject.SetActive(true);
                    m_cubeEnvelope.gameObject.SetActive(false);
                    m_cylinderEnvelope.gameObject.SetActive(false);
                    m_envelope = m_sphereEnvelope;
                    break;
                case SegmentationItem.SegmentationEnvelopeType.Cube:
                    m_sphereEnvelope.gameObject.SetActive(false);
                    m_cubeEnvelope.gameObject.SetActive(true);
                    m_cylinderEnvelope.gameObject.SetActive(false);
                    m_envelope = m_cubeEnvelope;
                    break;
                case SegmentationItem.SegmentationEnvelopeType.Cylinder:
                    m_sphereEnvelope.gameObject.SetActive(false);
                    m_cubeEnvelope.gameObject.SetActive(false);
                    m_cylinderEnvelope.gameObject.SetActive(true);
                    m_envelope = m_cylinderEnvelope;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public (Collider[], int) GetColliders(SegmentationItem.SegmentationDataType dataType)
        {
            // A fixed buffer of 100000 slots; the NonAlloc queries stop adding results once it is
            // full.
            Collider[] colliders = new Collider[100000];
            int numberOfColliders;
            
            // Cloud queries the displayed octree layer, while every other data type, including
            // Both and None, queries the two 3D model layers.
            int mask = dataType == SegmentationItem.SegmentationDataType.Cloud
                ? LayerMask.GetMask("Octree Displayed")
                : LayerMask.GetMask("3D_Models_World", "3D_Models_Keyplan");
            
            var t = m_envelope.transform;
            
            if (m_envelope is SphereCollider sphereCollider)
            {
                numberOfColliders = Physics.OverlapSphereNonAlloc(t.position,sphereCollider.radius * t.lossyScale.x, colliders, 
                    mask, QueryTriggerInteraction.Collide);
            }
            else
            {
                // Box and cylinder both use an oriented box whose half extents are half the lossy
                // scale, which matches a unit-size collider. Trigger colliders are included in
                // both queries.
                numberOfColliders = Physics.OverlapBoxNonAlloc(t.position, t.lossyScale * 0.5f, colliders, t.rotation,
                    mask, QueryTriggerInteraction.Collide);
            }
            
            // The envelope's own collider is set to null rather than removed, so the returned
            // count still includes its slot and callers must skip null entries.
            if (numberOfColliders > 0 && colliders.Contains(m_envelope))
            {
                colliders[Array.IndexOf(colliders, m_envelope)] = null;
            }
            
            return (colliders, numberOfColliders);
        }

        public IRvRegion GetVolume()
        {
            if (Type is SegmentationItem.SegmentationEnvelopeType.Cylinder)
            {
                var t = m_cylinderEnvelope.transform;
                // The cylinder's radius is half the y scale, its axis is the forward direction and
                // its length is the z scale; for example, scale (1, 2, 5) gives radius 1 and
                // length 5.
                return new RvCylinder(t.position, t.lossyScale.y * 0.5f, t.forward, t.lossyScale.z);
            }

            if (Type is SegmentationItem.SegmentationEnvelopeType.Cube)
            {
                // The cube region is described entirely by its world-to-local matrix.
                return new RvCube(m_cubeEnvelope.transform.worldToLocalMatrix);
            }
            
            if (Type is SegmentationItem.SegmentationEnvelopeType.Sphere)
            {
                var t = m_sphereEnvelope.transform;
                return new RvSphere(t.position, m_sphereEnvelope.radius * t.lossyScale.x);
            }

            // Any other type yields IRvRegion.Nothing.
            return IRvRegion.Nothing;
        }

        /// <returns>
        /// True if the position is in
        /// </returns>
        public bool IsPointIn(SegmentationItem.SegmentationEnvelopeType segmentationEnvelopeType, Vector3 position, Bounds optionalBoxBounds)
        {
            switch (segmentationEnvelopeType)
            {
                // The ratio between the width of the supplied bounds and the width of the sphere
                // renderer's bounds rescales the world radius, which is scaled again by this
                // object's x scale. For example, widths 2 and 4 give a ratio of 0.5, which halves
                // the allowed distance from this object's position.
                case SegmentationItem.SegmentationEnvelopeType.Sphere:
                    // Sometimes inconsistent Bounds between the Renderer and the Prefab so we use the ratio for normalize the result
                    float ratioBounds = optionalBoxBounds.size.x / m_sphereEnvelopeRenderer.bounds.size.x;
                    return (Vector3.Distance(position, transform.position) <= GetSphereRadius() * transform.lossyScale.x * ratioBounds);
                case SegmentationItem.SegmentationEnvelopeType.Cube:
                    // Cube and cylinder both reduce to an axis-aligned containment check on the
                    // supplied bounds.
                    return optionalBoxBounds.Contains(position);
                case SegmentationItem.SegmentationEnvelopeType.Cylinder:
                    return optionalBoxBounds.Contains(position);
                default:
                    throw new ArgumentOutOfRangeException(nameof(segmentationEnvelopeType), segmentationEnvelopeType,
                        null);
            }
        }
    }
}
