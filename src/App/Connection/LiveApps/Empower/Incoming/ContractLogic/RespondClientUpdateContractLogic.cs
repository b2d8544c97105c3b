/*
 * Forwards the Id of a client-update answer to RespondToClientUpdate and returns true. Unlike most
 * Respond handlers, it does not look the action up or submit it here.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class RespondClientUpdateContractLogic : IContractLogic {
        private readonly RespondGenericContract _contract;

        public RespondClientUpdateContractLogic(RespondGenericContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.RespondToClientUpdate(_contract.Id);
            return true;
        }
    }
}
