using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginMfaCodeContractLogic : IContractLogic {
        private readonly LoginMfaCodeContract _contract;

        public LoginMfaCodeContractLogic(LoginMfaCodeContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            throw new System.NotImplementedException();
        }
    }
}
