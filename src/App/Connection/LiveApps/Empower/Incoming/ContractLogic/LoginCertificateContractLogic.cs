/*
 * Completes a waiting certificate sign-in. The pending view action takes the contract's thumbprint
 * and is then submitted with false passed. The thumbprint is set first so that it is in place when
 * the action is submitted.
 */
using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginCertificateContractLogic : IContractLogic {
        private readonly LoginCertificateContract _contract;

        public LoginCertificateContractLogic(LoginCertificateContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            // Throws InvalidOperationException, without submitting anything, when the view action
            // is missing or is not a CertificateLoginAction.
            var loginAction = actionCenter.ViewAction as CertificateLoginAction ?? throw new InvalidOperationException("No sign-in with a certificate is waiting.");
            loginAction.SetCertificateThumbprint(_contract.Thumbprint);
            loginAction.SubmitWithLinks(false);
            return true;
        }
    }
}
