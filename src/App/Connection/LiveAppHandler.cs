/*
 * Accepts incoming UI connections and turns each one into an EmpowerLiveApp after a ready
 * handshake. Live apps are kept in a list, and locking that list also guards the main-slot flag.
 * At most one connection is the main one at a time, and when limited RPC is set none of them is. A
 * worker thread for each connection waits for it to disconnect and then tears it down. Losing the
 * main connection frees the slot and, when configured, shuts the client down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Debug;
using Shared.Utility.Thread;
using Shared.Service.Interfaces;

namespace Shared.Client.App.Connection {
    public class LiveAppHandler : IConnectionFactory {
        private readonly CancellationTokenSource _readyTaskCancellationToken = new CancellationTokenSource();
        private readonly IActionCenterConsumer _actionCenter;
        private readonly bool _quitOnConnectionLost;
        private readonly bool _useLimitedRpc;
        /// <summary>
        /// True while no connection holds the main role. It is only read or changed under the
        /// _connections lock.
        /// </summary>
        private bool _mainConnectionAvailable = true;
        private readonly List<EmpowerLiveApp> _connections = new List<EmpowerLiveApp>();

        public LiveAppHandler(IActionCenterConsumer actionCenter, bool quitOnConnectionLost, bool useLimitedRpc = false) {
            _actionCenter = actionCenter;
            _quitOnConnectionLost = quitOnConnectionLost;
            _useLimitedRpc = useLimitedRpc;
        }

        public void Dispose(bool killConnections) {
            // When killConnections is false, live connections keep running and only pending
            // handshakes are cancelled.
            if (killConnections) {
                KillConnections();
            }

            _readyTaskCancellationToken?.Cancel();
        }

        private void KillConnections() {
            lock (_connections) {
                foreach (var connection in _connections) {
                    connection.Dispose();
                }
                _connections.Clear();
            }
        }

        public IDisposable CreateLiveApp(ITextMessageCommunication communication) {
            bool isReallyMainConnection;
            lock (_connections) {
                // The test and the claim happen in one locked step, so two connections arriving
                // together cannot both become main.
                isReallyMainConnection = !_useLimitedRpc && _mainConnectionAvailable;
                if (isReallyMainConnection) {
                    _mainConnectionAvailable = false;
                }
            }
            Log.Debug($"New incoming connection is main? '{isReallyMainConnection}'");

            EmpowerLiveApp liveApp;

            // A failed or cancelled ready wait drops the connection and frees the main slot it
            // claimed; an IOException, including a cancelled wait, returns null.
            try {
                liveApp = ReceiveReady(communication, isReallyMainConnection);
            }
            catch (Exception e) {
                lock (_connections) {
                    // The OR-assign restores the slot only if this connection had claimed it. A
                    // secondary connection's failure leaves the slot untouched.
                    _mainConnectionAvailable |= isReallyMainConnection;
                }
                if (e is IOException) {
                    // ignore
                    return null;
                }
                throw;
            }

            StartLiveAppConnection(liveApp);

            return liveApp;
        }

        private EmpowerLiveApp ReceiveReady(ITextMessageCommunication communication, bool isReallyMainConnection) {
            var liveAppCreationCommunciation = new LiveAppCreationCommunication(_actionCenter, communication, isReallyMainConnection);
            try {
                var readyTask = liveAppCreationCommunciation.CreateReadyTask();
                // All handshakes share one token, so Dispose cancels every pending one.
                readyTask.Wait(_readyTaskCancellationToken.Token);
                // Result is read only after Wait returns. A faulted task makes Wait throw an
                // AggregateException, which is logged below and rethrown as a non-IO error.
                return readyTask.Result;
            }
            catch (OperationCanceledException) {
                Log.Debug("Ready canceled.");
                throw new IOException("Canceled");
            }
            catch (Exception e) {
                Log.Warn($"Failed to receive ready signal '{e.Message}'");
                throw;
            }
        }

        private void StartLiveAppConnection(EmpowerLiveApp liveApp) {
            lock (_connections) {
                _connections.Add(liveApp);
            }

            StartConnectionWorker(liveApp);
            Log.Info("UI has connected to service.");
        }

        private void StartConnectionWorker(EmpowerLiveApp liveApp) {
            // Ready is sent to the action center before the thread that watches for disconnect is
            // started.
            liveApp.Ready();

            LongThread.Run(()
                               => {
                               Log.Debug("UI connection has started");
                               liveApp.WaitDisconnect();
                               Log.Info("UI connection has disconnected.");
                               lock (_connections) {
                                   // Teardown runs under the list lock, so releasing the main slot
                                   // cannot interleave with CreateLiveApp claiming it.
                                   TearDownLiveApp(liveApp);
                               }
                           },
                           "Live App Connection");
        }

        private void TearDownLiveApp(EmpowerLiveApp liveApp) {
            _connections.Remove(liveApp);
            // For a secondary connection, removal from the list is the whole teardown. Only the
            // main connection also releases the slot, may shut down, and is disposed.
            if (!liveApp.IsMainConnection) {
                return;
            }

            Log.Debug("Removing main connection");
            _mainConnectionAvailable = true;

            if (_quitOnConnectionLost) {
                Log.Info("Shutting down the service because the UI connection is lost.");
                // Shutdown goes through the app's action center before the app's own resources are
                // disposed on the next step.
                liveApp.Shutdown();
            }

            liveApp.Dispose();
        }
    }
}
