/*
 * Passes the Id of an incoming app-triggered contract to RespondToAppTriggered, unchanged even
 * when it is null. Execute returns true once that call comes back.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class AppTriggeredContractLogic : IContractLogic {
        private readonly AppTriggeredContract _contract;

        public AppTriggeredContractLogic(AppTriggeredContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.RespondToAppTriggered(_contract.Id);
            return true;
        }
    }
}
