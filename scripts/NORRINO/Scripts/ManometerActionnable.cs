/*
 * Wraps a ManometerBehaviour as an Actionnable<float>, so reading and writing the state are
 * delegated to the behaviour's GetValue and SetValue. Every frame, Update averages the values of
 * the base class's drivers and pushes the mean into the behaviour. Boolean drivers count as 0 or
 * 1, and dual valves as the product of their two values. The text label comes from the behaviour's
 * displayed value rather than from the state passed in.
 */
using NORRINO.Scripts.EquipmentBehaviours;
using Script.Interaction.InteractiveSystem;
using UnityEngine;

namespace NORRINO.Scripts
{
    public class ManometerActionnable : Actionnable<float>
    {
        [SerializeField] private ManometerBehaviour m_behaviour;
        /// <summary>
        /// Only base setup runs. Unlike the valves, no starting value is written, so the behaviour
        /// keeps its own initial value.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Empty override, so base Start logic does not run.
        /// </summary>
        protected override void Start() { }
        private void Update()
        {
            ReadDrivers();
        }
    
        public override float ReadState()
        {
            return m_behaviour.GetValue();
        }

        public override void SetState(float newValue)
        {
            // When the base override is active, m_overrideValue replaces the requested value.
            newValue = m_isOverridden ? m_overrideValue : newValue;
            // No range check is done here; any limits are the behaviour's concern.
            m_behaviour.SetValue(newValue);
        }
        private void ReadDrivers()
        {
            // Without drivers, the gauge value changes only through direct SetState calls.
            if ( drivers == null || drivers.Count == 0) return;

            float sum = 0f;
            
            foreach ( Script.Interaction.InteractiveSystem.GeneralActionnable actionnable in drivers ) 
            {
                switch ( actionnable )
                {
                    // A dual valve adds the product of its two values.
                    case DualFlywheelNeedleValveActionnable dual:
                        var state = dual.ReadState();
                        sum += state.Primary * state.Secondary;
                        break;
                    case FlowMeterActionnable flow:
                        sum += flow.ReadState();
                        break;
                    case FlywheelNeedleValveActionnable flywheelNeedle:
                        sum += flywheelNeedle.ReadState();
                        break;
                    case KnifeGateValveActionnable knifeGate:
                        sum += knifeGate.ReadState();
                        break;
                    case ManometerActionnable manometer:
                        sum += manometer.ReadState();
                        break;
                    case AreaActionnable area:
                        var areaSuccess = area.ReadState();
                        sum += areaSuccess ? 1f : 0f;
                        break;
                    case PressureGaugeActionnable pressureGauge:
                        sum += pressureGauge.ReadState();
                        break;
                    case ProportionalValveActionnable proportionalValve:
                        sum += proportionalValve.ReadState();
                        break;
                    case PurgeActionnable purge:
                        var state3 = purge.ReadState();
                        sum += state3 ? 1f : 0f;
                        break;
                    case QuarterTurnValveActionnable quarterTurn:
                        sum += quarterTurn.ReadState();
                        break;
                    case BooleanActionnable booleanActionnable:
                        var state2 = booleanActionnable.ReadState();
                        sum += state2 ? 1f : 0f;
                        break;
                    // An unhandled driver type throws and stops this frame's averaging.
                    default:
                        throw new System.ArgumentOutOfRangeException("actionnable");
                }
            }

            // Mean over all drivers, for example 0.2, 0.6 and true give 1.8 / 3 = 0.6.
            sum /= drivers.Count;
            // Negative means are skipped. Any non-negative mean, including one above 1, goes
            // straight to the behaviour.
            if (sum >= 0f)
                SetState(sum);
        }

        public override string GetStateLabel(float state) 
        {
            // The state argument is ignored: the label is whatever the behaviour currently
            // displays.
            return m_behaviour.GetDisplayerTrueValue();
        }
    }
}
