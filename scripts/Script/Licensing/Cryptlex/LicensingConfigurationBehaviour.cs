/*
 * Shows the licence screen for a status code. Initialize copies the licence key, product name and
 * expiry from LicenseGlobalManager when asked to, or when no status has been stored yet. It then
 * stores the status, looks up its localised message through MessageKey, and activates the screen.
 * MessageKey turns each LexActivator status code, and the manager's two trial codes, into a
 * message key.
 */
using Cryptlex;
using UnityEngine;

namespace Script.Licensing.Cryptlex
{
    /// <summary>
    /// The licence screen: shows the message for the licence status it is given (from the
    /// "Licence" localisation table), and the licence key, product and expiry when they are
    /// refreshed, while the user enters a key or starts a trial through LicenseGlobalManager.
    /// </summary>
    public class LicensingConfigurationBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Starts at -1 so that the first Initialize call reads the manager's properties.
        /// </summary>
        public int Status { get; private set; } = -1;
        public string Message { get; private set; }
        public string LicenseKey { get; private set; }
        public string ProductVersionDisplayedName { get; private set; }
        public uint ExpiryDateTimeStampsInSecondsFormat { get; private set; }

        public void Initialize(int status, bool forceUpdateProperties)
        {
            // Without a manager, the properties keep their earlier values (null and 0 before any
            // read), but the status and message are still updated.
            LicenseGlobalManager manager = LicenseGlobalManager.Instance;
            // Properties are read on the first display and when asked, not on every status change.
            if (manager && (forceUpdateProperties || Status < 0))
            {
                LicenseKey = manager.LicenseKey;
                ProductVersionDisplayedName = manager.ProductVersionDisplayedName;
                ExpiryDateTimeStampsInSecondsFormat = manager.ExpiryDateTimeStampsInSecondsFormat;
            }

            // Set only after the check above, so that check sees the status stored by the previous
            // call.
            Status = status;
            // For example, LA_EXPIRED gives the key LA_EXPIRED_MESSAGE, whose text is read from
            // the licence table.
            Message = LocalizationUtil.GetLocalizedString(LicenseGlobalManager.LICENSE_LOCALIZATION_TABLE, MessageKey(status));
            gameObject.SetActive(true);
            Debug.Log($"[LICENSE] Licence screen : status {status}, {Message}");
        }

        /// <summary>
        /// The trial codes are switch labels next to LexActivator's codes, so they must differ from
        /// every one of them, or the switch does not compile.
        /// </summary>
        private static string MessageKey(int status)
        {
            switch (status)
            {
                case LexStatusCodes.LA_OK: return LicenseGlobalManager.LA_OK_MESSAGE;
                case LexStatusCodes.LA_FAIL: return LicenseGlobalManager.LA_FAIL_MESSAGE;
                case LexStatusCodes.LA_EXPIRED: return LicenseGlobalManager.LA_EXPIRED_MESSAGE;
                case LexStatusCodes.LA_SUSPENDED: return LicenseGlobalManager.LA_SUSPENDED_MESSAGE;
                case LexStatusCodes.LA_GRACE_PERIOD_OVER: return LicenseGlobalManager.LA_GRACE_PERIOD_OVER_MESSAGE;
                case LexStatusCodes.LA_TRIAL_EXPIRED: return LicenseGlobalManager.LA_TRIAL_EXPIRED_MESSAGE;
                case LexStatusCodes.LA_E_ACTIVATION_LIMIT: return LicenseGlobalManager.LA_E_ACTIVATION_LIMIT_MESSAGE;
                case LexStatusCodes.LA_E_REVOKED: return LicenseGlobalManager.LA_E_REVOKED_MESSAGE;
                case LexStatusCodes.LA_E_AUTHENTICATION_FAILED: return LicenseGlobalManager.LA_E_AUTHENTICATION_FAILED_MESSAGE;
                case LexStatusCodes.LA_E_INET: return LicenseGlobalManager.LA_E_INET_MESSAGE;
                case LexStatusCodes.LA_E_ACTIVATION_NOT_FOUND: return LicenseGlobalManager.LA_E_ACTIVATION_NOT_FOUND;
                case LexStatusCodes.LA_E_LICENSE_KEY: return LicenseGlobalManager.LA_INVALID_LICENSE_KEY_MESSAGE;
                case LexStatusCodes.LA_E_DEACTIVATION_LIMIT: return LicenseGlobalManager.LA_E_DEACTIVATION_LIMIT;
                case LicenseGlobalManager.LICENSE_SHOW_TRIAL: return LicenseGlobalManager.LA_STANDARD_MESSAGE;
                case LicenseGlobalManager.LICENSE_TRIAL_OK: return LicenseGlobalManager.LA_TRIAL_ACTIVATED_MESSAGE;
                // Any other code, including the initial -1, gets the undefined message.
                default: return LicenseGlobalManager.UNDEFINED_MESSAGE;
            }
        }
    }
}
