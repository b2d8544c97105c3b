/*
 * Fixed English texts for error messages. Each is a get-only property set once by its initializer,
 * so callers can read the texts but cannot replace them.
 */
namespace Shared.Client.Resources
{
    /// <summary>
    /// User-facing texts shown in error messages. Only English texts exist.
    /// </summary>
    public static class DisplayMessages
    {
        /// <summary>
        /// The only text here that names no cause of the failure.
        /// </summary>
        public static string InternalError { get; } =
            "An internal error occurred. Please try again later.";

        public static string ControllerConnectionError { get; } =
            "Could not connect to the controller. Please check your network connection and try again.";

        public static string SamlFailed { get; } =
            "Single sign-on authentication failed. Please sign in again.";

        public static string CertificateFailed { get; } =
            "Authentication with your certificate failed. Please check the selected certificate.";

        public static string InvalidPassword { get; } =
            "The password is incorrect. Please try again.";

        public static string OnBoardingRequired { get; } =
            "This device needs to be on-boarded again. Please sign in again.";

        /// <summary>
        /// Names no problem of its own, only the request that other texts such as
        /// NoEntitlementToken also end with.
        /// </summary>
        public static string PleaseContactYourAdministrator { get; } =
            "Please contact your administrator.";

        public static string NoEntitlementToken { get; } =
            "You are not entitled to access any resources. Please contact your administrator.";

        public static string InvalidCertificateError { get; } =
            "The controller's certificate is not trusted. Please check the URL or contact your administrator.";

        public static string ApiIncompatibleError { get; } =
            "This client version is not compatible with the controller. Please update the client.";

        public static string NotAController { get; } =
            "The address does not belong to a controller. Please check the URL.";

        public static string InvalidIdentityProvider { get; } =
            "The identity provider could not be found on the controller. Please check the URL.";

        public static string OnBoardingFailedError { get; } =
            "On-boarding of this device failed. Please contact your administrator.";

        public static string LicenseError { get; } =
            "The user license limit has been reached. Please contact your administrator.";

        public static string LoginFailed { get; } =
            "Sign-in failed. Please try again.";

        /// <summary>
        /// Lists the allowed characters as letters, digits, spaces and - _ . ' ; this text has to
        /// be kept in line with the characters actually accepted.
        /// </summary>
        public static string DisplayNameNoSpecialChar { get; } =
            "The name may only contain letters, digits, spaces and the characters - _ . '";

        public static string OtpInvalid { get; } =
            "The one-time password is incorrect. Please try again.";

        public static string PushRejected { get; } =
            "The push notification was not accepted. Please try again.";

        public static string Fido2Rejected { get; } =
            "The security key was not accepted. Please try again.";

        /// <summary>
        /// A composite format string: {0} is replaced, for example through string.Format, by the
        /// shortcut name. For "Mail" it reads: The shortcut 'Mail' cannot be opened on this device.
        /// Literal braces added to the text would need doubling.
        /// </summary>
        public static string UnsupportedShortcut { get; } =
            "The shortcut '{0}' cannot be opened on this device.";
    }
}
