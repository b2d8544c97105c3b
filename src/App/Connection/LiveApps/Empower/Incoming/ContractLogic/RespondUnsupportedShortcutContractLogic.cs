/*
 * Confirms an unsupported-shortcut prompt by submitting the action found under the contract's Id,
 * with nothing set on it. A lookup result that is not an IAction makes the cast throw, and a null
 * result makes Submit throw.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class RespondUnsupportedShortcutContractLogic : IContractLogic {
        private readonly RespondGenericContract _contract;

        public RespondUnsupportedShortcutContractLogic(RespondGenericContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            ((IAction) actionCenter.GetAction(_contract.Id)).Submit();
            return true;
        }
    }
}
