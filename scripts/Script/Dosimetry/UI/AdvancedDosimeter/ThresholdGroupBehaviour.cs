/*
 * Lets the user edit the six dosimeter thresholds through input fields. Start fills each field
 * from the tool manager's current thresholds. UpdateDosimeter reads every field back through
 * ThresholdSafeParse and writes each result into the same Thresholds object through its own
 * setter.
 */
using System;
using System.Globalization;
using Script.Dosimetry.Devices;
using Script.General.Managers;
using TMPro;
using UnityEngine;

namespace Script.Dosimetry.UI.AdvancedDosimeter
{

    public class ThresholdGroupBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField m_minDoseRateIF;
        [SerializeField]
        private TMP_InputField m_safetyDoseRateIF;
        [SerializeField]
        private TMP_InputField m_maxDoseRateIF;
        [SerializeField]
        private TMP_InputField m_minAccumulatedDoseIF;
        [SerializeField]
        private TMP_InputField m_safetyAccumulatedDoseIF;
        [SerializeField]
        private TMP_InputField m_maxAccumulatedDoseIF;

        private void Start()
        {
            LoadAllDefaultValues();
        }

        void LoadAllDefaultValues()
        {
            // Values are written with the invariant culture, so they use a dot, which
            // ThresholdSafeParse reads.
            Thresholds currentThresholds = GlobalManager.Instance.DosimetryModuleManager.ToolManager.CurrentThresholds;

            // Dose rate in µSv
            m_minDoseRateIF.text = currentThresholds.MinDoseRate.ToString(CultureInfo.InvariantCulture);
            m_safetyDoseRateIF.text = currentThresholds.SafetyDoseRate.ToString(CultureInfo.InvariantCulture);
            m_maxDoseRateIF.text = currentThresholds.MaxDoseRate.ToString(CultureInfo.InvariantCulture);

            // Acc dose in µSv
            m_minAccumulatedDoseIF.text = currentThresholds.MinAccumulatedDose.ToString(CultureInfo.InvariantCulture);
            m_safetyAccumulatedDoseIF.text = currentThresholds.SafetyAccumulatedDose.ToString(CultureInfo.InvariantCulture);
            m_maxAccumulatedDoseIF.text = currentThresholds.MaxAccumulatedDose.ToString(CultureInfo.InvariantCulture);
        }


        public void UpdateDosimeter()
        {
            // Fields are parsed and written in a fixed order, min, safety, then max, first for
            // dose rate and then for accumulated dose. Any field that is empty or can't be parsed
            // sends -1 to its setter.
            Thresholds currentThresholds = GlobalManager.Instance.DosimetryModuleManager.ToolManager.CurrentThresholds;

            // update for dosimeter behaviour
            currentThresholds.SetMinDoseRate(ThresholdSafeParse(m_minDoseRateIF));
            currentThresholds.SetSafetyDoseRate(ThresholdSafeParse(m_safetyDoseRateIF));
            currentThresholds.SetMaxDoseRate(ThresholdSafeParse(m_maxDoseRateIF));

            currentThresholds.SetMinAccumulatedDose(ThresholdSafeParse(m_minAccumulatedDoseIF));
            currentThresholds.SetSafetyAccumulatedDose(ThresholdSafeParse(m_safetyAccumulatedDoseIF));
            currentThresholds.SetMaxAccumulatedDose(ThresholdSafeParse(m_maxAccumulatedDoseIF));
        }


        private static float ThresholdSafeParse(TMP_InputField inputField)
        {
            // Empty text gives -1. Commas become dots before parsing, so "0,5" reads as 0.5.
            // NumberStyles.Float allows a sign, an exponent and surrounding spaces but no group
            // separators, so "1,000" becomes "1.000", which is 1, and "abc" gives -1.
            string strThreshold = inputField.text;

            // verify if input field is null or empty
            if (string.IsNullOrEmpty(strThreshold))
                return -1f;

            // replace comma with a dot
            strThreshold = strThreshold.Replace(',', '.');

            // safe parse
            if (!float.TryParse(strThreshold,
                NumberStyles.Float,
                CultureInfo.InvariantCulture.NumberFormat,
                out float threshold))
                return -1f;
            else
                return threshold;
        }


    }
}   // namespace Script.Dosimetry.UI.AdvancedDosimeter
