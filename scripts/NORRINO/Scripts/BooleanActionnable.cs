/*
 * Boolean actionnable backed by a BooleanBehaviour: reads and writes go straight to the behaviour,
 * and an override replaces any written value. Each frame it averages its drivers, counting
 * booleans as 0 or 1 and a dual valve as the product of its two values, and turns on when the
 * average reaches 0.5.
 */
using NORRINO.Scripts.EquipmentBehaviours;
using Script.Interaction.InteractiveSystem;
using UnityEngine;

namespace NORRINO.Scripts
{
    //Helper class
    public class BooleanActionnable : Actionnable<bool>
    {
        /// <summary>
        /// Holds the actual state, so ReadState and SetState both need it assigned.
        /// </summary>
        [SerializeField] private BooleanBehaviour m_behaviour;

        protected override void Awake()
        {
            base.Awake();
            // Starts off, or at the override value when one is active.
            SetState(false);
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
        /// <returns>Boolean state of the actionnable</returns>
        public override bool ReadState()
        {
            return m_behaviour.GetState();
        }

        /// <summary>
        /// Set the state of the actionnable
        /// </summary>
        /// <param name="newValue">the newValue of the actionnable</param>
        public override void SetState(bool newValue)
        {
            newValue = m_isOverridden ? m_overrideValue : newValue;
            m_behaviour.SetState(newValue);
        }

        /// <summary>
        /// With no drivers, the state set elsewhere is left alone. Example: an area reading true, a
        /// flow meter at 0.2 and a purge reading false give (1 + 0.2 + 0) / 3 = 0.4, so the state
        /// becomes off. An unknown driver type throws before any state is written.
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
                        // A dual valve at (0.5, 0.8) contributes 0.4 to the sum.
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
            // An average of exactly 0.5 turns the state on.
            SetState(sum >= 0.5f);
        }
        
        override public string GetStateLabel(bool state)
        {
            // true is labeled as activated and false as switched off.
            return state ? "Activé(e)" : "Éteint(e)";
        }
    }
}
