using System;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing {
    /// <summary>
    /// Turns the events of the action center adapter into "setModel" requests to the UI.
    /// </summary>
    public class EmpowerOutgoingContractLogic : IDisposable {
        private readonly EmpowerActionCenter _empowerActionCenter;
        private readonly EmpowerContractSender _contractSender;

        public EmpowerOutgoingContractLogic(EmpowerActionCenter empowerActionCenter, EmpowerContractSender contractSender) {
            _empowerActionCenter = empowerActionCenter;
            _contractSender = contractSender;
        }

        public void Dispose() {
            throw new NotImplementedException();
        }
    }
}
