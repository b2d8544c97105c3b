namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A seed for a push notice that the user accepts on another device.
    /// </summary>
    public class PushOtp : OtpSeedWithTimeout
    {
        public bool SendPassword { get; set; }
    }
}
