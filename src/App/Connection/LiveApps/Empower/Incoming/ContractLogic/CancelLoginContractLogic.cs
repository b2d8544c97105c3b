/*
 * Cancels the pending view action when it is a Logic.Components.Ui.Action. The null-conditional
 * call leaves any other view action, or none, untouched, and Execute returns true either way.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class CancelLoginContractLogic : IContractLogic {
        private readonly EmptyContract _contract;

        public CancelLoginContractLogic(EmptyContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            (actionCenter.ViewAction as Logic.Components.Ui.Action)?.Cancel();
            return true;
        }
    }
}
