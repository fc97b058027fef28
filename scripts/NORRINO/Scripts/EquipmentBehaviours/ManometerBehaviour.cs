/*
 * Maps a normalized value from 0 to 1 onto an analog meter reading between minValue and
 * realMaxValue, and maps readings back. Awake caches the range and sets up the displayer before
 * any Start runs. SetValue and GetValue are inverse conversions through that cached range.
 * DisplayerInitialization can later replace the bounds, the scale and the unit.
 */
using Script.Interaction.InteractiveSystem.Displayers;
using UnityEngine;

namespace NORRINO.Scripts.EquipmentBehaviours
{
    public class ManometerBehaviour : MonoBehaviour
    {
        [SerializeField] private AnalogMeterBehaviour m_displayer;
    
        public float realMaxValue;
        public float maxDisplayableValue;
        public float minValue;
        public string myUnit;
        private float m_rangeValue;
    
        private void Awake()
        {
            m_rangeValue = realMaxValue - minValue;
            // The displayer is given minValue and maxDisplayableValue, while conversions use
            // realMaxValue, so the dial scale and the mapped range can differ.
            m_displayer.Initialize(minValue, maxDisplayableValue, myUnit);
        }

        private void Start() { }

        private void Update() { }

        /// <summary>
        /// Passes the value to the displayer without scaling or the 0 to 1 check, so it must
        /// already be in display units.
        /// </summary>
        public void InitializePressure(float value)
        {
            m_displayer.SetValue(value);
        }

        public void SetValue(float value)
        {
            // Bounds are inclusive. Values outside them are logged and dropped, so the displayer
            // keeps its previous reading.
            if (value >= 0.0f && value <= 1.0f)
            {
                // For example, with minValue 0 and realMaxValue 10, an input of 0.3 sends 3 to the
                // displayer.
                m_displayer.SetValue(value * m_rangeValue + minValue);
            }
            else
            {
                Debug.LogError(
                    $"OutOfBounds : expected value between 0 and 1 but was {value}. On gameObject {this.gameObject.name}");
            }
        }

        public float GetValue()
        {
            // minValue is subtracted before dividing.
            float value = (m_displayer.GetValue() - minValue) / m_rangeValue;
            if (value < 0 || value > 1)
            {
                Debug.LogError($"OutOfBounds : expected value between 0 and 1 but was {value}. On gameObject {this.gameObject.name}");
                // With minValue 0 and range 10, a reading of 12 gives 1.2, which is logged and
                // returned as 1.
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
        /// The int arguments are stored into float fields.
        /// </summary>
        public void DisplayerInitialization(int minValue, int maxDisplayableValue, int realMaxValue, string unit)
        {
            this.minValue = minValue;
            this.realMaxValue = realMaxValue;
            // m_rangeValue is recomputed so set values use the new bounds.
            m_rangeValue = this.realMaxValue - this.minValue;
            m_displayer.Initialize(minValue, maxDisplayableValue, unit);
        }
    }
}
