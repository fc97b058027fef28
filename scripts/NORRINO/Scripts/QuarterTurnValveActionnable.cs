/*
 * Drives a quarter-turn valve's circular drive as a float state between 0 and 1 through
 * Actionnable<float>. The state is the drive's angle: reads outside the range are logged and
 * clamped, and writes outside it are logged and skipped. On each frame, Update replaces the state
 * with the average of the base class's drivers when the list has entries. Boolean drivers count as
 * 0 or 1, and dual valves as the product of their two values. A set override in the base makes
 * SetState apply the override value regardless of the argument.
 */
using System;
using NORRINO.Scripts;
using UnityEngine;

namespace NORRINO.Scripts
{
    public class QuarterTurnValveActionnable : Script.Interaction.InteractiveSystem.Actionnable<float>
    {
        /// <summary>
        /// Vérifier que le VSCircularDrive est sur le volant et pas le VSLinearDrive
        /// </summary>
        [SerializeField] private VSCircularDrive m_circularDrive;

        /// <summary>
        /// Base setup first, then the valve is set to 0 through SetState, where an active override
        /// takes precedence.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetState(0f);
        }

        /// <summary>
        /// The empty body means base Start logic never runs for this valve.
        /// </summary>
        protected override void Start() { }

        private void Update()
        {
            ReadDrivers();
        }

        public override float ReadState()
        {
            var angle = m_circularDrive.GetAngle();
            // Logs and clamps bad readings, for example -0.5 returns 0 and 2 returns 1.
            if (angle < 0f || angle > 1f)
            {
                Debug.LogError("DEBUG: QuarterTurnValveActionnable: " + gameObject.name + ": ReadState(): the parameter read is out of bounds. Should be within 0 and 1.");
                angle = angle < 0 ? 0 : 1;
            }

            return angle;
        }

        public override void SetState(float newValue)
        {
            // With an override active, the argument is replaced by m_overrideValue before
            // validation.
            newValue = m_isOverridden ? m_overrideValue : newValue;
            // No clamping on write: an out-of-range value leaves the drive untouched apart from a
            // logged error.
            if (newValue >= 0f && newValue <= 1f)
            {
                m_circularDrive.SetAngle(newValue);
            }
            else
            {
                Debug.LogError("DEBUG: QuarterTurnValveActionnable: " + gameObject.name +
                               ": ForceState(): the 'newValue' parameter is out of bounds. Should be within 0 and 1.");
            }
        }

        private void ReadDrivers()
        {
            // No drivers means the valve follows only the user or direct SetState calls.
            if ( drivers == null || drivers.Count == 0) return;

            float sum = 0f;
            
            foreach ( Script.Interaction.InteractiveSystem.GeneralActionnable actionnable in drivers ) 
            {
                switch ( actionnable )
                {
                    // A dual driver adds Primary × Secondary, for example 0.9 × 0.5 = 0.45.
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
                    // An unknown driver type throws, which ends this frame's update before any
                    // state is written.
                    default:
                        throw new ArgumentOutOfRangeException("actionnable");
                }
            }

            // Divides by the driver count, for example 0.45, true and 0.15 give 1.6 / 3 ≈ 0.533.
            sum /= drivers.Count;
            // Negative means are ignored. Means above 1 reach SetState and are rejected there.
            if (sum >= 0f)
                SetState(sum);
        }

        public override string GetStateLabel(float state) 
        {
            // Strict threshold: 0.5 reads "Fermée" and anything above reads "Ouverte".
            return state > 0.5f ? "Ouverte" : "Fermée";
        }
    }
}
