/*
 * Overall connection states, from idle through partial or no connection to disconnecting.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public enum ConnectionStatus
    {
        Idle,
        Connecting,
        Connected,
        PartiallyConnected,
        NoneConnected,
        Disconnecting
    }
}
