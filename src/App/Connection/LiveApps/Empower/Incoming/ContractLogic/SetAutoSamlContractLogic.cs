/*
 * Passes the requested AutoSaml flag to RespondToAutoSaml and then returns the value read back
 * from AppSettings, not the request. The caller therefore sees the setting as it ended up.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class SetAutoSamlContractLogic : IContractLogic {
        private readonly SetAutoSamlContract _contract;

        public SetAutoSamlContractLogic(SetAutoSamlContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.RespondToAutoSaml(_contract.AutoSaml);
            return actionCenter.AppSettings.AutoSaml;
        }
    }
}
