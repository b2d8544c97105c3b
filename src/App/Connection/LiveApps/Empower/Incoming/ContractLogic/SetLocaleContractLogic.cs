/*
 * Passes the contract's Locale string unchanged to RespondToSetLocale. Execute returns true once
 * that call comes back.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    public class SetLocaleContractLogic : IContractLogic {
        private readonly SetLocaleContract _contract;

        public SetLocaleContractLogic(SetLocaleContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            actionCenter.RespondToSetLocale(_contract.Locale);
            return true;
        }
    }
}
