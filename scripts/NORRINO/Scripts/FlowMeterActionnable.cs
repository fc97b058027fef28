/*
 * Float actionnable that forwards its value to a FlowMeterBehaviour, which also produces the
 * displayed label. Each frame the drivers' average is written to the behaviour, and an override
 * replaces any written value.
 */
using NORRINO.Scripts.EquipmentBehaviours;
using Script.Interaction.InteractiveSystem;
using UnityEngine;

namespace NORRINO.Scripts
{
    /// <summary>
    /// Ce S.I fonctionne en manipulant un débitmètre de façon coordonnée avec un phénomène virtuel.
    /// </summary>
    public class FlowMeterActionnable : Actionnable<float>
    {
        /// <summary>
        /// Stores and displays the value, so every method here needs it assigned.
        /// </summary>
        [SerializeField] private FlowMeterBehaviour m_behaviour; // type de l'affichage du flowmeter

        protected override void Awake()
        {
            base.Awake();
            // Starts at zero, or at the override value when one is active.
            SetState(0.0f);
        }

        protected override void Start()
        {
        }

        private void Update()
        {
            ReadDrivers();
        }

        /// <summary>
        /// Read the value of the actionnable
        /// </summary>
        /// <returns>Float state of the actionnable</returns>
        public override float ReadState()
        {
            // Reads the value from the behaviour; this class keeps no copy of its own.
            return m_behaviour.GetValue();
        }

        /// <summary>
        /// Set the state of the actionnable
        /// </summary>
        /// <param name="newValue">the newValue of the actionnable</param>
        public override void SetState(float newValue)
        {
            newValue = m_isOverridden ? m_overrideValue : newValue;
            m_behaviour.SetValue(newValue);
        }


        /// <summary>
        /// Sums each driver's reading, counting booleans as 0 or 1 and a dual valve as the product
        /// of its two sides, then divides by the driver count. Example: a quarter-turn valve at 0.4
        /// and an area reading true give (0.4 + 1) / 2 = 0.7. A negative average is not applied,
        /// and an unknown driver type throws before anything is written.
        /// </summary>
        private void ReadDrivers()
        {
            if (drivers == null || drivers.Count == 0) return;

            float sum = 0f;
            foreach (GeneralActionnable actionnable in drivers)
            {
                switch (actionnable)
                {
                    case DualFlywheelNeedleValveActionnable interactiveSystem:
                        var (v1, v2) = interactiveSystem.ReadState();
                        sum += v1 * v2;
                        break;
                    case FlowMeterActionnable actionnable1:
                        sum += actionnable1.ReadState();
                        break;
                    case FlywheelNeedleValveActionnable actionnable1:
                        sum += actionnable1.ReadState();
                        break;
                    case KnifeGateValveActionnable actionnable1:
                        sum += actionnable1.ReadState();
                        break;
                    case ManometerActionnable actionnable1:
                        sum += actionnable1.ReadState();
                        break;
                    case AreaActionnable actionnable1:
                        var b1 = actionnable1.ReadState();
                        sum += b1 ? 1 : 0;
                        break;
                    case PressureGaugeActionnable actionnable1:
                        sum += actionnable1.ReadState();
                        break;
                    case ProportionalValveActionnable actionnable1:
                        sum += actionnable1.ReadState();
                        break;
                    case PurgeActionnable actionnable1:
                        var b2 = actionnable1.ReadState();
                        sum += b2 ? 1 : 0;
                        break;
                    case QuarterTurnValveActionnable actionnable1:
                        sum += actionnable1.ReadState();
                        break;
                    case BooleanActionnable actionnable1:
                        var b3 = actionnable1.ReadState();
                        sum += b3 ? 1 : 0;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(actionnable));
                }
            }

            sum /= drivers.Count;

            if (sum >= 0)
                SetState(sum);
        }

        // L'état donné au S.I. est un float mais il est converti en (float -> float*) -> string avec la fonction du BEHAVIOUR
        override public string GetStateLabel(float state)
        {
            // The state argument is ignored. The label always describes the behaviour's current
            // value, so a label requested for any other state gets the same text.
            return m_behaviour.GetDisplayerTrueValue();
        }
    }
}
