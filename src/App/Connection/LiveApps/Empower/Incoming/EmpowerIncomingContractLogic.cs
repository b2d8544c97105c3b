using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Client.Logic.Components.ClientIdle;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming {
    /// <summary>
    /// Runs the contract logic of every call the UI makes and gives the reply; an exception of a
    /// contract logic goes back to the UI as an error.
    /// </summary>
    public class EmpowerIncomingContractLogic : IDisposable {
        private readonly EmpowerActionCenter _empowerActionCenter;

        public EmpowerIncomingContractLogic(EmpowerActionCenter empowerActionCenter) {
            _empowerActionCenter = empowerActionCenter;
        }

        public object ContractResponse(IContractLogic contractLogic) {
            UserActivity.Touch();
            return contractLogic.Execute(_empowerActionCenter);
        }

        /// <summary>
        /// Logs out, clearing the stored credentials; quit ends the client instead.
        /// </summary>
        public void Logout(bool quit) {
            if (quit) {
                _empowerActionCenter.ShutdownClient();
            } else {
                _empowerActionCenter.Logout();
            }
        }

        public void Disconnect() {
            _empowerActionCenter.Disconnect();
        }

        public void Dispose() {
        }
    }
}
