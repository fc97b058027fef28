/*
 * Connects a ProportionnalValveBehaviour to the Actionnable<float> system: ReadState and SetState
 * delegate to the behaviour's GetValue and SetValue. The valve starts at 0 in Awake. Each frame,
 * Update sets it to the mean of the base class's drivers when that list is non-empty. Boolean
 * drivers count as 0 or 1, and dual valves as the product of their two values. The label is chosen
 * by a 0.5 threshold on the state passed in.
 */
using System;
using NORRINO.Scripts.EquipmentBehaviours;
using UnityEngine;

namespace NORRINO.Scripts 
{
    public class ProportionalValveActionnable : Script.Interaction.InteractiveSystem.Actionnable<float>
    {
        [SerializeField] private ProportionnalValveBehaviour m_behaviour;
    
        /// <summary>
        /// After base setup the valve is set to 0 through SetState, so an override active at this
        /// point would apply instead.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetState(0f);
        }

        /// <summary>
        /// Empty override, so base Start logic is skipped.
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
            // The override flag, when set, discards the caller's value in favour of
            // m_overrideValue.
            newValue = m_isOverridden ? m_overrideValue : newValue;
            // No range check is done here, unlike the wheel-driven valves; the behaviour receives
            // the value as is.
            m_behaviour.SetValue(newValue);
        }

        private void ReadDrivers()
        {
            // An empty or missing drivers list leaves the valve at its last value.
            if ( drivers == null || drivers.Count == 0) return;

            float sum = 0f;
            
            foreach ( Script.Interaction.InteractiveSystem.GeneralActionnable actionnable in drivers ) 
            {
                switch ( actionnable )
                {
                    // A dual valve counts as Primary × Secondary.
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
                    // Unknown driver types throw, so each type used as a driver needs a case here.
                    default:
                        throw new ArgumentOutOfRangeException("actionnable");
                }
            }

            // Mean of contributions, for example 0.8 and 0.4 give 0.6.
            sum /= drivers.Count;
            // Only negative means are dropped; values above 1 pass through to the behaviour.
            if (sum >= 0f)
                SetState(sum);
        }

        public override string GetStateLabel(float state) 
        {
            // A state of exactly 0.5 gives "Fermée"; the state must be above 0.5 for "Ouverte".
            return state > 0.5f ? "Ouverte" : "Fermée";
        }
    }
}
