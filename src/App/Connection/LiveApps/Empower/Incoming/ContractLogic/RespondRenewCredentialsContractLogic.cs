/*
 * Answers a renew-credentials prompt. The action found by the contract's Id gets the contract's
 * password and is then submitted. The direct cast throws InvalidCastException when that action is
 * not a RenewCredentialsAction.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class RespondRenewCredentialsContractLogic : IContractLogic {
        private readonly RespondCredentialsContract _contract;

        public RespondRenewCredentialsContractLogic(RespondCredentialsContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            var renewAction = (RenewCredentialsAction) actionCenter.GetAction(_contract.Id);
            renewAction.Password = _contract.Password;
            renewAction.Submit();
            return true;
        }
    }
}
