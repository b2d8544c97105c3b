/*
 * Handles an incoming deactivate request by passing the contract's Id to
 * EmpowerActionCenter.DeactivateAction. Execute returns true once that call comes back.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class DeactivateActionContractLogic : IContractLogic {
        private readonly UserActionContract _contract;

        public DeactivateActionContractLogic(UserActionContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.DeactivateAction(_contract.Id);
            return true;
        }
    }
}
