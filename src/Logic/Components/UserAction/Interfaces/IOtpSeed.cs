namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// What the controller hands out to start a one-time password exchange.
    /// </summary>
    public interface IOtpSeed
    {
    }
}
