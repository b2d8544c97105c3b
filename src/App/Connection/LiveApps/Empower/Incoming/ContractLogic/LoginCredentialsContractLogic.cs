/*
 * Submits a user-name-and-password sign-in to the waiting CredentialsLoginAction. It passes, in
 * this order, the user name, password, remember-me flag, a fixed false and the stored-credentials
 * flag from the contract.
 */
using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginCredentialsContractLogic : IContractLogic {
        private readonly LoginCredentialsContract _contract;

        public LoginCredentialsContractLogic(LoginCredentialsContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            // Throws InvalidOperationException when the current view action is missing or is not a
            // CredentialsLoginAction.
            var loginAction = actionCenter.ViewAction as CredentialsLoginAction ?? throw new InvalidOperationException("No sign-in with user name and password is waiting.");
            loginAction.Submit(_contract.Username, _contract.Password, _contract.RememberMe, false, _contract.UseStoredCredentials);
            return true;
        }
    }
}
