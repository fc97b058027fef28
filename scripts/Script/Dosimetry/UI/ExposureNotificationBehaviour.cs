/*
 * Fills the text fields of one exposure notification from a simulated step: its ID, added exposure
 * time and exposure coefficient, plus the cumulated dose and dose rate rounded to four decimals.
 * The step is kept in a field; MyMission is only stored for callers.
 */
using System;
using Script.Dosimetry.Mission;
using TMPro;
using UnityEngine;

namespace Script.Dosimetry.UI {
    public class ExposureNotificationBehaviour : MonoBehaviour
    {
        private SimulatedStep m_simulatedStep;
        [SerializeField] private TMP_Text m_idTxt;
        [SerializeField] private TMP_Text m_addTimeTxt;
        [SerializeField] private TMP_Text m_coeffExposureTxt;
        [SerializeField] private TMP_Text m_addedDoseTxt;
        [SerializeField] private TMP_Text m_doseRateTxt;

        public Mission.Mission MyMission { get; set; }

        public void SetNotification(SimulatedStep exposureStep)
        {
            m_simulatedStep = exposureStep;
            m_idTxt.text = exposureStep.ID.ToString();
            m_addTimeTxt.text = exposureStep.ExposureDuration.ToString();
            m_coeffExposureTxt.text = exposureStep.ExposureCoefficient.ToString();
            // Scaling by 10000, rounding and dividing keeps four decimals: 0.123456 becomes
            // 1234.56, then 1235, then 0.1235.
            m_addedDoseTxt.text =
                (Math.Round(exposureStep.CumulatedDose * 10000f) / 10000).ToString();
            m_doseRateTxt.text = (Math.Round((exposureStep.DoseRate * 10000f)) / 10000).ToString();
        }
    }
}
