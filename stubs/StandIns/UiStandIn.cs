// Stand-in for the separate UI program: connects to the client's WebSocket, sends each line typed
// on standard input (a JSON-RPC request, or "method arg ..." with each arg as JSON or else as a
// string), answers the client's own requests with true, and prints all it receives.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public static class UiStandIn
    {
        public static void Run(string port)
        {
            using (var socket = new ClientWebSocket())
            {
                socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None).GetAwaiter().GetResult();
                var receiving = Task.Run(() => Receive(socket));
                var id = 0;
                string line;
                while ((line = Console.ReadLine()) != null && socket.State == WebSocketState.Open)
                {
                    if (line.Trim().Length > 0)
                    {
                        Send(socket, line.TrimStart().StartsWith("{") ? line : Request(++id, line));
                    }
                }
                if (socket.State == WebSocketState.Open)
                {
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000);
                }
                receiving.Wait(2000);
            }
        }

        private static string Request(int id, string line)
        {
            var tokens = Regex.Matches(line, "\"(?:\\\\.|[^\"])*\"|\\S+");
            var parameters = new JArray();
            for (var i = 1; i < tokens.Count; i++)
            {
                try
                {
                    parameters.Add(JToken.Parse(tokens[i].Value));
                }
                catch (JsonException)
                {
                    parameters.Add(tokens[i].Value);
                }
            }
            return new JObject { { "jsonrpc", "2.0" }, { "id", id }, { "method", tokens[0].Value }, { "params", parameters } }.ToString(Formatting.None);
        }

        private static void Receive(ClientWebSocket socket)
        {
            var buffer = new byte[65536];
            var message = new StringBuilder();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result;
                try
                {
                    result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (WebSocketException)
                {
                    break;
                }
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (!result.EndOfMessage)
                {
                    continue;
                }

                var received = JObject.Parse(message.ToString());
                message.Clear();
                Console.WriteLine("<- " + received.ToString(Formatting.None));
                if (received["method"] != null && received["id"] != null)
                {
                    Send(socket, new JObject { { "jsonrpc", "2.0" }, { "id", received["id"] }, { "result", true } }.ToString(Formatting.None));
                }
            }
            Console.WriteLine("connection closed");
        }

        private static readonly object SendLock = new object();

        private static void Send(ClientWebSocket socket, string text)
        {
            lock (SendLock)
            {
                socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
        }
    }
}
