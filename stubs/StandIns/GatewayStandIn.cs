// Stand-in for a gateway: a plain TLS server on loopback that accepts tunnels whose client
// certificate chains to the stand-in CA and speaks the tunnel's control packets (byte 0 type 250,
// byte 1 subtype, bytes 2-3 big-endian body length, body). It sends READY after the handshake,
// answers PING with PONG and the JSON-RPC requests "login" and "update-tokens", sends the routes
// it was given after the first login, and forwards no traffic. When the claims token of a tunnel
// has "exp" and at most 10 seconds left, it sends the request "revokeToken" once for that token.
// SendRemedy, SendRevocation and SendApps send a "remedy", "revokeToken" or "setApps" request at
// once; run from the command line, it reads the lines "remedy KIND", "revoke [SECONDS]" and
// "apps NAME=URL ..." for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class GatewayStandIn : IDisposable
    {
        private const byte Ctrl = 250;
        private const byte Ready = 0;
        private const byte Ping = 2;
        private const byte Pong = 3;
        private const byte Routes = 5;
        private const byte JsonRpc = 7;
        private const byte Fragment = 8;
        private const byte Uncompressed = 0;
        private const byte Zlib = 2;

        // What each kind of remedy asks for; the second-factor kinds are sent as "otp".
        private static readonly Dictionary<string, string> RemedyMessages = new Dictionary<string, string>
        {
            { "code", "Enter the code of your authenticator app." },
            { "push", "Approve the request on your phone." },
            { "fido2", "Confirm with your security key." },
            { "radius", "Answer the RADIUS challenge." },
            { "reason", "Give a reason for this access." },
            { "password", "Enter your password again." },
            { "message", "Read this message before you go on." }
        };

        private readonly TcpListener _listener;
        private readonly X509Certificate2 _ca;
        private readonly X509Certificate2 _serverCertificate;
        private readonly byte[] _routes;
        private readonly string _routesText;
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly Timer _expiryTimer;
        private JObject _lastLogin;
        private JObject _lastUpdate;
        private bool _disposed;
        private int _requestId;
        private int _remedies;

        private class Connection
        {
            public TcpClient Client;
            public SslStream Stream;
            public readonly object WriteLock = new object();
            public bool LoggedIn;
            public MemoryStream Fragments;
            public byte FragmentSubtype;
            public byte FragmentCompression;
            // The claims token of the last login with "exp", and the tokens already revoked.
            public string TokenId;
            public long TokenExpires;
            public readonly HashSet<string> Revoked = new HashSet<string>();
        }

        /// <summary>
        /// Listens on 127.0.0.1:port. Routes are "address/prefix", IPv4 or IPv6.
        /// </summary>
        public GatewayStandIn(int port, X509Certificate2 ca, params string[] routes)
        {
            _ca = ca;
            _serverCertificate = StandInCa.CreateServerCertificate(ca);
            _routesText = string.Join(", ", routes ?? new string[0]);
            _routes = RoutesBody(routes ?? new string[0]);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "gateway-stand-in" }.Start();
            _expiryTimer = new Timer(RevokeExpiringTokens, null, 1000, 1000);
        }

        /// <summary>
        /// How many tunnels are open now.
        /// </summary>
        public int Connections
        {
            get
            {
                lock (_connections)
                {
                    return _connections.Count;
                }
            }
        }

        /// <summary>
        /// The params of the last successful "login" or "update-tokens".
        /// </summary>
        public JObject LastLogin
        {
            get
            {
                lock (_connections)
                {
                    return _lastLogin;
                }
            }
        }

        /// <summary>
        /// The params of the last successful "update-tokens".
        /// </summary>
        public JObject LastUpdate
        {
            get
            {
                lock (_connections)
                {
                    return _lastUpdate;
                }
            }
        }

        /// <summary>
        /// Sends every open tunnel a "remedy" request of the kind ("code", "push", "fido2",
        /// "radius", "reason", "password" or "message") and returns its id "remedy-N".
        /// </summary>
        public string SendRemedy(string kind)
        {
            if (kind == null || !RemedyMessages.TryGetValue(kind, out var message))
            {
                throw new ArgumentException($"There is no remedy kind \"{kind}\"; there are {string.Join(", ", RemedyMessages.Keys)}.", nameof(kind));
            }
            var id = $"remedy-{Interlocked.Increment(ref _remedies)}";
            var parameters = new JObject
            {
                { "id", id },
                { "kind", ControllerStandIn.OtpProviders.ContainsKey(kind) ? "otp" : kind },
                { "message", message },
                { "displayName", "Stand-in remedy" },
                { "claimSuffix", kind }
            };
            if (ControllerStandIn.OtpProviders.TryGetValue(kind, out var providerId))
            {
                parameters["providerId"] = providerId;
            }
            SendRequest("remedy", parameters);
            return id;
        }

        /// <summary>
        /// Sends every open tunnel a "setApps" request with the apps "NAME=URL", the name also
        /// being the app's id.
        /// </summary>
        public void SendApps(params string[] apps)
        {
            var list = new JArray();
            foreach (var app in apps)
            {
                var parts = app.Split('=', 2);
                if (parts.Length != 2)
                {
                    throw new ArgumentException($"\"{app}\" is not NAME=URL.", nameof(apps));
                }
                list.Add(new JObject { { "id", parts[0] }, { "name", parts[0] }, { "url", parts[1] } });
            }
            SendRequest("setApps", new JObject { { "apps", list } });
        }

        /// <summary>
        /// Sends every open tunnel a "revokeToken" request for the claims token of the last
        /// successful "login" or "update-tokens"; InvalidOperationException when there was none.
        /// </summary>
        public void SendRevocation(int timeLeft)
        {
            SendRequest("revokeToken", new JObject { { "tokenId", LastTokenId() }, { "timeLeft", timeLeft } });
        }

        /// <summary>
        /// Sends the JSON-RPC message to every open tunnel as one uncompressed JSONRPC packet.
        /// </summary>
        public void Send(JObject message)
        {
            // Messages go out as ASCII, so any non-ASCII character becomes '?', whereas JSON
            // exchanged between systems is expected in UTF-8.
            var body = Body(Uncompressed, Encoding.ASCII.GetBytes(message.ToString(Formatting.None)));
            if (body.Length > ushort.MaxValue)
            {
                throw new ArgumentException("The message does not fit into one control packet.");
            }
            Connection[] connections;
            lock (_connections)
            {
                connections = _connections.ToArray();
            }
            foreach (var connection in connections)
            {
                Write(connection, JsonRpc, body, "-> " + message.ToString(Formatting.None));
            }
        }

        public void Dispose()
        {
            _expiryTimer.Dispose();
            _listener.Stop();
            Connection[] connections;
            lock (_connections)
            {
                _disposed = true;
                connections = _connections.ToArray();
            }
            foreach (var connection in connections)
            {
                Close(connection);
            }
        }

        /// <summary>
        /// Runs the gateway with the CA kept in dataFolder until Ctrl-C or SIGTERM.
        /// </summary>
        public static void Run(int port, string dataFolder, string[] routes)
        {
            var stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            using (var gateway = new GatewayStandIn(port, StandInCa.LoadOrCreate(dataFolder), routes))
            {
                Console.WriteLine($"Stand-in gateway at 127.0.0.1:{port}");
                new Thread(() => ReadCommands(gateway)) { IsBackground = true, Name = "gateway-commands" }.Start();
                stop.Wait();
            }
        }

        /// <summary>
        /// Reads "remedy KIND", "revoke [SECONDS]" (default 10) and "apps NAME=URL ..." from standard
        /// input until it ends.
        /// </summary>
        private static void ReadCommands(GatewayStandIn gateway)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var seconds = 10;
                try
                {
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    if (words[0] == "remedy" && words.Length == 2)
                    {
                        var id = gateway.SendRemedy(words[1]);
                        Console.WriteLine($"Sent remedy {id} ({words[1]}) to {gateway.Connections} tunnel(s)");
                    }
                    else if (words[0] == "revoke" && (words.Length == 1 || (words.Length == 2 && int.TryParse(words[1], out seconds))))
                    {
                        gateway.SendRevocation(seconds);
                        Console.WriteLine($"Sent revokeToken {gateway.LastTokenId()} with {seconds} s left to {gateway.Connections} tunnel(s)");
                    }
                    else if (words[0] == "apps")
                    {
                        gateway.SendApps(words.Skip(1).ToArray());
                        Console.WriteLine($"Sent {words.Length - 1} app(s) to {gateway.Connections} tunnel(s)");
                    }
                    else
                    {
                        Console.WriteLine($"Commands: remedy {string.Join("|", RemedyMessages.Keys)}; revoke [SECONDS]; apps NAME=URL ...");
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        private static void Log(string message)
        {
            Console.WriteLine("[gateway] " + (message.Length > 300 ? message.Substring(0, 300) + "..." : message));
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var connection = new Connection { Client = client, Stream = new SslStream(client.GetStream(), false) };
            try
            {
                client.ReceiveTimeout = 10000;
                connection.Stream.AuthenticateAsServer(new SslServerAuthenticationOptions
                {
                    ServerCertificate = _serverCertificate,
                    ClientCertificateRequired = true,
                    RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => certificate != null && ChainsToCa(certificate)
                });
                client.ReceiveTimeout = 0;
            }
            catch (Exception e)
            {
                Log($"handshake failed: {e.Message}");
                Close(connection);
                return;
            }
            lock (_connections)
            {
                if (_disposed)
                {
                    Close(connection);
                    return;
                }
                _connections.Add(connection);
            }
            Log($"tunnel opened from {client.Client.RemoteEndPoint}");
            try
            {
                Write(connection, Ready, new byte[0], "-> READY");
                byte[] packet;
                while ((packet = Read(connection)) != null)
                {
                    Handle(connection, packet[1], packet.Skip(4).ToArray());
                }
            }
            finally
            {
                lock (_connections)
                {
                    _connections.Remove(connection);
                }
                Close(connection);
                Log("tunnel closed");
            }
        }

        private bool ChainsToCa(X509Certificate certificate)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(_ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(certificate as X509Certificate2 ?? X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
            }
        }

        private void Handle(Connection connection, byte subtype, byte[] body)
        {
            switch (subtype)
            {
                case Ping:
                    Log("<- PING");
                    Write(connection, Pong, body, "-> PONG");
                    break;
                case JsonRpc:
                    if (body.Length > 0)
                    {
                        HandleJson(connection, body[0], body.Skip(1).ToArray());
                    }
                    break;
                case Fragment:
                    if (body.Length < 6)
                    {
                        break;
                    }
                    // Fragment body: inner subtype, compression, big-endian count of bytes still to
                    // come, then data.
                    if (connection.Fragments == null)
                    {
                        connection.Fragments = new MemoryStream();
                        connection.FragmentSubtype = body[0];
                        connection.FragmentCompression = body[1];
                    }
                    connection.Fragments.Write(body, 6, body.Length - 6);
                    if (body[2] == 0 && body[3] == 0 && body[4] == 0 && body[5] == 0)
                    {
                        var whole = new byte[] { connection.FragmentCompression }.Concat(connection.Fragments.ToArray()).ToArray();
                        connection.Fragments = null;
                        Handle(connection, connection.FragmentSubtype, whole);
                    }
                    break;
                default:
                    Log($"<- control packet {subtype} ({body.Length} bytes)");
                    break;
            }
        }

        private void HandleJson(Connection connection, byte compression, byte[] data)
        {
            JObject message;
            try
            {
                if (compression == Zlib)
                {
                    using (var zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
                    using (var plain = new MemoryStream())
                    {
                        zlib.CopyTo(plain);
                        data = plain.ToArray();
                    }
                }
                else if (compression != Uncompressed)
                {
                    Log($"<- JSONRPC with unknown compression {compression}");
                    return;
                }
                // Incoming bytes are read as ASCII, so characters outside ASCII turn into '?'. A
                // batch array or unparsable text is only logged and gets no reply, whereas
                // JSON-RPC 2.0 answers with responses or a Parse error (-32700).
                message = JObject.Parse(Encoding.ASCII.GetString(data));
            }
            catch (Exception e) when (e is InvalidDataException || e is JsonException)
            {
                Log($"<- bad JSONRPC: {e.Message}");
                return;
            }
            Log("<- " + message.ToString(Formatting.None));

            var method = (string)message["method"];
            var id = message["id"];
            if (method == null || id == null)
            {
                return;
            }
            // The "jsonrpc" member is never checked, so requests that JSON-RPC 2.0 rejects as
            // Invalid Request are answered as usual. Params given by position as an array are
            // treated as empty.
            var response = new JObject { { "jsonrpc", "2.0" }, { "id", id } };
            var parameters = message["params"] as JObject ?? new JObject();
            var login = method == "login" || method == "update-tokens";
            if (login && parameters["claimsToken"] != null && parameters["claimsToken"].Type != JTokenType.Null)
            {
                response["result"] = true;
                // The claims token is only decoded: its signature is not verified, and a token
                // already past its "exp" still logs in, whereas JWT validation rejects a token
                // after its expiry time.
                var payload = Payload(parameters["claimsToken"].ToString());
                var expires = payload?["exp"];
                var expiring = expires != null && (expires.Type == JTokenType.Integer || expires.Type == JTokenType.Float);
                lock (_connections)
                {
                    _lastLogin = parameters;
                    if (method == "update-tokens")
                    {
                        _lastUpdate = parameters;
                    }
                    connection.TokenId = expiring ? payload["jti"]?.ToString() ?? "" : null;
                    connection.TokenExpires = expiring ? (long) (double) expires : 0;
                }
            }
            else
            {
                response["error"] = login
                    ? new JObject { { "code", -32002 }, { "message", "new claims token required" } }
                    : new JObject { { "code", -32601 }, { "message", "method not found" } };
                login = false;
            }
            Write(connection, JsonRpc, Body(Uncompressed, Encoding.ASCII.GetBytes(response.ToString(Formatting.None))), "-> " + response.ToString(Formatting.None));

            if (login && method == "login" && !connection.LoggedIn)
            {
                connection.LoggedIn = true;
                // More than the compression byte: there are routes to send.
                if (_routes.Length > 1)
                {
                    Write(connection, Routes, _routes, "-> ROUTES " + _routesText);
                }
            }
        }

        /// <summary>
        /// Sends every open tunnel the JSON-RPC request with the next id.
        /// </summary>
        private void SendRequest(string method, JObject parameters)
        {
            int id;
            lock (_connections)
            {
                id = ++_requestId;
            }
            Send(new JObject { { "jsonrpc", "2.0" }, { "id", id }, { "method", method }, { "params", parameters } });
        }

        /// <summary>
        /// The jti of the claims token of the last successful "login" or "update-tokens".
        /// </summary>
        private string LastTokenId()
        {
            var tokenId = Payload((string) LastLogin?["claimsToken"])?["jti"];
            if (tokenId == null || tokenId.Type == JTokenType.Null)
            {
                throw new InvalidOperationException("No claims token with a jti has logged in yet.");
            }
            return tokenId.ToString();
        }

        /// <summary>
        /// The payload of a token header.payload.signature in base64url, or null.
        /// </summary>
        private static JObject Payload(string token)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length < 2)
            {
                return null;
            }
            var base64 = parts[1].Replace('-', '+').Replace('_', '/');
            try
            {
                return JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')))) as JObject;
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Once a second: asks each tunnel whose claims token has at most 10 seconds left to
        /// revoke it, once per token.
        /// </summary>
        private void RevokeExpiringTokens(object state)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var due = new List<(Connection Connection, JObject Request)>();
            lock (_connections)
            {
                foreach (var connection in _connections)
                {
                    if (connection.TokenId != null && connection.TokenExpires - now <= 10 && connection.Revoked.Add(connection.TokenId))
                    {
                        due.Add((connection, new JObject
                        {
                            { "jsonrpc", "2.0" },
                            { "id", ++_requestId },
                            { "method", "revokeToken" },
                            { "params", new JObject { { "tokenId", connection.TokenId }, { "timeLeft", Math.Max(0, connection.TokenExpires - now) } } }
                        }));
                    }
                }
            }
            foreach (var (connection, request) in due)
            {
                Log($"claims token {request["params"]["tokenId"]} has {request["params"]["timeLeft"]} s left");
                Write(connection, JsonRpc, Body(Uncompressed, Encoding.ASCII.GetBytes(request.ToString(Formatting.None))), "-> " + request.ToString(Formatting.None));
            }
        }

        /// <summary>
        /// ROUTES body: 0 (uncompressed), then per route the family (4 or 6), the prefix length and
        /// the address bytes.
        /// </summary>
        private static byte[] RoutesBody(string[] routes)
        {
            var body = new List<byte> { Uncompressed };
            foreach (var route in routes)
            {
                var parts = route.Split('/');
                var address = IPAddress.Parse(parts[0]).GetAddressBytes();
                body.Add((byte)(address.Length == 4 ? 4 : 6));
                body.Add(byte.Parse(parts[1]));
                body.AddRange(address);
            }
            return body.ToArray();
        }

        private static byte[] Body(byte compression, byte[] data)
        {
            return new[] { compression }.Concat(data).ToArray();
        }

        private static byte[] Read(Connection connection)
        {
            try
            {
                var header = new byte[4];
                connection.Stream.ReadExactly(header, 0, 4);
                var packet = new byte[4 + header[2] * 256 + header[3]];
                Array.Copy(header, packet, 4);
                connection.Stream.ReadExactly(packet, 4, packet.Length - 4);
                return packet;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return null;
            }
        }

        private static void Write(Connection connection, byte subtype, byte[] body, string log)
        {
            var packet = new byte[4 + body.Length];
            packet[0] = Ctrl;
            packet[1] = subtype;
            packet[2] = (byte)(body.Length >> 8);
            packet[3] = (byte)body.Length;
            Array.Copy(body, 0, packet, 4, body.Length);
            lock (connection.WriteLock)
            {
                try
                {
                    connection.Stream.Write(packet, 0, packet.Length);
                    connection.Stream.Flush();
                    Log(log);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    Log($"send failed: {e.Message}");
                }
            }
        }

        private static void Close(Connection connection)
        {
            try
            {
                connection.Client.Client?.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
            connection.Stream.Dispose();
            connection.Client.Dispose();
        }
    }
}
