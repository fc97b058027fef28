/*
 * Holds a purge's on/off state as a plain bool in Actionnable<bool>, with no visual of its own,
 * starting false. Each frame, Update walks the base class's drivers, turns each driver's value
 * into a float and sets the state to whether that float is at least 0.5. Because SetState runs
 * inside the loop, every driver in turn overwrites the state, and the last driver in the list
 * decides it. The base override flag replaces any value written through SetState.
 */
using System;
using Script.Interaction.InteractiveSystem;
using UnityEngine;

namespace NORRINO.Scripts
{
    public class PurgeActionnable : Actionnable<bool>
    {
        /// <summary>
        /// The sole storage for the state, read back by ReadState.
        /// </summary>
        private bool m_state;

        protected override void Awake()
        {
            base.Awake();
            // Starts inactive; an active override would replace this false value.
            SetState(false);
        }

        /// <summary>
        /// Empty override, so no base Start code runs.
        /// </summary>
        protected override void Start() { }

        private void Update()
        {
            ReadDrivers();
        }

        public override bool ReadState()
        {
            return m_state;
        }

        public override void SetState(bool newValue)
        {
            // When overridden, m_overrideValue wins over the requested value.
            newValue = m_isOverridden ? m_overrideValue : newValue;
            m_state = newValue;
        }

        private void ReadDrivers()
        {
            // Only null is checked; an empty list simply runs no iterations and leaves the state
            // unchanged.
            if ( drivers == null ) return;

            // Every case below assigns this and the default throws, so the -1 never reaches the
            // threshold test.
            float newValue = -1f;
            
            foreach ( Script.Interaction.InteractiveSystem.GeneralActionnable actionnable in drivers ) 
            {
                switch ( actionnable )
                {
                    // A dual valve gives the product of its two values.
                    case DualFlywheelNeedleValveActionnable dual:
                        var state = dual.ReadState();
                        newValue = state.Primary * state.Secondary;
                        break;
                    case FlowMeterActionnable flow:
                        newValue = flow.ReadState();
                        break;
                    case FlywheelNeedleValveActionnable flywheelNeedle:
                        newValue = flywheelNeedle.ReadState();
                        break;
                    case KnifeGateValveActionnable knifeGate:
                        newValue = knifeGate.ReadState();
                        break;
                    case ManometerActionnable manometer:
                        newValue = manometer.ReadState();
                        break;
                    case AreaActionnable area:
                        var successValue = area.ReadState();
                        newValue = successValue ? 1f : 0f;
                        break;
                    case PressureGaugeActionnable pressureGauge:
                        newValue = pressureGauge.ReadState();
                        break;
                    case ProportionalValveActionnable proportionalValve:
                        newValue = proportionalValve.ReadState();
                        break;
                    case PurgeActionnable purge:
                        var state3 = purge.ReadState();
                        newValue = state3 ? 1f : 0f;
                        break;
                    case QuarterTurnValveActionnable quarterTurn:
                        newValue = quarterTurn.ReadState();
                        break;
                    case BooleanActionnable booleanActionnable:
                        var state2 = booleanActionnable.ReadState();
                        newValue = state2 ? 1f : 0f;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("actionnable");
                }

                // The threshold is inclusive: exactly 0.5 counts as active, unlike the strict
                // above-0.5 labels on the valves.
                var state4 = newValue >= 0.5f;
                // This is applied per driver, so the last one wins: drivers reading 0.9 then 0.1
                // end with the state false.
                SetState(state4);
            }
        }

        public override string GetStateLabel(bool state) 
        {
            // Labels the state "Activée" when true and "Fermée" when false.
            return state ? "Activée" : "Fermée";
        }
    }
}
