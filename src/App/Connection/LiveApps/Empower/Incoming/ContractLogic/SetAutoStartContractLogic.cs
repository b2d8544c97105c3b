/*
 * Passes the requested AutoStart flag to RespondToAutoStart and then returns AppSettings.AutoStart
 * as read afterwards. The caller therefore gets the stored result rather than an echo of the
 * request.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class SetAutoStartContractLogic : IContractLogic {
        private readonly SetAutoStartContract _contract;

        public SetAutoStartContractLogic(SetAutoStartContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.RespondToAutoStart(_contract.AutoStart);
            return actionCenter.AppSettings.AutoStart;
        }
    }
}
