using System;
using Cryptlex;
using UnityEngine;

namespace Script.Licensing.Cryptlex
{
    /// <summary>
    /// Usage counters of the activated licence, kept by the licence server as meter attributes
    /// named after each metric. They are only updated while a licence is activated.
    /// </summary>
    [Serializable]
    public class LicenseMetrics
    {
        public enum Metrics
        {
            Launch,
            Vr,
            Desktop,
            Wheel,
            LaserTool,
            AnnotationTool,
            CameraTool,
            PlanTool,
            TelemeterTool,
            Screenshots,
            MultiSessions,
            MultiUsers,
            VrlCreate,
            VrlEdit,
            VrlPlay
        }

        private readonly LicenseGlobalManager m_licenseManager;

        /// <summary> True while the licence is activated, the only time the server keeps counts. </summary>
        public static bool CanUpdateMetrics =>
            LicenseGlobalManager.Instance && LicenseGlobalManager.Instance.LicenseStatus == LicenseStatus.Found;

        public LicenseMetrics(LicenseGlobalManager licenseManager)
        {
            m_licenseManager = licenseManager;
        }

        public void UnitIncrementMetrics(Metrics metric) =>
            Call(metric, () => LexActivator.IncrementActivationMeterAttributeUses(metric.ToString(), 1));

        public void UnitDecrementMetrics(Metrics metric) =>
            Call(metric, () => LexActivator.DecrementActivationMeterAttributeUses(metric.ToString(), 1));

        public void ResetMetrics(Metrics metric) =>
            Call(metric, () => LexActivator.ResetActivationMeterAttributeUses(metric.ToString()));

        /// <returns>-1 if the server's count can't be read</returns>
        public int GetMeterAttributeTotalValue(Metrics metric)
        {
            int total = -1;
            Call(metric, () => total = (int) LexActivator.GetActivationMeterAttributeUses(metric.ToString()));
            return total;
        }

        private void Call(Metrics metric, Action call)
        {
            try
            {
                call();
            }
            catch (LexActivatorException e)
            {
                Debug.LogError($"[LICENSE] Metric {metric} not updated (licence status {m_licenseManager?.LicenseStatus}) : {e.Message}");
            }
        }
    }
}
