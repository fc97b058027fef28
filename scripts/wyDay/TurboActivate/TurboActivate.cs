// Stand-in for wyDay.TurboActivate.TurboActivate, a licence server client (not here). It sits beside the
// project's TurboActivateTypes.cs because it returns those types. It ALWAYS refuses: nothing is ever
// activated or genuine, no trial is granted, no product key or feature is held, no date is valid.
namespace wyDay.TurboActivate
{
    public class TurboActivate
    {
        public TurboActivate(string versionGuid, string datFilePath)
        {
        }

        public IsGenuineResult IsGenuine() => IsGenuineResult.NotGenuine;

        public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDaysOnInetErr, bool skipOffline, bool offlineShowInetErr) =>
            IsGenuineResult.NotGenuine;

        public bool IsActivated() => false;

        public void Deactivate(bool eraseProductKey) => throw new TurboActivateException("The product is not activated.");

        public void UseTrial(TA_Flags flags, string extraData) => throw new TurboActivateException("No trial is allowed.");

        public uint TrialDaysRemaining(TA_Flags flags) => 0;

        public bool IsDateValid(string dateTime, TA_DateCheckFlags flags) => false;

        public string GetFeatureValue(string featureName) => throw new TurboActivateException("The product is not activated.");

        public string GetPKey() => throw new TurboActivateException("No product key is held.");
    }
}
