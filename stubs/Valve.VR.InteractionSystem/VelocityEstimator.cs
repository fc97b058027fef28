// Stand-in for Valve.VR.InteractionSystem.VelocityEstimator (SteamVR's Interaction System): estimates the
// velocity and angular velocity of its object from the change of its pose over the last frames, as working math.
using System.Collections;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    /// <summary>
    /// Averages per-frame samples of velocity and angular velocity much as SteamVR's
    /// VelocityEstimator does, except that a frame with no elapsed time adds no sample in this
    /// stub, where SteamVR's estimator divides by that frame time anyway.
    /// </summary>
    public class VelocityEstimator : MonoBehaviour
    {
        public int velocityAverageFrames = 5;
        public int angularVelocityAverageFrames = 11;
        public bool estimateOnAwake;

        private Coroutine m_routine;
        private int m_sampleCount;
        private Vector3[] m_velocitySamples;
        private Vector3[] m_angularVelocitySamples;

        private void Awake()
        {
            m_velocitySamples = new Vector3[velocityAverageFrames];
            m_angularVelocitySamples = new Vector3[angularVelocityAverageFrames];
            if (estimateOnAwake) BeginEstimatingVelocity();
        }

        public void BeginEstimatingVelocity()
        {
            FinishEstimatingVelocity();
            m_routine = StartCoroutine(EstimateVelocityCoroutine());
        }

        public void FinishEstimatingVelocity()
        {
            if (m_routine == null) return;
            StopCoroutine(m_routine);
            m_routine = null;
        }

        public Vector3 GetVelocityEstimate() => Average(m_velocitySamples);

        public Vector3 GetAngularVelocityEstimate() => Average(m_angularVelocitySamples);

        private Vector3 Average(Vector3[] samples)
        {
            int count = Mathf.Min(m_sampleCount, samples.Length);
            if (count == 0) return Vector3.zero;
            Vector3 sum = Vector3.zero;
            for (int i = 0; i < count; i++) sum += samples[i];
            return sum / count;
        }

        private IEnumerator EstimateVelocityCoroutine()
        {
            m_sampleCount = 0;
            Vector3 previousPosition = transform.position;
            Quaternion previousRotation = transform.rotation;
            while (true)
            {
                yield return new WaitForEndOfFrame();
                float delta = Time.deltaTime;
                if (delta <= 0f) continue;

                m_velocitySamples[m_sampleCount % m_velocitySamples.Length] = (transform.position - previousPosition) / delta;

                // The rotation since the last frame, as an axis scaled by the angle turned per second.
                Quaternion deltaRotation = transform.rotation * Quaternion.Inverse(previousRotation);
                deltaRotation.ToAngleAxis(out float angle, out Vector3 axis);
                if (angle > 180f) angle -= 360f;
                m_angularVelocitySamples[m_sampleCount % m_angularVelocitySamples.Length] = axis * (angle * Mathf.Deg2Rad / delta);

                m_sampleCount++;
                previousPosition = transform.position;
                previousRotation = transform.rotation;
            }
        }
    }
}
