/*
 * Sends setModel contracts to the UI over JSON-RPC and requests a bool reply, which is discarded.
 * An IOException while sending is logged as an error and swallowed. Other exceptions still reach
 * the caller.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Communication.JsonRpc;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower {
    public class EmpowerContractSender {
        private readonly JsonRpcWorker _jsonRpc;

        public EmpowerContractSender(JsonRpcWorker jsonRpc) {
            _jsonRpc = jsonRpc;
        }

        public void SendSetModel(SetModelContract contract) {
            SendContract("setModel", contract);
        }

        private void SendContract(string method, SetModelContract contract) {
            try {
                _jsonRpc.RequestWithObject<bool>(method, contract);
            }
            catch (System.IO.IOException e) {
                Log.Error($"Sending empower contract failed: {e.Message}");
            }
        }
    }
}
