using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginCredentialsContractLogic : IContractLogic {
        private readonly LoginCredentialsContract _contract;

        public LoginCredentialsContractLogic(LoginCredentialsContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            throw new System.NotImplementedException();
        }
    }
}
