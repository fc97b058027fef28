/*
 * Actionnable for a valve with two circular drives, each holding a normalized angle from 0 to 1;
 * the state is the (left, right) pair. ReadState clamps out-of-range angles and SetState refuses
 * out-of-range pairs, logging an error in both cases. Each frame the drivers' average is written
 * to both drives, so while drivers exist the two sides move together.
 */
using NORRINO.Scripts.EquipmentBehaviours;
using Script.Interaction.InteractiveSystem;
using UnityEngine;

namespace NORRINO.Scripts
{
    //Helper class
    public class DualFlywheelNeedleValveActionnable : Actionnable<(float Primary, float Secondary)>
    {
        /// <summary>
        /// The left drive is Primary / Item1 and the right drive is Secondary / Item2.
        /// </summary>
        [SerializeField] private VSCircularDrive m_leftCircularDrive;
        [SerializeField] private VSCircularDrive m_rightCircularDrive;

        protected override void Awake()
        {
            base.Awake();
            // Closes both drives at start, unless an override supplies another pair.
            SetState((0, 0));
        }

        protected override void Start()
        {
        }

        private void Update()
        {
            ReadDrivers();
        }

        /// <summary>
        /// Read the values of the actionnable
        /// </summary>
        /// <returns>the current state of the actionnable (left & right values [0,1])</returns>
        public override (float Primary, float Secondary) ReadState()
        {
            float left = m_leftCircularDrive.GetAngle();
            float right = m_rightCircularDrive.GetAngle();

            // A reading outside [0, 1] is logged and snapped to the nearer bound, so -0.2 becomes
            // 0 and 1.3 becomes 1.
            if (left < 0 || left > 1)
            {
                Debug.LogError(
                    $"DEBUG: DualFlywheelNeedleValveActionnable: {gameObject.name}: ReadState(): the left parameter read is out of bounds. Should be within 0 and 1.");
                left = left < 0 ? 0 : 1;
            }

            if (right < 0 || right > 1)
            {
                Debug.LogError(
                    $"DEBUG: DualFlywheelNeedleValveActionnable: {gameObject.name}: ReadState(): the right parameter read is out of bounds. Should be within 0 and 1.");
                right = right < 0 ? 0 : 1;
            }

            return (left, right);
        }

        /// <summary>
        /// Set the state of the actionnable
        /// </summary>
        /// <param name="newValue">the newValue (left & right values [0,1]) of the actionnable</param>
        public override void SetState((float, float) newValue)
        {
            // Both values must lie in [0, 1] for either drive to move. For example, (0.5, 1.2) is
            // logged and neither drive changes.
            newValue = m_isOverridden ? m_overrideValue : newValue;
            
            if (newValue.Item1 >= 0 && newValue.Item1 <= 1)
                if (newValue.Item2 >= 0 && newValue.Item2 <= 1)
                {
                    m_leftCircularDrive.SetAngle(newValue.Item1);
                    m_rightCircularDrive.SetAngle(newValue.Item2);
                    return;
                }

            Debug.LogError(
                $"DEBUG: DualFlywheelNeedleValveActionnable: {gameObject.name}: ForceState(): the 'newValue' parameter is out of bounds. Should be within 0 and 1.");
        }

        /// <summary>
        /// Averages drivers the same way as the other actionnables and applies the average to both
        /// sides. Example: drivers at 1.0 and 0.6 give (0.8, 0.8). A negative average is skipped
        /// silently, while an average above 1 reaches SetState and is rejected there with an error
        /// log.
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
                SetState((sum, sum));
        }

        // L'état donné au S.I. est un tuple mais il est converti en (float * float) -> string par defaut
        override public string GetStateLabel((float, float) state)
        {
            // Each side reads as open above 0.5 and closed at or below it, with the left side
            // named first. The final empty label is reached only when a value is NaN, because
            // every comparison with NaN is false.
            if (state.Item1 > 0.5f && state.Item2 > 0.5f)
                return "Ouverte Ouverte";
            else if (state.Item1 <= 0.5f && state.Item2 > 0.5f)
                return "Fermée Ouverte";
            else if (state.Item1 <= 0.5f && state.Item2 <= 0.5f)
                return "Fermée Fermée";
            else if (state.Item1 > 0.5f && state.Item2 <= 0.5f)
                return "Ouverte Fermée";
            else
                return "";
        }
    }
}
