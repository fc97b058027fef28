/*
 * Maps a normalized value from 0 to 1 onto an integer digital meter between minValue and maxValue,
 * and maps readings back. When the displayer has decimals, values are multiplied by
 * 10^nbOfDecimals so fractional digits survive as an integer. Awake caches the range and the
 * displayer's decimal settings. SetValue and InitializePressure share one scaling routine, and
 * GetValue undoes it.
 */
using Script.Interaction.InteractiveSystem.Displayers;
using UnityEngine;

namespace NORRINO.Scripts.EquipmentBehaviours
{
    public class PressureGaugeBehaviour : MonoBehaviour
    {
        [SerializeField] private DigitalMeterBehaviour m_displayer;

        public float maxValue;
        public float minValue;
        public string myUnit;
        private float m_rangeValue;
        private bool m_hasDecimals;
        private int m_precision;

        private void Awake()
        {
            // Cached here and in DisplayerInitialization, so other later edits to maxValue are ignored by the conversion.
            m_rangeValue = maxValue - minValue;
            SetDisplayerUnit(myUnit);
            m_hasDecimals = m_displayer.hasDecimals;
            // The decimal settings are read once here. DisplayerInitialization does not re-read
            // them.
            m_precision = m_displayer.nbOfDecimals;
        }

        private void Start() { }

        private void Update() { }

        public void InitializePressure(float value)
        {
            // Unlike SetValue, this skips the 0 to 1 check, so any input is scaled and shown.
            CalculateAndSetNumbersToDisplay(value);
        }
        
        public void SetValue(float value)
        {
            if (value >= 0.0f && value <= 1.0f)
            {
                CalculateAndSetNumbersToDisplay(value);
            }
            else
            {
                Debug.LogError("smthg");
            }
        }

        private void CalculateAndSetNumbersToDisplay(float value)
        {
            // For example, with minValue 0, maxValue 5 and 2 decimals, an input of 0.37 gives 1.85
            // × 100, which is 185. Without decimals it rounds to 2.
            int displayedValue = m_hasDecimals ? Mathf.RoundToInt(((value * m_rangeValue) + minValue) * Mathf.Pow(10, m_precision)) : Mathf.RoundToInt((value * m_rangeValue) + minValue);
            m_displayer.SetValue(displayedValue);
        }

        public float GetValue()
        {
            // The reverse of the scaling, removing the scaled minimum, dividing by the range and then by 10^precision.
            float value = (m_displayer.GetValue() - (m_hasDecimals ? minValue * Mathf.Pow(10, m_precision) : minValue)) / m_rangeValue;
            if (m_hasDecimals)
            {
                // Continuing the example, a reading of 185 gives 185 / 5 = 37, and then 37 / 100 =
                // 0.37.
                value /= Mathf.Pow(10, m_precision);
            }
            if (value < 0 || value > 1)
            {
                Debug.LogError("smthg");
                // Results outside 0 to 1 are logged and clamped to the nearest bound.
                value = value < 0 ? 0 : 1;
            }
            return value;
        }
    
        public string GetDisplayerTrueValue()
        {
            return m_displayer.GetValue().ToString() + " " + m_displayer.myUnit;
        }

        public void SetDisplayerUnit(string unit)
        {
            m_displayer.SetUnit(unit);
        }
    
        /// <summary>
        /// Only the range and the displayer are reset here. m_hasDecimals and m_precision keep
        /// their Awake values.
        /// </summary>
        public void DisplayerInitialization(int minValue, int maxDisplayedValue, int maxValue, string unit)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            m_rangeValue = this.maxValue - this.minValue;
            m_displayer.Initialization(maxDisplayedValue, unit);
        }
    }
}
