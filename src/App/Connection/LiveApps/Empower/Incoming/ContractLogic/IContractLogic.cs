namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    /// <summary>
    /// The handling of one call from the UI; Execute returns the reply.
    /// </summary>
    public interface IContractLogic {
        object Execute(EmpowerActionCenter actionCenter);
    }
}
