namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts {
    /// <summary>
    /// Parameter of the "setModel" request that the service sends to the UI.
    /// </summary>
    public class SetModelContract {
    }
}
