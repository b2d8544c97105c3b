/*
 * Answers a prompt that asks for a reason. The contract's Reason is written into the action found
 * by Id before that action is submitted.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class RespondReasonContractLogic : IContractLogic {
        private readonly RespondReasonContract _contract;

        public RespondReasonContractLogic(RespondReasonContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            // Throws InvalidCastException if the Id names an action that is not a ReasonAction.
            var reasonAction = (ReasonAction) actionCenter.GetAction(_contract.Id);
            reasonAction.Reason = _contract.Reason;
            reasonAction.Submit();
            return true;
        }
    }
}
