/*
 * Accepts the pending user approval through SetupLogic.AcceptUserApproval whenever this contract
 * arrives. The contract has no fields, and Execute returns true once the call returns.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class VerifyUserApprovalContractLogic : IContractLogic {
        private readonly VerifyUserApprovalContract _contract;

        public VerifyUserApprovalContractLogic(VerifyUserApprovalContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.SetupLogic.AcceptUserApproval();
            return true;
        }
    }
}
