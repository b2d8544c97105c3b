/*
 * Answers a password prompt. The action found by the contract's Id gets the contract's password,
 * and only then is it submitted, so Submit sees the new value.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class RespondEnterPasswordContractLogic : IContractLogic {
        private readonly RespondCredentialsContract _contract;

        public RespondEnterPasswordContractLogic(RespondCredentialsContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            // The direct cast throws InvalidCastException if the Id names a different kind of
            // action.
            var passwordAction = (EnterPasswordCredentialsAction) actionCenter.GetAction(_contract.Id);
            passwordAction.Password = _contract.Password;
            passwordAction.Submit();
            return true;
        }
    }
}
