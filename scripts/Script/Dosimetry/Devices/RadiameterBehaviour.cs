/*
 * Base for dose-rate meters: it holds the current rate and leaves to subclasses how a new rate is
 * applied and how mission values are reset.
 */
using Script.Util;
using UnityEngine;
using Script.General.Managers;

namespace Script.Dosimetry.Devices
{
    public abstract class RadiameterBehaviour : MonoBehaviour
    {
        protected bool m_isControlledByVrLearning;

        [SerializableEvent]
        public float MultiDoseRateValue
        {
            // Reads and writes DoseRateValue directly, so setting it skips whatever a subclass
            // does in SetDoseRateValue.
            get => DoseRateValue;
            set => DoseRateValue = value;
        }

        public float DoseRateValue { get; protected set; }

        public abstract void SetDoseRateValue(float doseRate);

        public abstract void ResetMissionProperties();
        
        protected virtual void InitializeMulti()
        {
        }
    }
}
