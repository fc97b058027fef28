using Cryptlex;

namespace Script.Licensing.Cryptlex
{
    /// <summary> The licence statuses LicenseGlobalManager.LicenseStatus is compared with. </summary>
    public static class LicenseStatus
    {
        /// <summary> A licence was found and activated. </summary>
        public const int Found = LexStatusCodes.LA_OK;
    }
}
