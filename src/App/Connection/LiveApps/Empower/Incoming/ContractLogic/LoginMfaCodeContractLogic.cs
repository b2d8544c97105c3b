/*
 * Answers a second-factor prompt raised during sign-in. The contract's Pin becomes the Otp of the
 * pending OnBoardingOtpAction, and only then is the action submitted, so the code is in place.
 */
using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginMfaCodeContractLogic : IContractLogic {
        private readonly LoginMfaCodeContract _contract;

        public LoginMfaCodeContractLogic(LoginMfaCodeContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            // A missing or different view action throws InvalidOperationException before anything
            // is set.
            var otpAction = actionCenter.ViewAction as OnBoardingOtpAction ?? throw new InvalidOperationException("No second factor is asked for.");
            otpAction.Otp = _contract.Pin;
            otpAction.SubmitWithLinks(false);
            return true;
        }
    }
}
