namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A seed for a FIDO2 security key.
    /// </summary>
    public class FIDO2Otp : OtpSeedWithTimeout
    {
    }
}
