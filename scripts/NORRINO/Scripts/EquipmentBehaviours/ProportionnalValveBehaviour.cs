/*
 * Drives a digital meter from a normalized value from 0 to 1 and tints a renderer to show
 * activity. SetValue records the latest input in m_currentValue. Each frame, Update compares it
 * with m_lastValue: a change sets actionColor and cancels any pending reset. When nothing changes,
 * one coroutine is started that restores idleColor after m_maxTimeBeforeIdle seconds. The renderer
 * is optional, and every color write is skipped without it.
 */
using System.Collections;
using Script.Interaction.InteractiveSystem.Displayers;
using UnityEngine;

namespace NORRINO.Scripts.EquipmentBehaviours
{
    public class ProportionnalValveBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Measured in real time through WaitForSecondsRealtime, so Time.timeScale does not affect
        /// it.
        /// </summary>
        private float m_maxTimeBeforeIdle = 5.0f;
        
        [SerializeField] private DigitalMeterBehaviour m_displayer;

        public float realMaxValue;
        public float minValue;
        public string myUnit;
        private float m_rangeValue;

        [SerializeField]
        private Renderer m_renderer;
        public Color actionColor;
        public Color idleColor;
        
        private float m_currentValue;
        private float m_lastValue;
        private IEnumerator m_changeOfColorCoroutine;
        
        // Start is called before the first frame update
        void Start()
        {
            m_rangeValue = realMaxValue - minValue;
            SetDisplayerUnit(myUnit);
            // The displayer's maximum is realMaxValue rounded to an integer, so 7.6 becomes 8.
            m_displayer.SetMaxValue(Mathf.RoundToInt(this.realMaxValue));
            if (m_renderer) //Check if renderer was set in inspector
            {
                // Overwrites any idle color set in the inspector with the material's starting
                // color. Reading .material gives this renderer its own material instance.
                idleColor = m_renderer.material.color;
            }

            m_currentValue = m_displayer.GetValue();
            // Seeding both fields equally makes the first frame count as unchanged, so the idle
            // countdown starts at once.
            m_lastValue = m_currentValue;
        }

        // Update is called once per frame
        void Update()
        {
            if (!Mathf.Approximately(m_currentValue, m_lastValue))
            {
                // Cancels any pending reset, so idleColor returns only after a full quiet period
                // following the latest change.
                ChangeColor(false);
                if (m_changeOfColorCoroutine != null)
                {
                    StopCoroutine(m_changeOfColorCoroutine);
                    m_changeOfColorCoroutine = null;
                }
                m_lastValue = m_currentValue;
            }
            else
            {
                if (m_changeOfColorCoroutine != null)
                {
                    return; //There is already a coroutine for this
                }
                // The field stays non-null after the coroutine finishes, so Update keeps returning
                // early until the next change clears it. This means one reset per quiet period.
                m_changeOfColorCoroutine = ResetToIdle(m_maxTimeBeforeIdle);
                StartCoroutine(m_changeOfColorCoroutine);
            }
        }

        public void SetValue(float value)
        {
            if (value >= 0.0f && value <= 1.0f)
            {
                // There is no decimal scaling, so the reading is rounded to a whole unit. With
                // minValue 0 and a range of 100, 0.456 shows 46.
                m_displayer.SetValue(Mathf.RoundToInt((value * m_rangeValue) + minValue));
                // The normalized input is stored, not the rounded reading, and this is the value
                // Update compares.
                m_currentValue = value;
            }
            else
            {
                Debug.LogError("smthg");
            }
        }

        public float GetValue()
        {
            // Reads back the rounded integer, so after SetValue(0.456) on a range of 100 this
            // returns 0.46.
            float value = (m_displayer.GetValue() - minValue) / m_rangeValue;
            if (value < 0 || value > 1)
            {
                Debug.LogError("smthg");
                value = value < 0 ? 0 : 1;
            }
            return value;
        }

        private void ChangeColor(bool idle)
        {
            if (!m_renderer)
            {
                return;
            }
            if (idle)
            {
                m_renderer.material.color = idleColor;
            }
            else
            {
                m_renderer.material.color = actionColor;
            }
        }

        public void SetDisplayerUnit(string unit)
        {
            m_displayer.SetUnit(unit);
        }
    
        /// <summary>
        /// The displayer gets maxDisplayableValue through Initialization, unlike Start, which uses
        /// SetMaxValue with realMaxValue.
        /// </summary>
        public void DisplayerInitialization(int minValue, int maxDisplayableValue, int realMaxValue, string unit)
        {
            this.minValue = minValue;
            this.realMaxValue = realMaxValue;
            m_rangeValue = this.realMaxValue - this.minValue;
            m_displayer.Initialization(maxDisplayableValue, unit);
        }

        IEnumerator ResetToIdle(float maxTime)
        {
            // WaitForSecondsRealtime ignores pauses and time scaling.
            yield return new WaitForSecondsRealtime(maxTime);
            if (m_renderer)
            {
                m_renderer.material.color = idleColor;
            }
        }
    }
}
