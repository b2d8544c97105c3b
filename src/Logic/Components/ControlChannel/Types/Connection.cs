/*
 * Up or down state of a control channel's connection to its gateway.
 */
namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public enum Connection
    {
        Disconnected,
        Connected
    }
}
