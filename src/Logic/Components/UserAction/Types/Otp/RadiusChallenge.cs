using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A RADIUS challenge: Message asks the user, State goes back with the answer.
    /// </summary>
    public class RadiusChallenge : IOtpSeed
    {
        public string State { get; set; }
        public string Message { get; set; }
    }
}
