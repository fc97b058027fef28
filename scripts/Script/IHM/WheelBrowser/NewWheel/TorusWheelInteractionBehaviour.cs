/*
 * Turns rotation of a VSCircularDrive into stepped input for SearchWheelBehaviour. Each frame, the
 * change in local Z angle is split into whole 15-degree steps plus a remainder, and both are
 * passed to SetValue. The drive's angle is set as a fraction of its range, wrapped to 0..1. A
 * coroutine can also animate the drive up or down by a number of steps. That animation runs
 * through SetAngle, so Update picks up the movement the same way as a hand turn.
 */
using System.Collections;
using Script.IHM.WheelBrowser.NewWheel;
using UnityEngine;
using UnityEngine.Events;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class TorusWheelInteractionBehaviour : MonoBehaviour
    {
        [SerializeField]
        private SearchWheelBehaviour m_searchWheelBehaviour;
        /// <summary>
        /// Last Z angle seen, in degrees between 0 and 360 as localEulerAngles reports it.
        /// </summary>
        private float m_previousZAngle;
        private float m_currentZAngle;
        private float m_initAngle;
        [SerializeField]
        private VSCircularDrive m_vsCircularDrive;
        [SerializeField]
        private float m_maxTimeUpAndDownAnim = 2;
        private IEnumerator m_simulatedUpOrDownMovementCoroutine;

        private void Start()
        {
            if (!m_vsCircularDrive)
            {
                m_vsCircularDrive = GetComponent<VSCircularDrive>();
            }
            ReinitializeAngle();
        }

        private void Update()
        {
            m_currentZAngle = transform.localEulerAngles.z;
            if (!Mathf.Approximately(m_currentZAngle, m_previousZAngle))
            {
                float diff;
                // Wrap-around upward: previous 350 and current 10 give 10 + 360 - 350 = 20 instead
                // of -340.
                if (m_currentZAngle < 60f && m_previousZAngle > 300f)
                {
                    diff = m_currentZAngle + 360f - m_previousZAngle;
                }
                else if (m_currentZAngle > 300f && m_previousZAngle < 60f)
                {
                    // Wrap-around downward: previous 10 and current 350 give 350 - 360 - 10 = -20.
                    diff = m_currentZAngle - 360f - m_previousZAngle;
                }
                else
                {
                    diff = m_currentZAngle - m_previousZAngle;
                }
                // Differences within 0.001 of an integer are snapped to it, so Euler angle noise
                // does not shift the step count at a multiple of 15.
                float roundedDiff = Mathf.Round(diff);
                if (Mathf.Abs(roundedDiff - diff) < 1e-3)
                {
                    diff = roundedDiff;
                }
                // Truncates toward zero. A difference of 37 gives step 2 and remainder 7; a
                // difference of -37 gives step -2 and remainder -7, and the remainder is passed
                // negated.
                int intervalStep = diff < 0 ? Mathf.CeilToInt(diff / 15f) : Mathf.FloorToInt(diff / 15f);
                float angleOffset = diff - (intervalStep * 15);
                m_searchWheelBehaviour.SetValue(-angleOffset, intervalStep);
                // Only updated when the angle actually changed, so the next difference is measured
                // from here.
                m_previousZAngle = m_currentZAngle;
            }
        }

        /// <summary>
        /// remet la valeur du zAngle du menu à sa valeur initiale
        /// </summary>
        public void ReinitializeAngle()
        {
            // 7.5 degrees expressed as a fraction of the drive's range, half of one 15-degree
            // step; for example a 360-degree range gives 7.5 / 360 ≈ 0.0208.
            float a = 7.5f / (m_vsCircularDrive.maxAngle - m_vsCircularDrive.minAngle);
            m_vsCircularDrive.SetAngle(a);
            m_previousZAngle = transform.localEulerAngles.z;
            m_currentZAngle = m_previousZAngle;
            m_searchWheelBehaviour.SetValue(m_previousZAngle, m_currentZAngle);
        }
        public void CreateMovementUpOrDown(bool isMovementUp, float intervalNormalized, UnityAction actionOnEnd = null)
        {
            m_vsCircularDrive.enabled = false;
            // A running animation is stopped so only one moves the wheel at a time; its end action
            // then never runs.
            if (m_simulatedUpOrDownMovementCoroutine != null)
            {
                StopCoroutine(m_simulatedUpOrDownMovementCoroutine);
            }
            m_simulatedUpOrDownMovementCoroutine = SimulatedUpOrDownMovement(isMovementUp, intervalNormalized, actionOnEnd);
            StartCoroutine(m_simulatedUpOrDownMovementCoroutine);
            m_vsCircularDrive.enabled = true;
        }
        private IEnumerator SimulatedUpOrDownMovement(bool isMovementUp, float intervalNormalized, UnityAction actionOnEnd = null)
        {
            // Position inside the current 15-degree step, based on the last angle Update saw.
            float offsetFromCurrentInterval = Mathf.Abs(m_previousZAngle % 15);
            float sign = isMovementUp ? 1 : -1;
            // Distance to the step's middle at 7.5 in the direction of travel; for example, offset
            // 10 gives 2.5 moving up and -2.5 moving down.
            float actionNeededForCurrentInterval = isMovementUp ? offsetFromCurrentInterval - 7.5f : 7.5f - offsetFromCurrentInterval;
            // With intervalNormalized 1 and that 2.5, the target movement is 15 - 2.5 = 12.5
            // degrees.
            float actionNeededForInterval = intervalNormalized * 15f - actionNeededForCurrentInterval;
            float timeForFullRevolution = sign * (m_vsCircularDrive.maxAngle - m_vsCircularDrive.minAngle) * m_maxTimeUpAndDownAnim;
            // Converts degrees to a fraction of the range per second. With a range of 360 and a
            // duration of 2, 12.5 / 720 ≈ 0.0174 per second, which over 2 seconds is 12.5 / 360 of
            // the range.
            float angleStepPerSecond = actionNeededForInterval / timeForFullRevolution;
            float currentTime = 0;
            float targetedAngle = m_vsCircularDrive.GetAngle();
            while (currentTime < m_maxTimeUpAndDownAnim)
            {
                // The angle is set before waiting, so the increment computed after the final frame
                // is never applied.
                m_vsCircularDrive.SetAngle(targetedAngle);
                yield return new WaitForEndOfFrame();
                float dt = Time.deltaTime;
                currentTime += dt;
                targetedAngle += dt * angleStepPerSecond;
                // Wraps the fraction back into 0..1 so the drive can cross its zero point.
                if (targetedAngle > 1f)
                {
                    targetedAngle -= 1f;
                }

                if (targetedAngle < 0)
                {
                    targetedAngle += 1f;
                }
            }
            // Runs only when the animation completes, not when a newer call stops it.
            actionOnEnd?.Invoke();
            m_simulatedUpOrDownMovementCoroutine = null;
        }
    }
}
