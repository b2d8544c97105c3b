/*
 * Answers a second-factor prompt by its Id. The found OtpAction takes the contract's Pin as its
 * Otp before Submit runs.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class RespondMfaContractLogic : IContractLogic {
        private readonly RespondMfaContract _contract;

        public RespondMfaContractLogic(RespondMfaContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            // Throws InvalidCastException when the Id belongs to an action that is not an
            // OtpAction.
            var otpAction = (OtpAction) actionCenter.GetAction(_contract.Id);
            otpAction.Otp = _contract.Pin;
            otpAction.Submit();
            return true;
        }
    }
}
