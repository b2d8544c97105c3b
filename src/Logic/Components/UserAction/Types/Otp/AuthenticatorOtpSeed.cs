namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A seed for a code from an authenticator app; with a secret, the user enrols the app with
    /// it (also shown as barcode and otpauth URL).
    /// </summary>
    public class AuthenticatorOtpSeed : OtpSeedWithTimeout
    {
        public string Secret { get; set; }
        public string Barcode { get; set; }
        public string OtpAuthUrl { get; set; }
    }
}
