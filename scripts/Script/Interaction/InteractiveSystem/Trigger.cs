using System;

namespace Script.Interaction.InteractiveSystem
{
    [Serializable]
    public abstract class GeneralTrigger : UnityEngine.MonoBehaviour
    {
        internal GeneralTrigger()
        {
        }

        /// <summary>
        /// A bool is treated as 1 or 0, so it is compared against a numeric threshold.
        /// </summary>
        public static bool IsTriggered(bool state, float threshold, SuccessThresholdType thresholdType)
        {
            return IsTriggered(state ? 1f : 0f, threshold, thresholdType);
        }

        /// <summary>
        /// A pair triggers only if both values satisfy the threshold.
        /// </summary>
        public static bool IsTriggered((float, float) state, float threshold, SuccessThresholdType thresholdType)
        {
            return IsTriggered(state.Item1, threshold, thresholdType)
                   && IsTriggered(state.Item2, threshold, thresholdType);
        }

        public static bool IsTriggered(float state, float threshold, SuccessThresholdType thresholdType)
        {
            // Equal is an exact float comparison with no tolerance. Unknown threshold types never
            // trigger.
            return thresholdType switch
            {
                SuccessThresholdType.Equal => state.CompareTo(threshold) is 0,
                SuccessThresholdType.Superior => state.CompareTo(threshold) > 0,
                SuccessThresholdType.SuperiorEqual => state.CompareTo(threshold) >= 0,
                SuccessThresholdType.Inferior => state.CompareTo(threshold) < 0,
                SuccessThresholdType.InferiorEqual => state.CompareTo(threshold) <= 0,
                _ => false
            };
        }
    }

    [Serializable]
    public abstract class Trigger<T> : GeneralTrigger
        where T : IComparable<T>
    {
        protected InteractivityManager InteractivityManager;

        /***
         * The actionnable that is being observed by this trigger.
         * The driving actionnable :).
         */
        protected Actionnable<T> m_drived;

        /***
         * Get the threshold of the driving actionnable that would trigger this listener's reaction
         */
        protected T m_threshold;

        private SuccessThresholdType m_thresholdType;

        protected abstract void Update();

        /***
         * Allows us to set the threshold value of the driving actionnable that would trigger this
         * listener's react function
         * @param threshold the threshold value
         * @param type      the type of the threshold {see SuccessThresholdType}
         */

        public void SetThreshold(T threshold, SuccessThresholdType type)
        {
            m_threshold = threshold;
            m_thresholdType = type;
        }
    }
}
