/*
 * Runs one JSON-RPC 2.0 connection in both directions over a text message channel. A single
 * receive thread, started by the first UpgradeService, parses each message. Requests and
 * notifications run on the thread pool against the current service by reflection, while responses
 * complete the matching _pendingRequests entry on which RequestWithObject blocks. A disconnect
 * sets _disconnected for good, failing waiting requests and refusing new ones, so a worker cannot
 * be reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;
using Shared.Utility.Thread;

namespace Shared.Communication.JsonRpc
{
    /// <summary>
    /// One JSON-RPC 2.0 peer over one text message connection. Incoming requests call the public
    /// method of the current service with the same name, each on its own task; the worker's own
    /// requests wait for their answer. Nothing is read before the first UpgradeService.
    /// </summary>
    public class JsonRpcWorker : IDisposable
    {
        private const int RequestTimeoutMilliseconds = 10000;

        /// <summary>
        /// Shared by both directions: property names become camelCase and enums are written as
        /// camelCase strings, for parameters, results and incoming arguments alike.
        /// </summary>
        private static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) }
        });

        private readonly ITextMessageCommunication _communication;
        private readonly bool _isMainConnection;
        private readonly Dictionary<long, TaskCompletionSource<JObject>> _pendingRequests = new Dictionary<long, TaskCompletionSource<JObject>>();
        private readonly ManualResetEventSlim _disconnected = new ManualResetEventSlim();
        private IJsonRpcService _service;
        private bool _receiving;
        /// <summary>
        /// Incremented atomically before each request, so the first id is 1. 0 is never used, which
        /// Handle relies on for answers without an integer id.
        /// </summary>
        private long _lastRequestId;

        public JsonRpcWorker(ITextMessageCommunication communication, bool isMainConnection)
        {
            _communication = communication;
            _isMainConnection = isMainConnection;
        }

        /// <summary>
        /// Sends a request with the object as its named parameters and returns the result.
        /// Throws a JsonRpcErrorException when the peer answers with an error, and an IOException
        /// when it does not answer in time or is gone.
        /// </summary>
        public T RequestWithObject<T>(string method, object parameters)
        {
            var id = Interlocked.Increment(ref _lastRequestId);
            var answer = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registering before sending means even an immediate answer finds its entry. Checking
            // _disconnected under the same lock as Disconnected means the request either throws
            // here or is later completed with null, never left waiting.
            lock (_pendingRequests)
            {
                if (_disconnected.IsSet)
                {
                    throw new IOException("The connection is closed.");
                }
                _pendingRequests[id] = answer;
            }

            try
            {
                Send(new JObject { { "jsonrpc", "2.0" }, { "id", id }, { "method", method }, { "params", JToken.FromObject(parameters, Json) } });
                // A null result is how Disconnected wakes waiting requests, so a lost connection
                // and a timeout both end as IOException.
                if (!answer.Task.Wait(RequestTimeoutMilliseconds) || answer.Task.Result == null)
                {
                    throw new IOException($"No answer to '{method}'.");
                }
            }
            finally
            {
                lock (_pendingRequests)
                {
                    _pendingRequests.Remove(id);
                }
            }

            var response = answer.Task.Result;
            if (response["error"] is JObject error)
            {
                // An error answer becomes JsonRpcErrorException carrying the peer's error code and
                // message.
                throw new JsonRpcErrorException((int) error["code"], $"'{method}' failed: {error["message"]}");
            }
            return response["result"].ToObject<T>(Json);
        }

        public bool Connected => !_disconnected.IsSet;

        /// <summary>
        /// Every call swaps the service that later requests are dispatched to. Only the first call
        /// also starts the receive thread, guarded by _receiving under the lock.
        /// </summary>
        public void UpgradeService(IJsonRpcService service)
        {
            _service = service;
            lock (_pendingRequests)
            {
                if (_receiving)
                {
                    return;
                }
                _receiving = true;
            }
            LongThread.Run(Receive, "JSON-RPC Worker");
        }

        public void WaitForDisconnect()
        {
            _disconnected.Wait();
        }

        /// <summary>
        /// Disposing the communication normally makes the receive thread's Receive fail and end.
        /// Disconnected is also called here so waiting requests are released at once. A second
        /// Disconnected from the receive thread only repeats Set and TrySetResult, which have no
        /// effect when repeated.
        /// </summary>
        public void Dispose()
        {
            _communication.Dispose();
            Disconnected();
        }

        private void Receive()
        {
            try
            {
                while (true)
                {
                    Handle(_communication.Receive());
                }
            }
            catch (IOException e)
            {
                Log.Debug($"JSON-RPC connection ended: {e.Message}");
            }
            finally
            {
                Disconnected();
            }
        }

        private void Disconnected()
        {
            lock (_pendingRequests)
            {
                _disconnected.Set();
                foreach (var request in _pendingRequests.Values)
                {
                    request.TrySetResult(null);
                }
            }
        }

        private void Handle(string text)
        {
            JObject message;
            try
            {
                message = JObject.Parse(text);
            }
            catch (JsonException)
            {
                // Text that is not a JSON object gets a Parse error with a null id, as JSON-RPC
                // requires when the id cannot be read.
                Send(Error(null, -32700, "Parse error"));
                return;
            }

            if (message["method"] != null)
            {
                // Calls run on the thread pool so a slow method does not stop reading; several
                // calls can therefore run at once and finish in any order.
                Task.Run(() => Dispatch(message));
                return;
            }

            lock (_pendingRequests)
            {
                // Answers without an integer id map to 0, which no request uses, so they are
                // dropped like answers for unknown ids.
                var id = message["id"]?.Type == JTokenType.Integer ? (long) message["id"] : 0;
                if (_pendingRequests.TryGetValue(id, out var request))
                {
                    request.TrySetResult(message);
                }
            }
        }

        private void Dispatch(JObject request)
        {
            var id = request["id"];
            JObject response;
            try
            {
                response = new JObject { { "jsonrpc", "2.0" }, { "id", id }, { "result", Invoke((string) request["method"], request["params"]) } };
            }
            catch (RpcError e)
            {
                response = Error(id, e.Code, e.Message);
            }

            // A request without an id is a notification: the method still runs, but no answer is
            // sent.
            if (id == null)
            {
                return;
            }

            try
            {
                Send(response);
            }
            catch (IOException)
            {
            }
        }

        private JToken Invoke(string name, JToken parameters)
        {
            // Only public instance methods declared on the service's own type are callable, not
            // inherited ones such as ToString. Nothing is callable before a service is set.
            var method = name == null ? null : _service?.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (method == null)
            {
                throw new RpcError(-32601, $"Method '{name}' not found");
            }
            if (!_isMainConnection && method.IsDefined(typeof(AllowOnlyOnMainConnectionAttribute)))
            {
                throw new RpcError(-32000, $"Method '{name}' is only allowed on the main connection");
            }

            var declared = method.GetParameters();
            var arguments = new object[declared.Length];
            for (var i = 0; i < declared.Length; i++)
            {
                // Positional parameters are matched by index, named ones by parameter name.
                // Example: for M(int a, string b), the params {"a": 5} give a = 5 and b = null,
                // and [5] gives the same.
                var value = parameters is JArray list ? (i < list.Count ? list[i] : null) : parameters?[declared[i].Name];
                try
                {
                    // Absent or null values become the type's default: 0 for an int and null for a
                    // reference type.
                    arguments[i] = value == null || value.Type == JTokenType.Null
                        ? (declared[i].ParameterType.IsValueType ? Activator.CreateInstance(declared[i].ParameterType) : null)
                        : value.ToObject(declared[i].ParameterType, Json);
                }
                catch (Exception e) when (e is JsonException || e is ArgumentException || e is FormatException || e is InvalidCastException)
                {
                    throw new RpcError(-32602, $"Invalid parameter '{declared[i].Name}'");
                }
            }

            try
            {
                var result = method.Invoke(_service, arguments);
                return result == null ? JValue.CreateNull() : JToken.FromObject(result, Json);
            }
            catch (TargetInvocationException e)
            {
                Log.Warn($"'{name}' failed: {e.InnerException}");
                // The method's own exception message is logged, then goes back to the peer as a
                // -32000 error.
                throw new RpcError(-32000, e.InnerException.Message);
            }
        }

        private static JObject Error(JToken id, int code, string message)
        {
            return new JObject { { "jsonrpc", "2.0" }, { "id", id }, { "error", new JObject { { "code", code }, { "message", message } } } };
        }

        private void Send(JObject message)
        {
            _communication.Send(message.ToString(Formatting.None));
        }

        /// <summary>
        /// Carries a JSON-RPC error code from Invoke to Dispatch, which turns it into the error
        /// answer.
        /// </summary>
        private class RpcError : Exception
        {
            public int Code { get; }

            public RpcError(int code, string message) : base(message)
            {
                Code = code;
            }
        }
    }
}
