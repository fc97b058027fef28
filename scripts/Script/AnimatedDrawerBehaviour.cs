/*
 * Moves a drawer back to its start over several frames once ResetPosition is called. Update then
 * lowers the linear drive's mapping value by m_resettingStep each frame until it is within one
 * step of zero, sets it to zero and ends the reset. If the drive's mapping change rate was about
 * zero when the reset was requested, the transform is also moved along the start–end line each
 * frame.
 */
using UnityEngine;

namespace Script
{
    public class AnimatedDrawerBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Amount subtracted from the mapping value per frame; with 0.1, a value of 0.35 goes to
        /// 0.25, 0.15 and 0.05, then snaps to 0 on the fourth frame.
        /// </summary>
        public float m_resettingStep = 0.1f;

        private VSLinearDrive m_linearDrive;

        private bool m_needToReset;

        /// <summary>
        /// Set only when the drive was not moving at request time, and cleared together with
        /// m_needToReset when the reset finishes.
        /// </summary>
        private bool m_forceRepositionning;
        // Start is called before the first frame update
        void Start()
        {
            if (!m_linearDrive)
                m_linearDrive = GetComponent<VSLinearDrive>();
        }

        // Update is called once per frame
        void Update()
        {
            if (m_needToReset)
                ResettingPosition();
        }

        private void ResettingPosition()
        {
            if (!m_linearDrive)
                return;

            if (m_linearDrive.linearMapping.value > m_resettingStep)
            {
                m_linearDrive.linearMapping.value -= m_resettingStep;

                if (m_forceRepositionning)
                {
                    transform.position = Vector3.Lerp(m_linearDrive.startPosition.position,
                        m_linearDrive.endPosition.position, m_linearDrive.linearMapping.value);
                }
            }
            else
            {
                m_linearDrive.linearMapping.value = 0f;

                if (m_forceRepositionning)
                    transform.position = m_linearDrive.startPosition.position;

                m_needToReset = false;
                m_forceRepositionning = false;
            }
        }

        public void ResetPosition()
        {
            if (!m_linearDrive)
                return;

            m_needToReset = true;
            if (Mathf.Approximately(m_linearDrive.GetMappingChangeRate(), 0f))
                m_forceRepositionning = true;
        }
    }
}
