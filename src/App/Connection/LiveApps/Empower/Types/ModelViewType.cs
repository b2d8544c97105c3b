/*
 * The connection states the UI can show, from setup to disconnecting.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Types {
    public enum ModelViewType {
        Setup,
        Login,
        Connecting,
        Connected,
        PartiallyConnected,
        NoneConnected,
        Disconnecting
    }
}
