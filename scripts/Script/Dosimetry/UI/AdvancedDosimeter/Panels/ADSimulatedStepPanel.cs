/*
 * Previews and records a simulated mission step, built from a typed duration and the dosimeter's
 * current dose rate. Each time the panel is enabled, it builds a pending step and shows that
 * step's dose. Validating adds the step to the recorded mission. Both validate and cancel hide the
 * panel and bring back the mission panel's buttons.
 */
using System.Globalization;
using Script.Dosimetry.Devices;
using Script.Dosimetry.Mission;
using Script.General;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Dosimetry.UI.AdvancedDosimeter.Panels
{
    public class ADSimulatedStepPanel : MonoBehaviour
    {

        DosimetryModuleManager m_dmm;
        [SerializeField]
        ADMissionPanel m_adMissionPanel;
        [SerializeField]
        TMP_InputField m_durationInputField;
        [SerializeField]
        TMP_Text m_accumulatedDose;
        [SerializeField]
        VrDropDown m_durationUnitDropDown;

        SimulatedStep m_tempSimulatedStep;

        private void Awake()
        {
            // Awake runs before the first OnEnable, so the first preview already sees the initial
            // duration set below.
            m_dmm = GlobalManager.Instance.DosimetryModuleManager;

            // initial value
            m_durationInputField.text = "1";
        }

        public void OnValidateBClick()
        {
            if (m_tempSimulatedStep != null)
            {
                m_dmm.MissionManager.RecordedMission.SimulateStep(m_tempSimulatedStep);
            }
            m_tempSimulatedStep = null;

            gameObject.SetActive(false);
            m_adMissionPanel.EnableButtons();
        }

        public void CalculateAccumulatedDose()
        {

            // Only whole numbers parse. Text such as 1.5 leaves both the previous pending step and
            // the displayed dose unchanged.
            if (int.TryParse(m_durationInputField.text, out int duration))
            {
                // here result is in µSv
                m_tempSimulatedStep = new SimulatedStep(duration, 1, m_dmm.ToolManager.CurrentDosimeterBehaviour.DoseRateValue);
                m_accumulatedDose.text = m_tempSimulatedStep.CumulatedDose.ToString(CultureInfo.InvariantCulture) + " µSv";
            }

        }

        public void OnCancelBClick()
        {
            gameObject.SetActive(false);
            m_adMissionPanel.EnableButtons();
        }

        private void OnEnable()
        {
            CalculateAccumulatedDose();
        }
    }
}
