// Stand-in for the controller: a plain HTTPS server on loopback with its own CA, a few identity
// providers and users, one site per gateway address, and a profile link printed for each
// identity provider. It also plays the SAML identity provider.
//
// HTTP paths (JSON unless said otherwise; "bearer" = needs "Authorization: Bearer <claims token>"
// from this stand-in, else 401). A request whose header Api-Version is not a number or below 1
// is answered 406; a request without it is served.
// | GET  /api/ca-certificate        |        | the CA certificate, PEM text                          |
// | GET  /api/version               |        | {"apiVersion": 4}                                     |
// | GET  /api/identity-providers    |        | [{"id", "name", "displayName", "type"}]               |
// | POST /api/claims-token          |        | {"provider", "username", "password", "deviceId",      |
// |                                 |        |  "onBoardingCookie"} -> {"claimsToken",               |
// |                                 |        |  "passwordWarning"?, "onDemandClaims",                |
// |                                 |        |  "deviceScriptChecksums", ...};                       |
// |                                 |        |  401 {"message"} for a wrong user or password         |
// |                                 |        | "certificates": {"provider", "deviceId",              |
// |                                 |        |  "signedData": {"certificate": PEM, "data":           |
// |                                 |        |  "<deviceId>|...", "signature": base64 RSA-SHA256}}   |
// |                                 |        |  -> as above; 401 {"message"} when not accepted       |
// |                                 |        | "saml": {"provider", "deviceId", "samlToken",         |
// |                                 |        |  "callbackUrl"} -> as above for an unused SAML token; |
// |                                 |        |  else 303 {"message"} with Location:                  |
// |                                 |        |  <controller url>saml/login?callback=<callbackUrl>    |
// |                                 |        | Any, with a bearer: 401 {"message"} while renewals    |
// |                                 |        |  are rejected (RejectRenewals)                        |
// | POST /api/claims-token/refresh  | bearer | {"claimsToken"}: a new one for the same user          |
// | POST /api/authorize             | bearer | {"untrustedClaimsToken"} -> {"entitlementTokens",     |
// |                                 |        |  "siteEntitlements", "ringfenceRules",                |
// |                                 |        |  "messageOfTheDay", "tamperProofing",                 |
// |                                 |        |  "clientUpdateUrl" (ClientUpdateUrl)}                 |
// | POST /api/device-scripts        | bearer | {"checksums"} -> {checksum: script text} of those   |
// |                                 |        |  it has                                               |
// | POST /api/vpn-certificate       | bearer | {"publicKey": PEM} -> {"certificate": PEM}; 400 when  |
// |                                 |        |  the key cannot be read                               |
// | GET  /api/next-ca-certificate   | bearer | 404 {"message"}: the stand-in has no next CA          |
// | POST /api/onboarding/otp-seed   |        | {"provider", "username", "password", "deviceId"} ->   |
// |                                 |        |  {"type": "code"|"push"|"fido2"|"radius", "secret",   |
// |                                 |        |  "barcode", "otpAuthUrl", "challenge", "state",       |
// |                                 |        |  "message", "timeout", "sendPassword"}                |
// | POST /api/onboarding/otp        |        | the same and {"otp", "state"} -> as claims-token,     |
// |                                 |        |  with "onBoardingCookie"; 401 {"message"} when        |
// |                                 |        |  refused                                              |
// | POST /api/otp-seed              | bearer | {"providerId", "password"} -> a seed as from          |
// |                                 |        |  onboarding/otp-seed, of the kind of the provider in  |
// |                                 |        |  OtpProviders; 404 {"message"} for another provider   |
// | POST /api/otp                   | bearer | {"claimSuffix", "otp", "state", "push", "fido2"} ->   |
// |                                 |        |  {"claimsToken"} with "remedies": [claimSuffix];      |
// |                                 |        |  401 {"message"} when refused                         |
// | POST /api/enter-password        | bearer | {"claimSuffix", "password" | "samlToken" |            |
// |                                 |        |  "signedData"} -> {"claimsToken"} with "remedies":    |
// |                                 |        |  [claimSuffix]; 401 {"message"} when refused          |
// | GET  /saml/login?callback=URL   |        | the identity provider: signs alice in at once and     |
// |                                 |        |  answers 302 to URL with "token=<SAML token>" added   |
// |                                 |        |  to its query                                         |
//
// Users of the provider "local": alice / alice-password; bob / bob-password, whose sign-in takes
// 3 seconds and comes with a password warning. The provider "mfa" asks a device without its
// on-boarding cookie for a second factor (HTTP 412): carol enters the code 123456, dave's push is
// approved after 2 seconds, erin uses a FIDO2 key, frank answers a RADIUS challenge with 4321.
// Their passwords are <name>-password. The provider "certificates" takes any user certificate of
// the CA (alice.p12 is written to the data folder); the user is its CN. Tokens are
// header.payload.signature in base64url; nothing signs them. Claims tokens carry "exp" when
// TokenLifetime is set. Each site's entitlement "web" is an app at <controller url>apps/<letter>.
// Every sign-in asks for the on-demand claims "claimFileExists" and "claimFileSha512" of
// ClaimFile and lists one device script, which prints {"kernel": "<uname -s>"}; /api/authorize
// keeps the device claims it gets (DeviceClaims) and prints them. OfferUpdate serves an installer
// over plain HTTP on another port and names it, with its SHA-256, as the client update.
//
// Remedies: /api/otp takes push true as approved after 2 seconds; fido2 true with otp the FIDO2
// key's answer to the user's last "fido2" seed; a state with otp 4321 for the user's last
// "radius" seed (used up either way); else the code 123456. /api/enter-password takes the
// user's password, an unused SAML token of /saml/login, or signedData of a CA certificate over
// any non-empty data.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class ControllerStandIn : IDisposable
    {
        public const string TestCode = "123456";
        public const string RadiusAnswer = "4321";
        public const string DefaultDataFolder = "/tmp/security-standins";
        public static readonly string[] DefaultGatewayAddresses = { "127.0.0.1:4443", "127.0.0.1:4444" };

        /// <summary>
        /// The second-factor providers a remedy can name, by kind of seed.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> OtpProviders = new Dictionary<string, string>
        {
            { "code", "5f826bfe-62e5-11d2-883f-0016d3cca427" },
            { "push", "60937c0f-73f6-11d2-883f-0016d3cca427" },
            { "fido2", "71a48d10-8407-11d2-883f-0016d3cca427" },
            { "radius", "82b59e21-9518-11d2-883f-0016d3cca427" }
        };

        private const string LocalProvider = "local";
        private const string MfaProvider = "mfa";
        private const string CertificateProvider = "certificates";
        private const string SamlProvider = "saml";
        private const string WrongCredentials = "Wrong user name or password.";

        private static readonly JArray IdentityProviders = JArray.FromObject(new[]
        {
            new { id = "1b4e28ba-2fa1-11d2-883f-0016d3cca427", name = LocalProvider, displayName = "Local users", type = "credentials" },
            new { id = "2c5f39cb-3fb2-11d2-883f-0016d3cca427", name = CertificateProvider, displayName = "User certificates", type = "certificate" },
            new { id = "3d604adc-40c3-11d2-883f-0016d3cca427", name = SamlProvider, displayName = "Company SSO", type = "saml" },
            new { id = "4e715bed-51d4-11d2-883f-0016d3cca427", name = MfaProvider, displayName = "Users with a second factor", type = "credentials" }
        });

        private static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>
        {
            { "alice", "alice-password" },
            { "bob", "bob-password" },
            { "carol", "carol-password" },
            { "dave", "dave-password" },
            { "erin", "erin-password" },
            { "frank", "frank-password" }
        };

        private readonly WebApplication _app;
        private readonly string[] _gatewayAddresses;
        // The claims tokens handed out, with the user they were made for.
        private readonly ConcurrentDictionary<string, string> _claimsTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, int> _requests = new ConcurrentDictionary<string, int>();
        private readonly Dictionary<string, (int StatusCode, int Times, string Message)> _failures = new Dictionary<string, (int StatusCode, int Times, string Message)>();
        // The on-boarding cookies handed out, with their user; the FIDO2 challenge or RADIUS state
        // to answer, by user when on-boarding and by "kind:user" for remedies.
        private readonly ConcurrentDictionary<string, string> _cookies = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _pending = new ConcurrentDictionary<string, string>();
        // The SAML tokens handed out and not yet used, with their user.
        private readonly ConcurrentDictionary<string, string> _samlTokens = new ConcurrentDictionary<string, string>();
        private int _renewalsToReject;
        private JObject _deviceClaims;
        private HttpListener _updateListener;

        private const string DeviceScript = "#!/bin/sh\nprintf '{\"kernel\": \"%s\"}' \"$(uname -s)\"\n";
        private static readonly string DeviceScriptChecksum = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(DeviceScript))).ToLowerInvariant();

        public X509Certificate2 Ca { get; }
        public string CaPem { get; }
        public int Port { get; }
        public string Url => $"https://127.0.0.1:{Port}/";

        /// <summary>
        /// Seconds each new claims token lives ("exp" in its payload); 0 means no "exp".
        /// </summary>
        public int TokenLifetime { get; set; }

        /// <summary>
        /// The "inactivityTimeoutMinutes" of every sign-in answer.
        /// </summary>
        public int InactivityTimeoutMinutes { get; set; }

        /// <summary>
        /// The file whose existence and SHA-512 every sign-in asks for.
        /// </summary>
        public string ClaimFile { get; set; }

        /// <summary>
        /// The "clientUpdateUrl" of every authorisation; null offers none.
        /// </summary>
        public string ClientUpdateUrl { get; set; }

        /// <summary>
        /// The untrusted claims of the last /api/authorize, or null before one came.
        /// </summary>
        public JObject DeviceClaims
        {
            get
            {
                lock (_failures)
                {
                    return _deviceClaims;
                }
            }
        }

        /// <summary>
        /// Starts the controller on the loopback port. The CA is kept in dataFolder, so stand-ins
        /// started with the same folder share it; without a folder the CA lives in memory only.
        /// One site per gateway address ("host:port"); none given means the default two.
        /// </summary>
        public ControllerStandIn(int port, string dataFolder = null, params string[] gatewayAddresses)
        {
            Port = port;
            Ca = dataFolder == null ? StandInCa.Create() : StandInCa.LoadOrCreate(dataFolder);
            CaPem = Ca.ExportCertificatePem();
            _gatewayAddresses = gatewayAddresses == null || gatewayAddresses.Length == 0 ? DefaultGatewayAddresses : gatewayAddresses;
            ClaimFile = Path.Combine(dataFolder ?? DefaultDataFolder, "claim-file");

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            var serverCertificate = StandInCa.CreateServerCertificate(Ca);
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(serverCertificate)));
            _app = builder.Build();
            _app.Use(Screen);
            _app.MapGet("/api/ca-certificate", () => CaPem);
            _app.MapGet("/api/version", () => Json(new JObject { { "apiVersion", 4 } }));
            _app.MapGet("/api/identity-providers", () => Json(IdentityProviders));
            _app.MapPost("/api/claims-token", SignIn);
            _app.MapPost("/api/claims-token/refresh", (HttpRequest request) => WithUser(request, user => Json(new JObject { { "claimsToken", CreateClaimsToken(user) } })));
            _app.MapPost("/api/authorize", async (HttpRequest request) =>
            {
                var body = await ReadBody(request);
                return WithUser(request, user => Authorize(body));
            });
            _app.MapPost("/api/device-scripts", async (HttpRequest request) =>
            {
                var body = await ReadBody(request);
                return WithUser(request, user => Json(new JObject((body?["checksums"] ?? new JArray()).Where(checksum => (string) checksum == DeviceScriptChecksum)
                                                                      .Select(checksum => new JProperty(DeviceScriptChecksum, DeviceScript)))));
            });
            _app.MapPost("/api/vpn-certificate", async (HttpRequest request) =>
            {
                var body = await ReadBody(request);
                return WithUser(request, user => SignVpnCertificate(user, body));
            });
            _app.MapGet("/api/next-ca-certificate", (HttpRequest request) => WithUser(request, user => Message(404, "The stand-in has no next CA certificate.")));
            _app.MapPost("/api/onboarding/otp-seed", OtpSeed);
            _app.MapPost("/api/onboarding/otp", OnBoard);
            _app.MapPost("/api/otp-seed", RemedyOtpSeed);
            _app.MapPost("/api/otp", RemedyOtp);
            _app.MapPost("/api/enter-password", EnterPassword);
            _app.MapGet("/saml/login", SamlLogin);
            _app.StartAsync().Wait();
        }

        /// <summary>
        /// The next <paramref name="times"/> requests to the path (such as "/api/authorize")
        /// answer the status code with {"message": message}, or with no body when it is null.
        /// </summary>
        public void FailNext(string path, int statusCode, int times = 1, string message = "stand-in failure")
        {
            lock (_failures)
            {
                _failures[Normalize(path)] = (statusCode, times, message);
            }
        }

        /// <summary>
        /// The next <paramref name="times"/> POST /api/claims-token requests with a bearer
        /// answer 401 {"message": "Sign in again."}.
        /// </summary>
        public void RejectRenewals(int times)
        {
            lock (_failures)
            {
                _renewalsToReject = times;
            }
        }

        /// <summary>
        /// A PKCS#12 without password holding a client certificate "CN=user" of the CA and its key.
        /// </summary>
        public byte[] IssueUserCertificate(string user)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest($"CN={user}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, false));
                using (var certificate = StandInCa.Sign(request, Ca))
                using (var withKey = certificate.CopyWithPrivateKey(key))
                {
                    return withKey.Export(X509ContentType.Pkcs12);
                }
            }
        }

        /// <summary>
        /// How many requests came to the path, failed ones included.
        /// </summary>
        public int Requests(string path)
        {
            return _requests.TryGetValue(Normalize(path), out var count) ? count : 0;
        }

        /// <summary>
        /// A profile link for the identity provider, as an administrator would hand it out.
        /// </summary>
        public string ProfileLink(string identityProviderName, string fingerprint = null)
        {
            var config = new JObject
            {
                { "caFingerprint", fingerprint ?? Ca.GetCertHashString(HashAlgorithmName.SHA256) },
                { "identityProviderName", identityProviderName },
                { "profileName", $"Stand-in {identityProviderName}" }
            };
            return $"{Url}?config={Base64Url(config.ToString(Formatting.None))}";
        }

        public IEnumerable<string> ProfileLinks()
        {
            return IdentityProviders.Select(provider => ProfileLink((string) provider["name"]));
        }

        /// <summary>
        /// Serves the installer file at http://127.0.0.1:httpPort/NAME (404 while it is missing) and
        /// offers it as the client update, its SHA-256 in the URL's fragment.
        /// </summary>
        public void OfferUpdate(string installerPath, int httpPort)
        {
            var name = Path.GetFileName(installerPath);
            _updateListener = new HttpListener();
            _updateListener.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
            _updateListener.Start();
            var checksum = File.Exists(installerPath) ? Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(installerPath))) : "";
            ClientUpdateUrl = $"http://127.0.0.1:{httpPort}/{name}#sha256={checksum}";
            Task.Run(() =>
            {
                while (_updateListener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _updateListener.GetContext();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                    {
                        return;
                    }
                    using (var response = context.Response)
                    {
                        if (context.Request.Url?.AbsolutePath != "/" + name || !File.Exists(installerPath))
                        {
                            response.StatusCode = 404;
                            continue;
                        }
                        var bytes = File.ReadAllBytes(installerPath);
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                }
            });
        }

        public void Dispose()
        {
            _updateListener?.Close();
            _app.StopAsync().Wait();
        }

        public static void Run(int port, string dataFolder, string[] gatewayAddresses, int tokenLifetime = 0, int rejectRenewals = 0, int inactivityTimeoutMinutes = 0,
                               string updateInstaller = null)
        {
            using (var controller = new ControllerStandIn(port, dataFolder, gatewayAddresses))
            {
                controller.TokenLifetime = tokenLifetime;
                controller.InactivityTimeoutMinutes = inactivityTimeoutMinutes;
                controller.RejectRenewals(rejectRenewals);
                Console.WriteLine($"Stand-in controller at {controller.Url} (CA in {dataFolder}, gateways {string.Join(", ", controller._gatewayAddresses)})");
                var certificatePath = Path.Combine(dataFolder, "alice.p12");
                File.WriteAllBytes(certificatePath, controller.IssueUserCertificate("alice"));
                Console.WriteLine($"User certificate of alice: {certificatePath}");
                Console.WriteLine($"Sign-ins ask whether this file exists and for its SHA-512: {controller.ClaimFile}");
                if (updateInstaller != null)
                {
                    controller.OfferUpdate(updateInstaller, port + 1);
                    Console.WriteLine($"Client update: {controller.ClientUpdateUrl}");
                }
                foreach (var link in controller.ProfileLinks())
                {
                    Console.WriteLine(link);
                }
                controller._app.WaitForShutdownAsync().Wait();
            }
        }

        /// <summary>
        /// Counts the request, then answers a failure asked for by FailNext or a refused API
        /// version before the path's own handler.
        /// </summary>
        private async Task Screen(HttpContext context, Func<Task> next)
        {
            var path = Normalize(context.Request.Path);
            _requests.AddOrUpdate(path, 1, (key, count) => count + 1);

            (int StatusCode, int Times, string Message)? failure = null;
            lock (_failures)
            {
                if (_failures.TryGetValue(path, out var entry) && entry.Times > 0)
                {
                    failure = entry;
                    _failures[path] = (entry.StatusCode, entry.Times - 1, entry.Message);
                }
            }
            if (failure != null)
            {
                var (statusCode, _, message) = failure.Value;
                await (message == null ? Results.StatusCode(statusCode) : Message(statusCode, message)).ExecuteAsync(context);
                return;
            }

            var version = context.Request.Headers["Api-Version"];
            if (version.Count > 0 && (!int.TryParse(version.ToString(), out var number) || number < 1))
            {
                await Message(406, $"API version {version} is not served.").ExecuteAsync(context);
                return;
            }

            await next();
        }

        private async Task<IResult> SignIn(HttpRequest request)
        {
            var body = await ReadBody(request);
            if (request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && TakeRenewalRejection())
            {
                return Message(401, "Sign in again.");
            }
            switch ((string) body?["provider"])
            {
                case CertificateProvider:
                    return CertificateSignIn(body);
                case SamlProvider:
                    return SamlSignIn(request, body);
            }

            var user = (string) body?["username"];
            if (!PasswordMatches(body))
            {
                return Message(401, WrongCredentials);
            }
            if ((string) body["provider"] == MfaProvider &&
                !(_cookies.TryGetValue((string) body["onBoardingCookie"] ?? "", out var cookieUser) && cookieUser == user))
            {
                return Json(new JObject { { "otpRequired", true }, { "otpMessage", "Confirm this device with your second factor." } }, 412);
            }

            var response = Authenticated(body, user);
            if (user == "bob")
            {
                await Task.Delay(TimeSpan.FromSeconds(3));
                response["passwordWarning"] = new JObject
                {
                    { "message", "Your password expires soon." },
                    { "expires", DateTime.UtcNow.AddDays(5).ToString("yyyy-MM-ddTHH:mm:ssZ") }
                };
            }
            return Json(response);
        }

        private bool PasswordMatches(JObject body)
        {
            var provider = (string) body?["provider"];
            var user = (string) body?["username"];
            return (provider == LocalProvider || provider == MfaProvider) && user != null &&
                   Passwords.TryGetValue(user, out var password) && password == (string) body["password"];
        }

        private bool TakeRenewalRejection()
        {
            lock (_failures)
            {
                if (_renewalsToReject <= 0)
                {
                    return false;
                }
                _renewalsToReject--;
                return true;
            }
        }

        /// <summary>
        /// Signs in the CN of a certificate of the CA that signed "data", which starts with
        /// "deviceId|".
        /// </summary>
        private IResult CertificateSignIn(JObject body)
        {
            var deviceId = (string) body["deviceId"];
            var user = Signer(body["signedData"] as JObject,
                              data => !string.IsNullOrEmpty(deviceId) && data.StartsWith(deviceId + "|", StringComparison.Ordinal));
            return user != null ? Json(Authenticated(body, user)) : Message(401, "The certificate is not accepted.");
        }

        /// <summary>
        /// The CN of the certificate of signedData when it chains to the CA, the data is accepted
        /// and the signature over it is the certificate key's; else null.
        /// </summary>
        private string Signer(JObject signedData, Func<string, bool> dataAccepted)
        {
            try
            {
                using (var certificate = X509Certificate2.CreateFromPem((string) signedData?["certificate"]))
                using (var key = certificate.GetRSAPublicKey())
                {
                    var data = (string) signedData["data"];
                    var signature = Convert.FromBase64String((string) signedData["signature"]);
                    if (data != null && dataAccepted(data) && key != null && ChainsToCa(certificate) &&
                        key.VerifyData(Encoding.UTF8.GetBytes(data), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        return certificate.GetNameInfo(X509NameType.SimpleName, false);
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is CryptographicException || e is FormatException)
            {
            }
            return null;
        }

        private bool ChainsToCa(X509Certificate2 certificate)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(Ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(certificate);
            }
        }

        /// <summary>
        /// Signs in the user of an unused SAML token, using it up; else sends the client to the
        /// identity provider.
        /// </summary>
        private IResult SamlSignIn(HttpRequest request, JObject body)
        {
            if (_samlTokens.TryRemove((string) body["samlToken"] ?? "", out var user))
            {
                return Json(Authenticated(body, user));
            }
            request.HttpContext.Response.Headers.Location = $"{Url}saml/login?callback={Uri.EscapeDataString((string) body["callbackUrl"] ?? "")}";
            return Message(303, "Sign in at the identity provider.");
        }

        /// <summary>
        /// The identity provider: signs alice in without asking and sends the browser back to the
        /// callback with a new SAML token.
        /// </summary>
        private IResult SamlLogin(HttpRequest request)
        {
            var callback = request.Query["callback"].ToString();
            if (callback.Length == 0)
            {
                return Message(400, "The callback is missing.");
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            _samlTokens[token] = "alice";
            return Results.Redirect(callback + (callback.Contains('?') ? "&" : "?") + "token=" + token);
        }

        private JObject Authenticated(JObject body, string user)
        {
            return new JObject
            {
                { "claimsToken", CreateClaimsToken($"CN={body["deviceId"]},CN={user},OU={body["provider"]}") },
                {
                    "onDemandClaims", new JArray
                    {
                        new JObject { { "command", "fileExists" }, { "parameters", new JObject { { "path", ClaimFile } } }, { "claimName", "claimFileExists" } },
                        new JObject { { "command", "fileSha512" }, { "parameters", new JObject { { "path", ClaimFile } } }, { "claimName", "claimFileSha512" } }
                    }
                },
                { "deviceScriptChecksums", new JArray(DeviceScriptChecksum) },
                { "dnsServers", new JArray() },
                { "dnsSearchDomains", new JArray() },
                { "blockLocalDnsRequests", false },
                { "fipsEnabled", false },
                { "inactivityTimeoutMinutes", InactivityTimeoutMinutes }
            };
        }

        /// <summary>
        /// The second factor each user of the provider "mfa" on-boards with.
        /// </summary>
        private async Task<IResult> OtpSeed(HttpRequest request)
        {
            var body = await ReadBody(request);
            if (!PasswordMatches(body))
            {
                return Message(401, WrongCredentials);
            }

            var user = (string) body["username"];
            return Json(Seed(OnBoardingKind(user), user));
        }

        /// <summary>
        /// A new seed of the kind; the FIDO2 challenge or RADIUS state is remembered under the key.
        /// </summary>
        private JObject Seed(string kind, string pendingKey)
        {
            switch (kind)
            {
                case "push":
                    return new JObject { { "type", "push" }, { "timeout", 30 }, { "sendPassword", false } };
                case "fido2":
                    return new JObject { { "type", "fido2" }, { "challenge", _pending[pendingKey] = Guid.NewGuid().ToString() }, { "timeout", 60 } };
                case "radius":
                    return new JObject { { "type", "radius" }, { "state", _pending[pendingKey] = Guid.NewGuid().ToString() }, { "message", $"Enter the code sent to your phone ({RadiusAnswer})." } };
                default:
                    const string url = "otpauth://totp/Stand-in?secret=JBSWY3DPEHPK3PXP";
                    return new JObject { { "type", "code" }, { "secret", "JBSWY3DPEHPK3PXP" }, { "otpAuthUrl", url }, { "barcode", Base64Url(url) }, { "timeout", 60 } };
            }
        }

        /// <summary>
        /// Whether the answer "otp" (and "state") in the body is right for a seed of the kind
        /// remembered under the key; a push is approved after 2 seconds.
        /// </summary>
        private async Task<bool> OtpAccepted(string kind, string pendingKey, JObject body)
        {
            var otp = (string) body["otp"];
            switch (kind)
            {
                case "push":
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    return true;
                case "fido2":
                    return _pending.TryRemove(pendingKey, out var challenge) && otp == Fido2Assertion(challenge);
                case "radius":
                    return _pending.TryRemove(pendingKey, out var state) && state == (string) body["state"] && otp == RadiusAnswer;
                default:
                    return otp == TestCode;
            }
        }

        private static string OnBoardingKind(string user)
        {
            switch (user)
            {
                case "dave":
                    return "push";
                case "erin":
                    return "fido2";
                case "frank":
                    return "radius";
                default:
                    return "code";
            }
        }

        private async Task<IResult> OnBoard(HttpRequest request)
        {
            var body = await ReadBody(request);
            if (!PasswordMatches(body))
            {
                return Message(401, WrongCredentials);
            }

            var user = (string) body["username"];
            var kind = OnBoardingKind(user);
            if (!await OtpAccepted(kind, user, body))
            {
                return Message(401, kind == "radius" ? "RADIUS access rejected." : "Wrong code.");
            }

            var cookie = Guid.NewGuid().ToString();
            _cookies[cookie] = user;
            var response = Authenticated(body, user);
            response["onBoardingCookie"] = cookie;
            return Json(response);
        }

        /// <summary>
        /// A remedy's second factor: a seed of the kind of the provider.
        /// </summary>
        private async Task<IResult> RemedyOtpSeed(HttpRequest request)
        {
            var body = await ReadBody(request) ?? new JObject();
            var dn = BearerDn(request);
            if (dn == null)
            {
                return NoBearer();
            }
            var providerId = (string) body["providerId"];
            var kind = OtpProviders.FirstOrDefault(provider => string.Equals(provider.Value, providerId, StringComparison.OrdinalIgnoreCase)).Key;
            return kind == null ? Message(404, $"There is no second-factor provider {providerId}.") : Json(Seed(kind, $"{kind}:{User(dn)}"));
        }

        /// <summary>
        /// A remedy's second factor: push, FIDO2 or RADIUS as the body says, else a code.
        /// </summary>
        private async Task<IResult> RemedyOtp(HttpRequest request)
        {
            var body = await ReadBody(request) ?? new JObject();
            var dn = BearerDn(request);
            if (dn == null)
            {
                return NoBearer();
            }
            var kind = Flag(body, "push") ? "push" : Flag(body, "fido2") ? "fido2" : !string.IsNullOrEmpty((string) body["state"]) ? "radius" : "code";
            if (!await OtpAccepted(kind, $"{kind}:{User(dn)}", body))
            {
                return Message(401, kind == "radius" ? "RADIUS access rejected." : "Wrong code.");
            }
            return RemedyClaimsToken(dn, body);
        }

        /// <summary>
        /// A remedy that asks for the password again: the user's password, an unused SAML token
        /// (used up) or signed data of a certificate of the CA.
        /// </summary>
        private async Task<IResult> EnterPassword(HttpRequest request)
        {
            var body = await ReadBody(request) ?? new JObject();
            var dn = BearerDn(request);
            if (dn == null)
            {
                return NoBearer();
            }
            var password = (string) body["password"];
            var samlToken = (string) body["samlToken"];
            var accepted = (password != null && Passwords.TryGetValue(User(dn), out var userPassword) && password == userPassword) ||
                           (!string.IsNullOrEmpty(samlToken) && _samlTokens.TryRemove(samlToken, out _)) ||
                           (body["signedData"] is JObject signedData && Signer(signedData, data => data.Length > 0) != null);
            return accepted ? RemedyClaimsToken(dn, body) : Message(401, "Wrong password.");
        }

        private IResult RemedyClaimsToken(string dn, JObject body)
        {
            var remedies = new JArray { body["claimSuffix"] ?? JValue.CreateNull() };
            return Json(new JObject { { "claimsToken", CreateClaimsToken(dn, remedies) } });
        }

        private static bool Flag(JObject body, string name)
        {
            return body[name]?.Type == JTokenType.Boolean && (bool) body[name];
        }

        /// <summary>
        /// What the FIDO2 key stand-in answers to a challenge.
        /// </summary>
        private static string Fido2Assertion(string challenge)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("stand-in-authenticator:" + challenge)));
        }

        /// <summary>
        /// Calls the handler with the distinguished name of the bearer's claims token, or answers
        /// 401 when there is no token of this stand-in.
        /// </summary>
        private IResult WithUser(HttpRequest request, Func<string, IResult> handler)
        {
            var dn = BearerDn(request);
            return dn == null ? NoBearer() : handler(dn);
        }

        /// <summary>
        /// The distinguished name of the bearer's claims token, or null when there is no token of
        /// this stand-in.
        /// </summary>
        private string BearerDn(HttpRequest request)
        {
            var authorization = request.Headers.Authorization.ToString();
            const string scheme = "Bearer ";
            return authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) &&
                   _claimsTokens.TryGetValue(authorization.Substring(scheme.Length).Trim(), out var dn) ? dn : null;
        }

        private static IResult NoBearer()
        {
            return Message(401, "A claims token of this controller is needed.");
        }

        private IResult Authorize(JObject body)
        {
            lock (_failures)
            {
                _deviceClaims = body?["untrustedClaimsToken"] as JObject;
            }
            Console.WriteLine($"Device claims: {_deviceClaims?.ToString(Formatting.None)}");
            var tokens = new JArray();
            var entitlements = new JArray();
            for (var index = 0; index < _gatewayAddresses.Length; index++)
            {
                var letter = (char) ('a' + index % 26);
                var name = $"Site {char.ToUpper(letter)}";
                var address = _gatewayAddresses[index];
                // Site A, C, ... route a network of their own; site B, D, ... route by entitlement.
                var entitlementBasedRouting = index % 2 == 1;
                var siteEntitlements = new JObject
                {
                    { "name", name },
                    { "entitlements", new JArray { new JObject { { "name", "web" }, { "url", $"{Url}apps/{letter}" } } } }
                };
                var site = new JObject
                {
                    { "id", $"site-{letter}" },
                    { "name", name },
                    { "shortName", letter.ToString() },
                    { "routes", entitlementBasedRouting ? new JArray() : new JArray($"10.{98 + index}.0.0/16") },
                    { "excludedRoutes", new JArray() },
                    {
                        "gateways", new JArray
                        {
                            new JObject
                            {
                                { "name", $"gw-{letter}" },
                                { "vpndUrl", address },
                                { "vpnProtocol", "tls" },
                                { "weight", 100 },
                                { "controlChannelUrl", $"https://{address}/" }
                            }
                        }
                    },
                    { "entitlementBasedRouting", entitlementBasedRouting },
                    { "apiVersion", 1 }
                };
                tokens.Add(Token(new JObject
                {
                    { "jti", Guid.NewGuid().ToString() },
                    { "allocatedIpv4", $"10.200.0.{index + 1}" },
                    { "site", site },
                    { "siteEntitlements", siteEntitlements }
                }));
                entitlements.Add(siteEntitlements.DeepClone());
            }

            return Json(new JObject
            {
                { "entitlementTokens", tokens },
                { "siteEntitlements", entitlements },
                { "ringfenceRules", new JArray() },
                { "messageOfTheDay", "Welcome to the stand-in controller." },
                { "tamperProofing", false },
                { "clientUpdateUrl", ClientUpdateUrl }
            });
        }

        private IResult SignVpnCertificate(string dn, JObject body)
        {
            using (var key = RSA.Create())
            {
                try
                {
                    key.ImportFromPem((string) body?["publicKey"]);
                }
                catch (Exception e) when (e is ArgumentException || e is CryptographicException)
                {
                    return Message(400, $"The public key cannot be read. {e.Message}");
                }

                var request = new CertificateRequest($"CN={User(dn)}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, false));
                using (var certificate = StandInCa.Sign(request, Ca))
                {
                    return Json(new JObject { { "certificate", certificate.ExportCertificatePem() } });
                }
            }
        }

        private string CreateClaimsToken(string dn, JArray remedies = null)
        {
            var payload = new JObject { { "jti", Guid.NewGuid().ToString() }, { "dn", dn } };
            if (remedies != null)
            {
                payload["remedies"] = remedies;
            }
            if (TokenLifetime > 0)
            {
                payload["exp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + TokenLifetime;
            }
            var token = Token(payload);
            _claimsTokens[token] = dn;
            return token;
        }

        /// <summary>
        /// The user of a distinguished name CN=device,CN=user,OU=provider.
        /// </summary>
        private static string User(string dn)
        {
            var parts = dn.Split(',');
            return parts.Length > 1 && parts[1].StartsWith("CN=") ? parts[1].Substring(3) : dn;
        }

        private static string Token(JObject payload)
        {
            return Base64Url(new JObject { { "alg", "none" }, { "typ", "JWT" } }.ToString(Formatting.None)) + "." +
                   Base64Url(payload.ToString(Formatting.None)) + "." + Base64Url("stand-in");
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static async Task<JObject> ReadBody(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
            {
                try
                {
                    return JToken.Parse(await reader.ReadToEndAsync()) as JObject;
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }

        private static string Normalize(string path)
        {
            return "/" + (path ?? "").Trim('/');
        }

        private static IResult Message(int statusCode, string message)
        {
            return Results.Content(new JObject { { "message", message } }.ToString(), "application/json", Encoding.UTF8, statusCode);
        }

        private static IResult Json(JToken value, int statusCode = 200)
        {
            return Results.Content(value.ToString(), "application/json", Encoding.UTF8, statusCode);
        }
    }
}
