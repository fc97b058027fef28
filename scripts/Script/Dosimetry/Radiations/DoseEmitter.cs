/*
 * Reports this object's DoseRate to dosimeters that overlap its collider, checking at a fixed
 * interval. FixedUpdate adds up physics time and runs one check per period. Each check first does
 * a sphere query around the renderer's bounds, limited to the Player layer. It then confirms a
 * real collider overlap with ComputePenetration before calling SetDoseRateValue on the dosimeter.
 * Because these steps are virtual, a subclass can change the query, the overlap test or the value
 * that is sent.
 */
using Script.Dosimetry.Devices;
using UnityEngine;

namespace Script.Dosimetry.Radiations
{
    public class DoseEmitter : MonoBehaviour
    {
        [SerializeField]
        float m_periodOfOverlappingChecks = 0.5f;
        [SerializeField]
        protected float m_doseRate;
        [SerializeField]
        float m_currentTimer;
        [SerializeField]
        protected LayerMask m_layerMask;

        MeshRenderer m_meshRenderer;
        Collider m_collider;


        public float DoseRate
        {
            get => m_doseRate;
            set => m_doseRate = value;
        }

        protected virtual void Awake()
        {
            m_meshRenderer = GetComponent<MeshRenderer>();
            m_collider = GetComponent<Collider>();

            // This replaces any mask set in the Inspector, so only colliders on the Player layer
            // are queried.
            m_layerMask = LayerMask.GetMask("Player");
        }


        protected virtual void FixedUpdate()
        {
            m_currentTimer += Time.fixedDeltaTime;
            if (m_currentTimer >= m_periodOfOverlappingChecks)
            {
                CheckForOverlappingDosimeter();
                // Subtracting the period instead of zeroing the timer keeps the leftover time, so
                // checks stay on a 0.5 s rhythm. With a 0.02 s step, that is one check every 25
                // steps.
                m_currentTimer -= m_periodOfOverlappingChecks;
            }
        }

        protected virtual void CheckForOverlappingDosimeter()
        {
            Collider[] results = new Collider[100];
            Bounds bounds = m_meshRenderer.bounds;
            // The radius is the half-diagonal of the renderer's bounding box, so the sphere
            // encloses the whole box. Triggers count as hits, and only the first 100 hits fit in
            // the buffer.
            int size = Physics.OverlapSphereNonAlloc(bounds.center, bounds.extents.magnitude, results, m_layerMask, QueryTriggerInteraction.Collide);

            for (int i = 0; i < size; ++i)
            {
                // triggered by exposition zone
                HandleOneOverlappingCollider(results, i);
            }
        }

        protected virtual void HandleOneOverlappingCollider(Collider[] results, int i)
        {
            Collider current = results[i];
            if (!current.TryGetComponent(out DosimeterBehaviour dosimeterBehaviour))
                return;

            if (!CheckForPenetration(current))
                return;

            UpdateDosimeter(dosimeterBehaviour);
        }

        protected virtual void UpdateDosimeter(DosimeterBehaviour dosimeterBehaviour)
        {
            dosimeterBehaviour.SetDoseRateValue(DoseRate);
        }

        protected virtual bool CheckForPenetration(Collider currentCollider)
        {
            Transform currentColliderTransform = currentCollider.transform;
            Transform transform = base.transform;
            return Physics.ComputePenetration(
                currentCollider,
                currentColliderTransform.position,
                currentColliderTransform.rotation,
                m_collider,
                transform.position,
                transform.rotation,
                out var _,
                out var _);

        }


    }
}
