namespace Script.Dosimetry.Devices
{
    /// <summary>
    /// Dose-rate and accumulated-dose limits. Every setter treats a value that truncates to -1 as a
    /// request for the default.
    /// </summary>
    public class Thresholds
    {
        /// <summary>
        /// The defaults are 0, 2.8 and 5 for dose rate, and 0, 0.2 and 0.8 for accumulated dose.
        /// </summary>
        private const float MIN_DOSE_RATE_DEFAULT_VALUE = 0f;
        private const float SAFETY_DOSE_RATE_DEFAULT_VALUE = 2.8f;
        private const float MAX_DOSE_RATE_DEFAULT_VALUE = 5f;

        private const float MIN_ACCUMULATED_DOSE_DEFAULT_VALUE = 0f;
        private const float SAFETY_ACCUMULATED_DOSE_DEFAULT_VALUE = 0.2f;
        private const float MAX_ACCUMULATED_DOSE_DEFAULT_VALUE = 0.8f;

        // Accumulated dose
        public float MinAccumulatedDose { get; private set; } // Minimal value depends of the apparatus
        
        /// <summary>
        /// Set min accumulated dose value
        /// </summary>
        /// <param name="value">Pass -1 if you want its default value (0)</param>
        public void SetMinAccumulatedDose(float value) => MinAccumulatedDose = (int) value == -1 ? MIN_ACCUMULATED_DOSE_DEFAULT_VALUE : value;

        public float SafetyAccumulatedDose { get; private set; } = SAFETY_ACCUMULATED_DOSE_DEFAULT_VALUE;
        
        /// <summary>
        /// Set safety accumulated dose value
        /// </summary>
        /// <param name="value">Pass -1 if you want its default value (0.2)</param>
        public void SetSafetyAccumulatedDose(float value) => SafetyAccumulatedDose = (int) value == -1 ? SAFETY_ACCUMULATED_DOSE_DEFAULT_VALUE : value;

        public float MaxAccumulatedDose { get; private set; } = MAX_ACCUMULATED_DOSE_DEFAULT_VALUE;

        /// <summary>
        /// Set max accumulated dose value
        /// </summary>
        /// <param name="value">Pass -1 if you want its default value (0.8)</param>
        public void SetMaxAccumulatedDose(float value) => MaxAccumulatedDose = (int) value == -1 ? MAX_ACCUMULATED_DOSE_DEFAULT_VALUE : value;


        // Dose rate
        public float MinDoseRate { get; private set; } // Minimal value depends of the apparatus
        
        /// <summary>
        /// Set min dose rate value
        /// </summary>
        /// <param name="value">Pass -1 if you want its default value (0)</param>
        public void SetMinDoseRate(float value) => MinDoseRate = (int) value == -1 ? MIN_DOSE_RATE_DEFAULT_VALUE : value;


        public float SafetyDoseRate { get; private set; } = SAFETY_DOSE_RATE_DEFAULT_VALUE;
        
        /// <summary>
        /// Set safety dose rate value
        /// </summary>
        /// <param name="value">Pass -1 if you want its default value (2.8)</param>
        public void SetSafetyDoseRate(float value) => SafetyDoseRate = (int) value == -1 ? SAFETY_DOSE_RATE_DEFAULT_VALUE : value;


        public float MaxDoseRate { get; private set; } = MAX_DOSE_RATE_DEFAULT_VALUE;
        
        /// <summary>
        /// Set max dose rate value
        /// </summary>
        /// <param name="value">Pass -1 if you want its default value (5)</param>
        public void SetMaxDoseRate(float value) => MaxDoseRate = (int) value == -1 ? MAX_DOSE_RATE_DEFAULT_VALUE : value;

    }
}
