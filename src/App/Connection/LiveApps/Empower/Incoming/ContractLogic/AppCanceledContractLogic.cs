/*
 * Handles an incoming app-canceled notice. The contract has no fields, so only its arrival
 * matters: Execute calls RespondAppCanceled and returns true once that call returns.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class AppCanceledContractLogic : IContractLogic {
        private readonly AppCanceledContract _contract;

        public AppCanceledContractLogic(AppCanceledContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.RespondAppCanceled();
            return true;
        }
    }
}
