/*
 * Submits the waiting SamlLoginAction with false passed. The contract has no fields, so nothing is
 * copied into the action first. Throws InvalidOperationException when the view action is missing
 * or of another type.
 */
using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginSamlContractLogic : IContractLogic {
        private readonly LoginSamlContract _contract;

        public LoginSamlContractLogic(LoginSamlContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            (actionCenter.ViewAction as SamlLoginAction ?? throw new InvalidOperationException("No SAML sign-in is waiting.")).SubmitWithLinks(false);
            return true;
        }
    }
}
