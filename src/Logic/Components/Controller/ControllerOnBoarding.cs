/*
 * Builds the storage key for an on-boarding cookie: a prefix from the CA certificate's SHA-256
 * fingerprint, then the identity provider's own key, and optionally the device id.
 */
using System.Text.RegularExpressions;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerOnBoarding
    {
        public static string DistinguishedOnBoardingCookieKey(string caCertificate, IdentityProvider provider,
            DeviceInfo deviceInfo, bool includeDeviceId)
        {
            // A null or empty value makes the whole key null, which callers read as no on-boarding
            // needed.
            var cookieValue = provider.CreateDistinguishedOnBoardingCookieKey();
            // If null then this identity provider does not require On-Boarding
            if (string.IsNullOrEmpty(cookieValue)) return null;

            var prefix = GetOnBoardingPrefix(caCertificate);

            return !includeDeviceId ? $@"{prefix}-{cookieValue}" : $@"{prefix}-{cookieValue}-{deviceInfo.DeviceId}";
        }

        public static string GetOnBoardingPrefix(string caCertificate)
        {
            var thumbPrint = OpenSslProvider.GetCertificateFingerprintSha256(caCertificate);
            // Lowercases and puts a colon after every pair of characters except the last, e.g.
            // "AB12CD" becomes "ab:12:cd".
            var regexedPrint = Regex.Replace(thumbPrint.ToLower(), @"(..(?!$))", "$1:");
            return "onboardingcookie-" + regexedPrint;
        }
    }
}
