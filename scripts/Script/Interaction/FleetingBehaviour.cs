/*
 * Destroys its GameObject after m_maxTimeBeforeDestruction seconds unless the countdown is
 * stopped. Only one countdown runs at a time: InitializeCoroutine stops the current one and starts
 * a fresh one from zero. SetState(false) stops it and blocks restarts until SetState(true), while
 * Disable blocks new countdowns and also spares the object when a running one ends.
 */
using System.Collections;
using UnityEngine;

namespace Script.Interaction
{
    public class FleetingBehaviour : MonoBehaviour
    {

        #region Fields

        public float m_maxTimeBeforeDestruction = 5;

        public bool m_startCoroutineOnStart = true;

        private IEnumerator m_coroutine;

        /// <summary>
        /// Checked both before a countdown starts and again when it finishes, so Disable takes
        /// effect even mid-countdown.
        /// </summary>
        private bool m_isEnabled = true;

        /// <summary>
        /// Set by SetState(false) so that a later InitializeCoroutine does nothing until
        /// SetState(true) or EndCoroutine clears the flag.
        /// </summary>
        private bool m_isChangingStateToNotDestroy = false;

        #endregion


        /// <summary>
        /// Only EndCoroutine clears the reference, so this stays true after a countdown ends on its
        /// own.
        /// </summary>
        private bool HasCoroutine
        {
            get
            {
                return m_coroutine != null;
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            if (!m_isEnabled)
                return;
            if (m_startCoroutineOnStart)
                InitializeCoroutine();
        }

        public void EndCoroutine()
        {
            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
                m_coroutine = null;
            }

            m_isChangingStateToNotDestroy = false;
        }

        public void InitializeCoroutine()
        {
            if (m_isChangingStateToNotDestroy || !m_isEnabled)
                return;

            EndCoroutine();
            m_coroutine = DestructionCoroutine(m_maxTimeBeforeDestruction);
            StartCoroutine(m_coroutine);
        }

        /// <summary>
        /// Toggles: a running countdown is stopped, otherwise one is started, which still does
        /// nothing while SetState(false) or Disable holds.
        /// </summary>
        public void SwitchState()
        {
            if (HasCoroutine)
            {
                EndCoroutine();
                return;
            }

            InitializeCoroutine();
        }

        public void SetState(bool startCoroutine)
        {
            if (startCoroutine)
            {
                m_isChangingStateToNotDestroy = false;
                InitializeCoroutine();
                return;
            }

            EndCoroutine();
            m_isChangingStateToNotDestroy = true;
        }

        public void Disable()
        {
            m_isEnabled = false;
        }

        public void Enable()
        {
            m_isEnabled = true;
        }

        /// <summary>
        /// Destroy this object when time is ellapsed
        /// </summary>
        private IEnumerator DestructionCoroutine(float maxTime)
        {
            float currentTime = 0;
            // Time is summed from per-frame deltaTime, so it follows Time.timeScale; at 60 frames
            // per second the default 5 s takes about 300 frames.
            while (currentTime < maxTime)
            {
                currentTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            if (!m_isEnabled)
                yield break;

            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            EndCoroutine();
        }
    }
}
