namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    /// <summary>
    /// The list of apps that a gateway sends over the control channel.
    /// </summary>
    public class AppsContract
    {
    }
}
