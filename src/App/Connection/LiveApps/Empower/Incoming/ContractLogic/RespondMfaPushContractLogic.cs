/*
 * Takes a UserActionContract rather than RespondGenericContract, though both carry only an Id. It
 * submits the action found under that Id unchanged and returns true.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class RespondMfaPushContractLogic : IContractLogic {
        private readonly UserActionContract _contract;

        public RespondMfaPushContractLogic(UserActionContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            ((IAction) actionCenter.GetAction(_contract.Id)).Submit();
            return true;
        }
    }
}
