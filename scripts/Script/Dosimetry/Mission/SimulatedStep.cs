/*
 * One simulated exposure step: a duration in minutes, an hourly dose rate and a coefficient, with
 * the dose it contributes. The constructors differ in whether ID and cumulated dose are given or
 * computed.
 */
using UnityEngine;

namespace Script.Dosimetry.Mission
{
    public class SimulatedStep
    {
        public SimulatedStep(float exposureDuration, float exposureCoefficient, float doseRate)
        {
            ExposureDuration = exposureDuration;
            ExposureCoefficient = exposureCoefficient;
            DoseRate = doseRate;
            // CumulatedDose still holds its initial -1 here, so this branch always runs and the
            // dose is computed; ID stays 0.
            if ((int) CumulatedDose == -1)
            {
                Calculate();
            }
        }

        public SimulatedStep(int id, float cumulatedDose, float exposureDuration, float exposureCoefficient,
            float doseRate)
        {
            ID = id;
            ExposureDuration = exposureDuration;
            ExposureCoefficient = exposureCoefficient;
            DoseRate = doseRate;
            CumulatedDose = cumulatedDose;
        }

        public SimulatedStep(int id, float exposureDuration, float exposureCoefficient, float doseRate)
        {
            ID = id;
            ExposureDuration = exposureDuration;
            ExposureCoefficient = exposureCoefficient;
            DoseRate = doseRate;
            CumulatedDose = 0;
            Calculate();
        }

        public int ID { get; set; }
        public float ExposureDuration { get; private set; }
        public float DoseRate { get; set; }
        public float ExposureCoefficient { get; set; }
        public float TimeWhenExposureStarts { get; set; }
        public bool HasTimeLineReference { get; set; }

        public float CumulatedDose { get; private set; } = -1;

        private void Calculate()
        {
            var durationInHours = ExposureDuration / 60f;
            // Minutes become hours: 30 minutes at rate 4 with coefficient 0.5 gives 0.5 × 4 × 0.5
            // = 1.
            CumulatedDose = durationInHours * DoseRate * ExposureCoefficient;
        }
    }
}
