namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    /// <summary>
    /// The handling of one call from the UI.
    /// </summary>
    public interface IContractLogic {
    }
}
