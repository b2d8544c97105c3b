namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A seed for a FIDO2 security key, which answers the challenge.
    /// </summary>
    public class FIDO2Otp : OtpSeedWithTimeout
    {
        public string Challenge { get; set; }
    }
}
