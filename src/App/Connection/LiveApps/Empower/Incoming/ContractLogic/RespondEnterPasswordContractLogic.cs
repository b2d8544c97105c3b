using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class RespondEnterPasswordContractLogic : IContractLogic {
        private readonly RespondCredentialsContract _contract;

        public RespondEnterPasswordContractLogic(RespondCredentialsContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            throw new System.NotImplementedException();
        }
    }
}
