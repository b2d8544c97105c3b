/*
 * Bundles what one UI connection needs around its JSON-RPC worker. The constructor passes a single
 * EmpowerActionCenter to two pieces: the incoming contract logic, exposed as the RPC service, and
 * the outgoing logic, which sends through an EmpowerContractSender on the same worker. Ready
 * forwards the handshake parameters to the action center. WaitDisconnect blocks until the worker
 * disconnects.
 */
using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.App.Connection.LiveAppCreation;

namespace Shared.Client.App.Connection.LiveApps.Empower {
    public class EmpowerLiveApp : IDisposable {
        private readonly ReadyParams _readyParams;
        private readonly EmpowerIncomingContractLogic _incomingContractLogic;
        private readonly EmpowerOutgoingContractLogic _outgoingContractLogic;
        private readonly EmpowerActionCenter _empowerActionCenter;
        private readonly JsonRpcWorker _jsonRpcWorker;
        public bool IsMainConnection { get; }

        public IJsonRpcService JsonRpcService { get; }

        public EmpowerLiveApp(JsonRpcWorker jsonRpcWorker, IActionCenterConsumer actionCenter, ReadyParams readyParams, bool isMainConnection) {
            _readyParams = readyParams;
            IsMainConnection = isMainConnection;

            _jsonRpcWorker = jsonRpcWorker;
            _empowerActionCenter = new EmpowerActionCenter(actionCenter);
            _incomingContractLogic = new EmpowerIncomingContractLogic(_empowerActionCenter);
            JsonRpcService = new EmpowerRpcService(_incomingContractLogic);
            _outgoingContractLogic = new EmpowerOutgoingContractLogic(_empowerActionCenter, new EmpowerContractSender(_jsonRpcWorker));
        }

        public void Ready() {
            _empowerActionCenter.Ready(_readyParams);
        }

        public void UpgradeService() {
            _jsonRpcWorker.UpgradeService(JsonRpcService);
        }

        public void WaitDisconnect() {
            _jsonRpcWorker.WaitForDisconnect();
        }

        public void Shutdown() {
            _empowerActionCenter.ShutdownClient();
        }
        
        public void Dispose() {
            // The action center is disposed first, which unsubscribes it from the consumer. Only
            // then are the contract logic and the worker that it feeds disposed.
            _empowerActionCenter.Dispose();
            _incomingContractLogic.Dispose();
            _outgoingContractLogic.Dispose();
            _jsonRpcWorker.Dispose();
        }
    }
}
