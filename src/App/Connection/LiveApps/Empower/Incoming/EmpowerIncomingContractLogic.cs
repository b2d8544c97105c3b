using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming {
    /// <summary>
    /// Runs the contract logic of every call the UI makes and gives the reply.
    /// </summary>
    public class EmpowerIncomingContractLogic : IDisposable {
        private readonly EmpowerActionCenter _empowerActionCenter;

        public EmpowerIncomingContractLogic(EmpowerActionCenter empowerActionCenter) {
            _empowerActionCenter = empowerActionCenter;
        }

        public object ContractResponse(IContractLogic contractLogic) {
            throw new NotImplementedException();
        }

        public void Logout(bool quit) {
            throw new NotImplementedException();
        }

        public void Disconnect() {
            throw new NotImplementedException();
        }

        public void Dispose() {
            throw new NotImplementedException();
        }
    }
}
