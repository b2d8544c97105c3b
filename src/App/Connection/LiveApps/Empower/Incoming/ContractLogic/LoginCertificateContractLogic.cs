using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class LoginCertificateContractLogic : IContractLogic {
        private readonly LoginCertificateContract _contract;

        public LoginCertificateContractLogic(LoginCertificateContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            throw new System.NotImplementedException();
        }
    }
}
