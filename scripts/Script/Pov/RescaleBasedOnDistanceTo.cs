/*
 * Scales the object so its world size grows linearly with its distance to a target, which is
 * either the player's head or a given transform. Initialize must run first, and until then Update
 * does nothing. Each frame, Update clamps the distance to [min, max] and multiplies it by a slope
 * taken from the two reference scales. It then divides by the parent's world scale, so the
 * resulting world size does not depend on the hierarchy.
 */
using UnityEngine;

namespace Script.Pov
{
    public class RescaleBasedOnDistanceTo : MonoBehaviour
    {
        public enum TargetType
        {
            Player,
            Object,
        }

        private TargetType m_targetType;
        private Transform m_target;
        private float m_targetScaleAt1Meter;
        private float m_targetScaleAt5Meters;
        private float m_minDistance;
        private float m_maxDistance;
        private float m_coefficient;
        /// <summary>
        /// Set only by Initialize; it keeps Update from using unset fields.
        /// </summary>
        private bool m_isInitialized;

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (!m_isInitialized)
            {
                return;
            }

            // Update the target if it is the player
            if (m_targetType == TargetType.Player)
            {
                // For Player, the head transform is fetched again every frame, so the target
                // passed to Initialize is not used.
                m_target = VSPlayer.Instance.hmdTransform;
            }

            // Get the distance from the object
            float distance = Vector3.Distance(this.transform.position, m_target.position);

            // Compute the new scale
            Vector3 scale = Vector3.one;
            // Outside [min, max] the size stays fixed: with coefficient 0.1, min 1 and max 10, a
            // distance of 0.5 gives 0.1 and a distance of 20 gives 1.
            if (distance < m_minDistance)
            {
                scale = Vector3.one * (m_coefficient * m_minDistance);
            }
            else if (distance > m_maxDistance)
            {
                scale = Vector3.one * (m_coefficient * m_maxDistance);
            }
            else
            {
                scale = Vector3.one * (m_coefficient * distance);
            }
            
            // Get the not-relative scale of the parent and reverse it
            Vector3 parentScale = this.transform.parent ? this.transform.parent.lossyScale : Vector3.one;
            // Dividing by the parent's lossyScale cancels its scaling: a computed 0.3 under a
            // parent of world scale 2 becomes a localScale of 0.15.
            Vector3 reverseParentScale  = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            
            // Update the scale
            this.transform.localScale = reverseParentScale;
        }

        public void Initialize(TargetType targetType, Transform target,
            float scaleAt1Meters,
            float scaleAt5Meters,
            float minDistance,
            float maxDistance
        )
        {
            m_targetType = targetType;
            m_target = target;
            m_targetScaleAt1Meter = scaleAt1Meters;
            m_targetScaleAt5Meters = scaleAt5Meters;
            m_minDistance = minDistance;
            m_maxDistance = maxDistance;
            // This is the slope over the 4 meters between the two reference points, with no
            // offset, so the scale is coefficient times distance: reference scales 0.1 and 0.5
            // give 0.1, and 3 meters then gives 0.3.
            m_coefficient = (m_targetScaleAt5Meters - m_targetScaleAt1Meter) / (5 - 1);
            m_isInitialized = true;
        }
    }
}
