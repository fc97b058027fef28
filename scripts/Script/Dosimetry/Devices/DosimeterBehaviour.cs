/*
 * Dosimeter that sounds a one-shot audio alarm when the dose rate reaches the current maximum
 * threshold and, during a mission, records one dose-rate sample per second of physics time.
 * StartMission sets the timeline file and zeroes the totals. FixedUpdate then buffers samples
 * alongside any simulated-step references; every 100 samples, and again at EndMission, the buffer
 * is appended to the file and cleared. Each line reads duration, the word DoseRate, then the rate,
 * which Report later splits on spaces.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Script.General.Managers;
using Script.Util;

namespace Script.Dosimetry.Devices
{
    public class DosimeterBehaviour : RadiameterBehaviour
    {
        private const int BUFFER_TIME = 100;
        private readonly List<(int, float)> m_durationAndDoseBuffer = new List<(int, float)>();
        /// <summary>
        /// Keyed by the Duration at the moment a reference is added; Dictionary.Add throws if two
        /// references arrive within the same second before a flush.
        /// </summary>
        private readonly Dictionary<int, string> m_simulatedStepsBuffer = new Dictionary<int, string>();

        private string m_missionTimeLinePath;
        private AudioSource m_audioSource;
        private bool m_isAlreadyPlayed = false;
        private float m_doseReceivingTimer = 0;
        private const float DOSE_RECEIVING_DELAY = 1;
        private float m_previousDoseRateValue;

        public float CumulatedDoseValue { get; set; }
        public float Duration { get; set; }
        public bool IsInMission { get; set; }
        public string RoomInName { get; set; }

        private void Awake()
        {
            m_audioSource = GetComponent<AudioSource>();
        }

        private void Start()
        {
            InitializeMulti();
        }

        private void EmitAlert()
        {
            Thresholds thresholds =
                GlobalManager.Instance.DosimetryModuleManager.ToolManager.CurrentThresholds;
            
            // The alarm plays once on reaching MaxDoseRate and is re-armed only when the rate
            // drops below it, so a rate held at 6 against a maximum of 5 plays once.
            if (DoseRateValue >= thresholds.MaxDoseRate && !m_isAlreadyPlayed)
            {
                m_audioSource.Play();
                m_isAlreadyPlayed = true;
            }

            if (DoseRateValue < thresholds.MaxDoseRate)
            {
                m_isAlreadyPlayed = false;
            }
        }

        public void FixedUpdate()
        {
            if (!IsInMission)
            {
                return;
            }

            // Subtracting one instead of zeroing keeps the leftover fraction, so samples average
            // one per second of physics time; the strict comparison delays the first sample until
            // just over one second.
            if (m_doseReceivingTimer > DOSE_RECEIVING_DELAY)
            {
                RecordValuesDuringMission();
                m_doseReceivingTimer--;
            }

            m_doseReceivingTimer += Time.fixedDeltaTime;
        }

        private void RecordValuesDuringMission()
        {
            // The rate is treated as per hour and each sample covers one second: a rate of 36 adds
            // 0.01.
            CumulatedDoseValue += DoseRateValue / 3600f;
            FillBuffer();
            Duration += 1;

            // Duration counts samples, so this flushes after samples 100, 200 and so on.
            if (Duration != 0 && Duration % BUFFER_TIME == 0)
            {
                WritingDosimeterData();
            }
        }

        public void EndMission()
        {
            WritingDosimeterData();
            IsInMission = false;
        }

        public void FillBuffer()
        {
            // The stored duration is the value before RecordValuesDuringMission increments it, so
            // the first sample is second 0.
            m_durationAndDoseBuffer.Add(((int) Duration, DoseRateValue));
        }

        public void StartMission(string missionFilePath)
        {
            m_missionTimeLinePath = missionFilePath;
            ResetMissionProperties();
            IsInMission = true;
        }

        private void EmptyBuffers()
        {
            m_durationAndDoseBuffer.Clear();
            m_simulatedStepsBuffer.Clear();
        }

        private void WriteToFile()
        {
            var textToBePrinted = AppendAllDoseValues();
            FileStream fileStream = new FileStream(m_missionTimeLinePath, FileMode.Append);
            StreamUtil.AddText(fileStream, textToBePrinted);
            fileStream.Close();
        }

        private string AppendAllDoseValues()
        {
            var textToBePrinted = string.Empty;

            for (int i = 0; i < m_durationAndDoseBuffer.Count; i++)
            {
                var currentDoseValue = string.Format("{1} DoseRate {0}\n", m_durationAndDoseBuffer[i].Item2,
                    m_durationAndDoseBuffer[i].Item1);
                var currentDuration = m_durationAndDoseBuffer[i].Item1;
                textToBePrinted += currentDoseValue;

                // A reference is written right after the sample with the same second; one whose
                // second has no sample in the current buffer is dropped when the buffers are
                // cleared.
                if (m_simulatedStepsBuffer.TryGetValue(currentDuration, out var simulatedStepReference))
                {
                    textToBePrinted += simulatedStepReference;
                }
            }

            return textToBePrinted;
        }

        public void AddSimulatedStepReference(string reference)
        {
            m_simulatedStepsBuffer.Add((int) Duration, reference);
        }

        public void WritingDosimeterData()
        {
            WriteToFile();
            EmptyBuffers();
        }

        public override void ResetMissionProperties()
        {
            EmptyBuffers();
            CumulatedDoseValue = 0;
            Duration = 0;
        }

        private void OnDisable()
        {
            ResetAlarmValues();
        }

        public void ResetAlarmValues()
        {
            m_previousDoseRateValue = 0;
            m_isAlreadyPlayed = false;
        }

        public override void SetDoseRateValue(float doseRate)
        {
            DoseRateValue = doseRate;
            // EmitAlert runs only when the rate changes by more than 0.001 and is not zero; a zero
            // rate re-arms the alarm without checking thresholds.
            if (System.Math.Abs(m_previousDoseRateValue - DoseRateValue) > 0.001 && DoseRateValue != 0)
            {
                EmitAlert();
            }
            else if (DoseRateValue == 0)
            {
                m_isAlreadyPlayed = false;
            }

            m_previousDoseRateValue = DoseRateValue;
        }

        public void UpdateWithMissionValues(float newCumulatedDose, float newDuration)
        {
            CumulatedDoseValue = newCumulatedDose;
            Duration = newDuration;
        }
    }
}
