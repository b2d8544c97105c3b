using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginMfaFido2ContractLogic : IContractLogic {
        private readonly EmptyContract _contract;

        public LoginMfaFido2ContractLogic(EmptyContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            throw new System.NotImplementedException();
        }
    }
}
