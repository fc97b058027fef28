/*
 * Copies the six current dose-rate and accumulated-dose thresholds into text labels every frame,
 * so edits made elsewhere show up without any notification.
 */
using System.Globalization;
using Script.Dosimetry.Devices;
using Script.General.Managers;
using TMPro;
using UnityEngine;

namespace Script.Dosimetry.UI.AdvancedDosimeter.Panels
{
    public class ADThresholdPanel : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text minDoseRateThresholdText;
        [SerializeField]
        private TMP_Text safetyDoseRateThresholdText;
        [SerializeField]
        private TMP_Text maxDoseRateThresholdText;
        [SerializeField]
        private TMP_Text minAccumulatedDoseThresholdText;
        [SerializeField]
        private TMP_Text safetyAccumulatedDoseThresholdText;
        [SerializeField]
        private TMP_Text maxAccumulatedDoseThresholdText;

        private void Update()
        {
            // The thresholds are fetched again each frame rather than cached, so a replaced
            // Thresholds object is picked up as well.
            Thresholds currentThresholds = GlobalManager.Instance.DosimetryModuleManager.ToolManager.CurrentThresholds;
            // The invariant culture keeps a dot as the decimal separator whatever the system
            // language, which is the format ThresholdGroupBehaviour's parser reads.
            minDoseRateThresholdText.text = currentThresholds.MinDoseRate.ToString(CultureInfo.InvariantCulture);
            safetyDoseRateThresholdText.text = currentThresholds.SafetyDoseRate.ToString(CultureInfo.InvariantCulture);
            maxDoseRateThresholdText.text = currentThresholds.MaxDoseRate.ToString(CultureInfo.InvariantCulture);

            minAccumulatedDoseThresholdText.text = currentThresholds.MinAccumulatedDose.ToString(CultureInfo.InvariantCulture);
            safetyAccumulatedDoseThresholdText.text = currentThresholds.SafetyAccumulatedDose.ToString(CultureInfo.InvariantCulture);
            maxAccumulatedDoseThresholdText.text = currentThresholds.MaxAccumulatedDose.ToString(CultureInfo.InvariantCulture);
        }
    }
}
