/*
 * Runs the client program in-process and talks to it as its UI does, over a WebSocket carrying
 * JSON-RPC in both directions. RunningClient picks a free port and config folder and runs
 * Program.Main on a background thread; Connect retries until the client listens and then returns a
 * Ui. Each Ui runs one receive loop that completes pending Call answers by id, folds setModel
 * requests into a shared model, collects other client requests and answers every client request
 * with true. WaitForModel and WaitForRequest block on the model's monitor, which the receive loop
 * pulses after each change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Client.App;

namespace Security.Tests
{
    /// <summary>
    /// The client started as its README command starts it, on a free port with its own config
    /// folder, and UI connections to it over a real WebSocket.
    /// </summary>
    public class RunningClient : IDisposable
    {
        public string ConfigFolder { get; }
        public int Port { get; }
        private readonly string[] _arguments;
        private Thread _main;

        public RunningClient(string configFolder = null, params string[] arguments)
        {
            _arguments = arguments;
            // Without a folder each client gets a fresh one under the temp path, so tests don't
            // share stored profiles or settings.
            ConfigFolder = configFolder ?? Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
            Port = FreePort();
            Start();
        }

        /// <summary>
        /// A free port below the range the system hands out for outgoing connections, so that
        /// none of those takes it before the test listens on it.
        /// </summary>
        public static int FreePort()
        {
            var random = new Random();
            while (true)
            {
                // Random.Next's upper bound is exclusive, so ports run from 20000 to 31999; a port
                // whose listener cannot start is skipped and another is drawn.
                var listener = new TcpListener(IPAddress.Loopback, random.Next(20000, 32000));
                try
                {
                    listener.Start();
                    listener.Stop();
                    return ((IPEndPoint) listener.LocalEndpoint).Port;
                }
                catch (SocketException)
                {
                }
            }
        }

        public void Start()
        {
            // Extra arguments follow --config and --port; IsBackground keeps the thread from
            // holding the test process open if Main does not return.
            _main = new Thread(() => Program.Main(new[] { "--config", ConfigFolder, "--port", Port.ToString() }.Concat(_arguments).ToArray())) { IsBackground = true };
            _main.Start();
        }

        /// <summary>
        /// True when the program ended by itself within the time.
        /// </summary>
        public bool WaitForExit(int milliseconds = 20000)
        {
            // Thread.Join returns false when the thread is still running after the time.
            return _main.Join(milliseconds);
        }

        public Ui Connect()
        {
            return Connect(Port);
        }

        public static Ui Connect(int port)
        {
            // Attempts 0 to 99 swallow the failure and retry after 100 ms, giving the client about
            // ten seconds to start listening; the exception of attempt 100 propagates.
            for (var attempt = 0; ; attempt++)
            {
                var socket = new ClientWebSocket();
                try
                {
                    socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None).Wait();
                    return new Ui(socket);
                }
                catch (AggregateException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// A UI connected to the client set up with a profile of the stand-in controller's
        /// identity provider, showing its login view.
        /// </summary>
        public Ui AtLogin(StandIns.ControllerStandIn controller, string identityProvider = "local", string loginView = "credentialsLogin")
        {
            var ui = Connect();
            ui.Call("ready", new { autoLogin = false });
            ui.Call("verifyUserApproval");
            ui.Call("setMimeUrl", controller.ProfileLink(identityProvider));
            // Waits only for the viewAction type, so a different identity provider must be paired
            // with the login view it leads to.
            ui.WaitForModel(m => (string) m["viewAction"]?["type"] == loginView);
            return ui;
        }

        public void Dispose()
        {
            // Joins with a zero timeout, so it returns at once whether or not the program has
            // ended.
            WaitForExit(0);
        }

        public class Ui : IDisposable
        {
            private readonly ClientWebSocket _socket;
            /// <summary>
            /// Pending answers keyed by request id; both Call and Receive use GetOrAdd, so a
            /// response that arrives before Call starts waiting still finds its entry.
            /// </summary>
            private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> _answers = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
            /// <summary>
            /// Model built from setModel requests; it is also the lock and monitor that guards
            /// _requests and that every wait blocks on.
            /// </summary>
            private readonly JObject _model = new JObject();
            private readonly List<JObject> _requests = new List<JObject>();
            /// <summary>
            /// Serialises sends, because a ClientWebSocket allows one send at a time and both Call
            /// and the receive loop send.
            /// </summary>
            private readonly object _sendLock = new object();
            private int _lastId;

            public Ui(ClientWebSocket socket)
            {
                _socket = socket;
                Task.Run(Receive);
            }

            /// <summary>
            /// Sends a request and returns the whole response.
            /// </summary>
            public JObject Call(string method, params object[] parameters)
            {
                // Interlocked.Increment gives concurrent callers distinct ids starting at 1.
                var id = Interlocked.Increment(ref _lastId);
                var answer = _answers.GetOrAdd(id, _ => new TaskCompletionSource<JObject>());
                Send(new JObject { { "jsonrpc", "2.0" }, { "id", id }, { "method", method }, { "params", JArray.FromObject(parameters) } });
                // After 30 seconds without an answer, the local Assert throws TimeoutException
                // naming the method; a closed connection completes the answer with an error object
                // instead.
                Assert(answer.Task.Wait(30000), $"no answer to {method}");
                return answer.Task.Result;
            }

            /// <summary>
            /// The model, as the setModel requests so far built it, once the condition holds.
            /// </summary>
            public JObject WaitForModel(Func<JObject, bool> condition)
            {
                lock (_model)
                {
                    // The 30-second deadline is fixed once; each wait gets the time left, or zero
                    // once it has passed, so a false Wait ends the loop.
                    var until = DateTime.Now.AddSeconds(30);
                    while (!condition(_model))
                    {
                        if (!Monitor.Wait(_model, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
                        {
                            throw new TimeoutException("no such model: " + _model);
                        }
                    }
                    // Returns a deep copy so later setModel changes cannot alter what the test
                    // holds.
                    return (JObject) _model.DeepClone();
                }
            }

            /// <summary>
            /// A request other than setModel that came from the client, once one matches.
            /// </summary>
            public JObject WaitForRequest(Func<JObject, bool> condition)
            {
                lock (_model)
                {
                    var until = DateTime.Now.AddSeconds(30);
                    JObject request;
                    // Matched requests stay in the list, so the same request can be returned to a
                    // later wait.
                    while ((request = _requests.Find(candidate => condition(candidate))) == null)
                    {
                        if (!Monitor.Wait(_model, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
                        {
                            throw new TimeoutException("no such request");
                        }
                    }
                    return request;
                }
            }

            private void Receive()
            {
                var buffer = new byte[65536];
                var text = new StringBuilder();
                try
                {
                    while (true)
                    {
                        var result = _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            return;
                        }
                        // A message can span several frames; its text is collected until
                        // EndOfMessage and only then parsed.
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                        if (!result.EndOfMessage)
                        {
                            continue;
                        }

                        var message = JObject.Parse(text.ToString());
                        text.Clear();
                        // A message without method is a response to Call; it completes the answer
                        // registered under its id.
                        if (message["method"] == null)
                        {
                            _answers.GetOrAdd((int) message["id"], _ => new TaskCompletionSource<JObject>()).TrySetResult(message);
                            continue;
                        }
                        if ((string) message["method"] == "setModel")
                        {
                            lock (_model)
                            {
                                // Each part replaces the one before; a null part is gone.
                                foreach (var part in ((JObject) message["params"]).Properties())
                                {
                                    _model.Remove(part.Name);
                                    if (part.Value.Type != JTokenType.Null)
                                    {
                                        _model[part.Name] = part.Value;
                                    }
                                }
                                // Wakes every WaitForModel and WaitForRequest caller to recheck
                                // its condition.
                                Monitor.PulseAll(_model);
                            }
                        }
                        else
                        {
                            lock (_model)
                            {
                                _requests.Add(message);
                                Monitor.PulseAll(_model);
                            }
                        }
                        // Every request from the client, setModel included, is answered with true
                        // after it is recorded.
                        Send(new JObject { { "jsonrpc", "2.0" }, { "id", message["id"] }, { "result", true } });
                    }
                }
                catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
                {
                }
                finally
                {
                    // A request whose answer the closing client no longer sends (such as quit) ends.
                    foreach (var answer in _answers.Values)
                    {
                        // TrySetResult leaves answers that are already completed unchanged.
                        answer.TrySetResult(new JObject { { "error", "connection closed" } });
                    }
                }
            }

            private void Send(JObject message)
            {
                lock (_sendLock)
                {
                    // Sent as one complete text frame.
                    _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message.ToString(Formatting.None))), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
            }

            /// <summary>
            /// Named Assert, it shadows Xunit's Assert inside Ui; a false condition throws
            /// TimeoutException.
            /// </summary>
            private static void Assert(bool condition, string message)
            {
                if (!condition)
                {
                    throw new TimeoutException(message);
                }
            }

            public void Dispose()
            {
                _socket.Dispose();
            }
        }
    }
}
