using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class SetLocaleContractLogic : IContractLogic {
        private readonly SetLocaleContract _contract;

        public SetLocaleContractLogic(SetLocaleContract contract) {
            _contract = contract;
        }
    }
}
