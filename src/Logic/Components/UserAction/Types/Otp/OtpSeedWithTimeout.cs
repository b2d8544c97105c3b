using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A seed for a code that the user enters in time; Timeout is in seconds.
    /// </summary>
    public class OtpSeedWithTimeout : IOtpSeed
    {
        public int Timeout { get; set; }
    }
}
