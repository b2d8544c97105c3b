using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Communication.JsonRpc;

namespace Shared.Client.App.Connection.LiveAppCreation {
    /// <summary>
    /// Waits for the UI's first request, "ready", answers it with true, and only then builds the
    /// live app for the connection, so the answer always comes before the first model.
    /// </summary>
    public class LiveAppCreationCommunication {
        private readonly IActionCenterConsumer _actionCenter;
        private readonly ITextMessageCommunication _communication;
        private readonly bool _isMainConnection;

        public LiveAppCreationCommunication(IActionCenterConsumer actionCenter, ITextMessageCommunication communication, bool isMainConnection) {
            _actionCenter = actionCenter;
            _communication = communication;
            _isMainConnection = isMainConnection;
        }

        public Task<EmpowerLiveApp> CreateReadyTask() {
            return Task.Run(() => {
                var readyParams = ReceiveReady();
                var liveApp = new EmpowerLiveApp(new JsonRpcWorker(_communication, _isMainConnection), _actionCenter, readyParams, _isMainConnection);
                liveApp.UpgradeService();
                return liveApp;
            });
        }

        /// <summary>
        /// Requests other than "ready" are answered with an error until "ready" comes.
        /// </summary>
        private ReadyParams ReceiveReady() {
            while (true) {
                JObject request;
                try {
                    request = JObject.Parse(_communication.Receive());
                }
                catch (JsonException) {
                    continue;
                }

                var response = new JObject { { "jsonrpc", "2.0" }, { "id", request["id"] } };
                if ((string) request["method"] == "ready") {
                    // The parameters come by name, or as one object or one bool by position.
                    var parameters = request["params"] is JArray list ? list.FirstOrDefault() : request["params"];
                    var readyParams = parameters is JObject named
                        ? named.ToObject<ReadyParams>()
                        : new ReadyParams { AutoLogin = parameters?.Type == JTokenType.Boolean && (bool) parameters };
                    response["result"] = true;
                    _communication.Send(response.ToString(Formatting.None));
                    return readyParams;
                }

                response["error"] = new JObject { { "code", -32002 }, { "message", "The first request must be 'ready'" } };
                _communication.Send(response.ToString(Formatting.None));
            }
        }
    }
}
