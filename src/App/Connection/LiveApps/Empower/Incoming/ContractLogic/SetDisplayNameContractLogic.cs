/*
 * Hands the contract's Name to SetupLogic.SetDisplayName exactly as received; this code does no
 * trimming or null check. Execute returns true once that call returns.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class SetDisplayNameContractLogic : IContractLogic {
        private readonly SetDisplayNameContract _contract;

        public SetDisplayNameContractLogic(SetDisplayNameContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.SetupLogic.SetDisplayName(_contract.Name);
            return true;
        }
    }
}
