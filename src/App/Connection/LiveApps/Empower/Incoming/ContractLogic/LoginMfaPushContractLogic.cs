/*
 * Sets no Otp, since its contract is empty: it submits the pending OnBoardingOtpAction with false
 * passed. It throws InvalidOperationException when no such action is the current view action.
 */
using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginMfaPushContractLogic : IContractLogic {
        private readonly EmptyContract _contract;

        public LoginMfaPushContractLogic(EmptyContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            (actionCenter.ViewAction as OnBoardingOtpAction ?? throw new InvalidOperationException("No second factor is asked for.")).SubmitWithLinks(false);
            return true;
        }
    }
}
