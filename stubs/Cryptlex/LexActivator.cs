// Stand-in for Cryptlex.LexActivator, a licence server client. The licence server is not here, so this
// stand-in ALWAYS refuses: no licence or trial is ever activated on this machine, whatever key, product,
// setting or date is given. Status checks return a failure code (and report it to the registered
// callback, as the server's answer would be); reads of licence data throw, since there is no licence.
namespace Cryptlex
{
    public static class LexActivator
    {
        public enum PermissionFlags : uint
        {
            LA_USER = 1,
            LA_IN_MEMORY = 4
        }

        public delegate void CallbackType(uint status);

        private static CallbackType s_callback;

        public static void SetProductData(string productData) { }

        public static void SetProductId(string productId, PermissionFlags flags) { }

        // The key is not kept: no key can pass.
        public static void SetLicenseKey(string licenseKey) { }

        public static void SetLicenseCallback(CallbackType callback)
        {
            s_callback = callback;
        }

        private static int Refuse(int status)
        {
            s_callback?.Invoke((uint) status);
            return status;
        }

        public static int ActivateLicense() => Refuse(LexStatusCodes.LA_E_LICENSE_KEY);

        public static int IsLicenseGenuine() => Refuse(LexStatusCodes.LA_FAIL);

        public static int IsLicenseValid() => LexStatusCodes.LA_FAIL;

        public static int DeactivateLicense() => LexStatusCodes.LA_FAIL;

        public static int IsTrialGenuine() => LexStatusCodes.LA_FAIL;

        public static int ActivateTrial() => LexStatusCodes.LA_E_TRIAL_NOT_ALLOWED;

        public static string GetLicenseKey() => throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        public static string GetLicenseType() => throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        public static string GetLicenseMetadata(string key) => throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        public static string GetProductVersionDisplayName() => throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        public static uint GetLicenseExpiryDate() => throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        public static ProductVersionFeatureFlag GetProductVersionFeatureFlag(string name) =>
            throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        // Meter attributes are counts the licence server keeps for an activated licence: there is none.
        public static void IncrementActivationMeterAttributeUses(string name, uint increment) =>
            throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        public static void DecrementActivationMeterAttributeUses(string name, uint decrement) =>
            throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        public static void ResetActivationMeterAttributeUses(string name) =>
            throw new LexActivatorException(LexStatusCodes.LA_FAIL);

        public static uint GetActivationMeterAttributeUses(string name) =>
            throw new LexActivatorException(LexStatusCodes.LA_FAIL);
    }
}
