/*
 * Handles an incoming activate request by passing the contract's Id to
 * EmpowerActionCenter.ActivateAction. Execute returns true once that call comes back.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class ActivateActionContractLogic : IContractLogic {
        private readonly UserActionContract _contract;

        public ActivateActionContractLogic(UserActionContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.ActivateAction(_contract.Id);
            return true;
        }
    }
}
