using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginSamlContractLogic : IContractLogic {
        private readonly LoginSamlContract _contract;

        public LoginSamlContractLogic(LoginSamlContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            throw new System.NotImplementedException();
        }
    }
}
