using Script.Interaction.InteractiveSystem.Displayers;
using UnityEngine;

namespace NORRINO.Scripts.EquipmentBehaviours
{
    /// <summary>
    /// Maps a normalized 0–1 input onto a digital displayer between minValue and realMaxValue.
    /// </summary>
    public class FlowMeterBehaviour : MonoBehaviour
    {
        [SerializeField] private DigitalMeterBehaviour m_displayer;

        public float realMaxValue;
        public float minValue;
        public string myUnit;
        private float m_rangeValue;
        private bool m_hasDecimals;
        private int m_precision;
    
        // Start is called before the first frame update
        void Start()
        {
            // Cached in Start and in DisplayerInitialization, so other later edits to minValue or
            // realMaxValue do not update the range.
            m_rangeValue = realMaxValue - minValue;
            SetDisplayerUnit(myUnit);
            m_hasDecimals = m_displayer.hasDecimals;
            m_precision = m_displayer.nbOfDecimals;
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void SetValue(float value)
        {
            if (value >= 0.0f && value <= 1.0f)
            {
                // With decimals the reading is sent as an integer scaled by 10^precision, e.g. 0.5
                // over a range of 10 with 2 decimals gives 500; minValue is scaled the same way.
                int drive = m_hasDecimals ? Mathf.RoundToInt(((value * m_rangeValue) + minValue) * Mathf.Pow(10, m_precision)) : Mathf.RoundToInt((value * m_rangeValue) + minValue);
                m_displayer.SetValue(drive);
            }
            else
            {
                Debug.LogError("smthg");
            }
        }

        public float GetValue()
        {
            // A range of zero (min equal to max) divides by zero here.
            float value = (m_displayer.GetValue() - (m_hasDecimals ? minValue * Mathf.Pow(10, m_precision) : minValue)) / m_rangeValue;
            if (m_hasDecimals)
            {
                value /= Mathf.Pow(10, m_precision);
            }
            // Out-of-range readings are logged and clamped to 0 or 1.
            if (value < 0 || value > 1)
            {
                Debug.LogError("smthg");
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
    
        public void DisplayerInitialization(int minValue, int maxDisplayableValue, int realMaxValue, string unit)
        {
            this.minValue = minValue;
            this.realMaxValue = realMaxValue;
            m_rangeValue = this.realMaxValue - this.minValue;
            m_displayer.Initialization(maxDisplayableValue, unit);
        }
    }    
}
