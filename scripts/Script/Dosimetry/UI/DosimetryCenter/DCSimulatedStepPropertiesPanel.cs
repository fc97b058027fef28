/*
 * Shows one simulated step and turns edits of its duration field into a new step awaiting
 * confirmation. SetInitProperties stores the step as the baseline and fills the ID, duration, dose
 * and start texts. Each duration change is parsed and compared with the baseline: a difference
 * shows the validation panel and builds a new step, otherwise the panel is hidden.
 * GetUpdatedSimulatedStep makes the new step the baseline and returns it to DCSimulatedStepPanel.
 */
using System;
using System.Globalization;
using Script.Dosimetry.Mission;
using TMPro;
using UnityEngine;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class DCSimulatedStepPropertiesPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_IDText;
        [SerializeField] private TMP_InputField m_durationIF;
        [SerializeField] private TMP_Text m_accDoseText;
        [SerializeField] private TMP_Text m_timeWhenExposureStarts;

        [SerializeField] private DCSimulatedStepPanel m_simulatedStepPanel;

        private SimulatedStep m_initSimulatedStep;
        private SimulatedStep m_newSimulatedStep;

        public void SetInitProperties(SimulatedStep simulatedStep)
        {
            m_initSimulatedStep = simulatedStep;
            SetProperties(simulatedStep);
        }

        private void SetProperties(SimulatedStep simulatedStep)
        {
            m_IDText.text = "ID : " + simulatedStep.ID;
            m_durationIF.text = simulatedStep.ExposureDuration.ToString(CultureInfo.InvariantCulture);
            SetDoseAndStartTexts(simulatedStep);
        }

        /// <summary>
        /// The dose and start texts only, so an edit of the duration field keeps what is typed.
        /// </summary>
        private void SetDoseAndStartTexts(SimulatedStep simulatedStep)
        {
            m_accDoseText.text = simulatedStep.CumulatedDose.ToString(CultureInfo.InvariantCulture) + " µSv";
            DateTime dt = new DateTime().AddSeconds(simulatedStep.TimeWhenExposureStarts);
            // Only minutes and seconds are shown. For example, 125 s gives "2 min 5 s", and 3725 s
            // also gives "2 min 5 s" because the hour is dropped.
            m_timeWhenExposureStarts.text = dt.Minute + " min " + dt.Second + " s ";
        }
        public void ResetToInitProperties()
        {
            SetProperties(m_initSimulatedStep);
        }

        public void OnDurationIFValueChanged()
        {
            // The comma is replaced, so "1,5" and "1.5" both give 1.5. A failed parse leaves 0,
            // which is compared like any other value.
            float.TryParse(m_durationIF.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float expDuration);
            if (m_initSimulatedStep.ExposureDuration != expDuration)
            {
                m_simulatedStepPanel.DisplayValidationPanel();
                // Keeps the baseline's ID and dose rate. Only the dose and start texts are
                // refreshed, so the typed duration stays in the field.
                m_newSimulatedStep = new SimulatedStep(m_initSimulatedStep.ID, // On ne change que la duration
                    expDuration,
                    1,
                    m_initSimulatedStep.DoseRate);
                SetDoseAndStartTexts(m_newSimulatedStep);
            }
            else
            {
                m_simulatedStepPanel.HideValidationPanel();
                m_newSimulatedStep = null;
            }
        }

        public SimulatedStep GetUpdatedSimulatedStep()
        {
            // The new step becomes the baseline, so later edits compare against it. It is null
            // unless the last duration change differed from the baseline.
            SetInitProperties(m_newSimulatedStep);
            return m_newSimulatedStep;
        }
    }
}
