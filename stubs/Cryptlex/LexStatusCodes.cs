// Stand-in for Cryptlex.LexStatusCodes (the LexActivator licence client is not here): the status codes its calls return (own numbering: callers only compare them by name; 93/94 are the caller's own).
namespace Cryptlex
{
    public static class LexStatusCodes
    {
        public const int LA_OK = 0;
        public const int LA_FAIL = 1;
        public const int LA_EXPIRED = 2;
        public const int LA_SUSPENDED = 3;
        public const int LA_GRACE_PERIOD_OVER = 4;
        public const int LA_TRIAL_EXPIRED = 5;
        public const int LA_E_LICENSE_KEY = 6;
        public const int LA_E_INET = 7;
        public const int LA_E_ACTIVATION_LIMIT = 8;
        public const int LA_E_ACTIVATION_NOT_FOUND = 9;
        public const int LA_E_DEACTIVATION_LIMIT = 10;
        public const int LA_E_TRIAL_NOT_ALLOWED = 11;
        public const int LA_E_TRIAL_ACTIVATION_LIMIT = 12;
        public const int LA_E_PRODUCT_DATA = 13;
        public const int LA_E_REVOKED = 14;
        public const int LA_E_SERVER = 15;
        public const int LA_E_AUTHENTICATION_FAILED = 16;
    }
}
