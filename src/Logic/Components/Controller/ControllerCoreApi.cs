/*
 * Holds one HttpClient to the controller and sends each controller call through Request and Send,
 * then reads the JSON answer into a token, provider list, OTP seed or text. Initialize or
 * ReinitializeFetcher must run first: they replace the client and prove it with an api/version
 * request, and without a client every call fails with an IOException. Only GetCaCertificate uses a
 * throwaway client that accepts any certificate, so the CA can be fetched before it is trusted.
 * The validation callback and Send share _certificateRejected, which turns a rejected handshake
 * into CertificateInvalidException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Http.Exceptions;
using Shared.Openssl.Exceptions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Talks HTTPS and JSON to the controller, trusting only the controller's CA certificate. Every
    /// request carries the highest API version the client speaks; a controller that cannot serve
    /// it answers 406. The paths are those of the table at the top of the stand-in controller.
    /// </summary>
    public class ControllerCoreApi : ICaCertificateFetcher, IVpnCertificateFetcher
    {
        /// <summary>
        /// The Api-Version sent by Initialize; ReinitializeFetcher can send any other value.
        /// </summary>
        private const int DefaultApiVersion = 4;
        private const string ApiVersionHeader = "Api-Version";

        /// <summary>
        /// In seconds. It becomes the HttpClient.Timeout of both clients, and running out of time
        /// surfaces as an IOException from Send.
        /// </summary>
        private readonly int _connectionTimeout;
        /// <summary>
        /// Null until a check request succeeds and again after CleanUp. IsInitialized and Request
        /// both test it.
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// Send resets it before each request and the validation callback sets it. This lets the
        /// catch filter in Send tell a rejected certificate from other failures.
        /// </summary>
        private bool _certificateRejected;

        public bool IsInitialized => _client != null;

        public ControllerCoreApi(int connectionTimeout)
        {
            _connectionTimeout = connectionTimeout;
        }

        public void CleanUp()
        {
            // Calling it again does nothing more. Later requests fail with an IOException until a
            // new initialization succeeds.
            _client?.Dispose();
            _client = null;
        }

        public void Initialize(ControllerUrl controllerUrl, string caCertificate)
        {
            ReinitializeFetcher(controllerUrl, DefaultApiVersion, caCertificate);
        }

        /// <summary>
        /// Connects anew, trusting only the given CA certificate, and checks the connection with
        /// one request. Stays uninitialized when that fails.
        /// </summary>
        public void ReinitializeFetcher(ControllerUrl controllerUrl, int apiVersion, string caCertificate)
        {
            // The old client goes first, so any failure below leaves the instance uninitialized.
            CleanUp();
            // Throws for text that holds no PEM certificate, before any new client exists.
            var ca = X509Certificate2.CreateFromPem(caCertificate);
            // Redirects are not followed, so a 3xx answer reaches Send and becomes an
            // HttpException that carries the Location header.
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = false,
                ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                {
                    // The verdict is both returned to the handshake and kept for Send.
                    _certificateRejected = !IsTrusted(ca, certificate, errors);
                    return !_certificateRejected;
                }
            };
            // Request paths are relative. With base path /ctl/, the path api/version resolves to
            // /ctl/api/version; with /ctl and no trailing slash, the last segment is replaced and
            // it resolves to /api/version.
            _client = new HttpClient(handler) { BaseAddress = controllerUrl.Url, Timeout = TimeSpan.FromSeconds(_connectionTimeout) };
            _client.DefaultRequestHeaders.Add(ApiVersionHeader, apiVersion.ToString());
            try
            {
                // The answer body is ignored. Any failure, whether a certificate, a status such as
                // 406 or a timeout, goes to the catch below.
                Request(HttpMethod.Get, "api/version");
            }
            catch (Exception)
            {
                // Drops the half-made client and rethrows the original exception unchanged.
                CleanUp();
                throw;
            }
        }

        /// <summary>
        /// Fetches the CA certificate without trusting the connection yet; the caller checks its
        /// fingerprint.
        /// </summary>
        public string GetCaCertificate(ControllerUrl controllerUrl)
        {
            // The callback accepts every certificate, so _certificateRejected stays false and
            // failures here surface as IOException. No Api-Version header is sent.
            using (var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true })
            using (var client = new HttpClient(handler) { BaseAddress = controllerUrl.Url, Timeout = TimeSpan.FromSeconds(_connectionTimeout) })
            {
                // Calls Send directly because _client may not exist yet. Client and handler are
                // both disposed after this single call.
                return Send(client, new HttpRequestMessage(HttpMethod.Get, "api/ca-certificate"));
            }
        }

        /// <summary>
        /// The CA certificate the controller will change to, PEM text. A controller with none
        /// answers 404 (HttpNotFoundException).
        /// </summary>
        public string GetNextCaCertificate(ClaimsToken token)
        {
            return Request(HttpMethod.Get, "api/next-ca-certificate", null, token);
        }

        /// <summary>
        /// Has the controller sign a VPN certificate for the public key (PEM); returns the
        /// certificate as PEM, or null when the answer holds none.
        /// </summary>
        public string SignVpnCertificate(ClaimsToken token, string rsaPublicKey)
        {
            // Sends the PEM text under publicKey, with the claims token as bearer.
            var answer = Request(HttpMethod.Post, "api/vpn-certificate", new { publicKey = rsaPublicKey }, token);
            return ReadText(answer, "certificate");
        }

        public List<IdentityProvider> GetProviderNames()
        {
            var providers = new List<IdentityProvider>();
            // Expects a JSON array whose entries carry type, name, displayName and id.
            foreach (var entry in Serializer.ToObject<JArray>(Request(HttpMethod.Get, "api/identity-providers")))
            {
                var provider = IdentityProvider.Create((string) entry["type"], (string) entry["name"], (string) entry["displayName"]);
                // Entries for which Create returns null are left out of the list.
                if (provider != null)
                {
                    provider.Id = (Guid) entry["id"];
                    providers.Add(provider);
                }
            }
            return providers;
        }

        public IdentityProvider GetIdentityProviderByName(string name)
        {
            // Every lookup fetches the whole list again, one request per call, and returns the
            // first match or null.
            return GetProviderNames().Find(provider => provider.DisplayName == name);
        }

        public IdentityProvider GetIdentityProviderById(Guid id)
        {
            return GetProviderNames().Find(provider => provider.Id == id);
        }

        /// <summary>
        /// Signs in with the provider; the current claims token, when there is one, goes along
        /// as bearer.
        /// </summary>
        public AuthenticationResponse GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken currentClaimsToken, string onBoardingCookie)
        {
            var body = SignInBody(provider, deviceInfo);
            // Added even when null, in which case a JSON null member is sent.
            body["onBoardingCookie"] = onBoardingCookie;
            var response = Read<AuthenticationResponse>(Request(HttpMethod.Post, "api/claims-token", body, currentClaimsToken));
            // An answer that parses but lacks a claims token is turned into a FormatException.
            if (response.ClaimsToken == null)
            {
                throw new FormatException("The controller's answer holds no claims token.");
            }
            return response;
        }

        public AuthorizationData Authorize(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken)
        {
            // Without an untrusted token, the member is sent as JSON null.
            var body = new { untrustedClaimsToken = untrustedClaimsToken?.Plain };
            return Read<AuthorizationData>(Request(HttpMethod.Post, "api/authorize", body, claimsToken));
        }

        /// <summary>
        /// The device scripts with these checksums, by checksum.
        /// </summary>
        public object DownloadScripts(ClaimsToken claimsToken, List<string> scriptsToDownload)
        {
            // Typed as object for callers, but the value is a dictionary from checksum to string.
            return Read<Dictionary<string, string>>(Request(HttpMethod.Post, "api/device-scripts", new { checksums = scriptsToDownload }, claimsToken));
        }

        public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password)
        {
            return ReadSeed(Request(HttpMethod.Post, "api/otp-seed", new JObject { { "providerId", providerId }, { "password", password } }, claimsToken));
        }

        public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo)
        {
            // No bearer token is sent; this call carries only the sign-in body.
            return ReadSeed(Request(HttpMethod.Post, "api/onboarding/otp-seed", SignInBody(provider, deviceInfo)));
        }

        public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info)
        {
            // A null RemedyProperties sends claimSuffix as null; the other members are copied as
            // they are.
            var body = new JObject
            {
                { "claimSuffix", info.RemedyProperties?.ClaimSuffix },
                { "otp", info.Otp },
                { "state", info.State },
                { "push", info.Push },
                { "fido2", info.FIDO2 }
            };
            return ReadClaimsToken(Request(HttpMethod.Post, "api/otp", body, claimsToken));
        }

        /// <summary>
        /// The remedy's answer is the password again, a SAML token or data signed with the
        /// user's certificate.
        /// </summary>
        public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info)
        {
            var body = new JObject { { "claimSuffix", info.RemedyProperties?.ClaimSuffix }, { "password", info.Password }, { "samlToken", info.SamlToken } };
            if (info.SignedData != null)
            {
                // Serialized and parsed again, so signedData nests as a JSON object instead of an
                // escaped string.
                body["signedData"] = JObject.Parse(Serializer.ToJson(info.SignedData));
            }
            return ReadClaimsToken(Request(HttpMethod.Post, "api/enter-password", body, claimsToken));
        }

        public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken)
        {
            return ReadClaimsToken(Request(HttpMethod.Post, "api/claims-token/refresh", null, claimsToken));
        }

        private static ClaimsToken ReadClaimsToken(string json)
        {
            // A missing or null member becomes a FormatException here; a non-text member already
            // fails inside ReadText.
            return new ClaimsToken(ReadText(json, "claimsToken") ?? throw new FormatException("The controller's answer holds no claims token."));
        }

        public AuthenticationResponse OnBoardWithOtp(IdentityProvider provider, DeviceInfo deviceInfo, string otp, string state, int timeout)
        {
            var body = SignInBody(provider, deviceInfo);
            body["otp"] = otp;
            body["state"] = state;
            body["timeout"] = timeout;
            // No bearer token: the OTP, its state and the timeout travel with the sign-in body.
            return Read<AuthenticationResponse>(Request(HttpMethod.Post, "api/onboarding/otp", body));
        }

        /// <summary>
        /// Who signs in: the credentials, the certificate's proof of possession (over the device
        /// id and the time), or the SAML token and where the identity provider sends the user
        /// back.
        /// </summary>
        private static JObject SignInBody(IdentityProvider provider, DeviceInfo deviceInfo)
        {
            // Sends the provider's Name, not its DisplayName, which only the local lookups use.
            var body = new JObject { { "provider", provider.Name }, { "deviceId", deviceInfo.DeviceId } };
            switch (provider)
            {
                case CredentialProvider credentialProvider:
                    body["username"] = credentialProvider.Credentials.Username;
                    body["password"] = credentialProvider.Credentials.Password;
                    break;
                // A certificate provider without a certificate falls through, as do other provider
                // types, leaving only provider and deviceId in the body.
                case CertificateProvider certificateProvider when certificateProvider.Certificate != null:
                    // Signs the device id, a bar and the UTC time in round-trip format, so each
                    // proof differs by its time.
                    body["signedData"] = JObject.Parse(Serializer.ToJson(SignedData.Create(certificateProvider.Certificate,
                        $"{deviceInfo.DeviceId}|{DateTime.UtcNow:o}")));
                    break;
                case SamlProvider samlProvider:
                    body["samlToken"] = samlProvider.Token;
                    body["callbackUrl"] = samlProvider.CallbackUrl;
                    break;
            }
            return body;
        }

        /// <summary>
        /// A seed of the kind the controller names: "push", "fido2", "radius", else a code from
        /// an authenticator app, with what it needs to enrol.
        /// </summary>
        private static IOtpSeed ReadSeed(string json)
        {
            var seed = Serializer.ToObject<JObject>(json);
            // A missing timeout counts as 0.
            var timeout = (int?) seed["timeout"] ?? 0;
            switch ((string) seed["type"])
            {
                case "push":
                    // sendPassword defaults to false when absent.
                    return new PushOtp { Timeout = timeout, SendPassword = (bool?) seed["sendPassword"] ?? false };
                case "fido2":
                    return new FIDO2Otp { Timeout = timeout, Challenge = (string) seed["challenge"] };
                case "radius":
                    // A RADIUS challenge carries state and message but no timeout.
                    return new RadiusChallenge { State = (string) seed["state"], Message = (string) seed["message"] };
                default:
                    // Any other type, including a missing one, is read as an authenticator seed.
                    return new AuthenticatorOtpSeed
                    {
                        Timeout = timeout,
                        Secret = (string) seed["secret"],
                        Barcode = (string) seed["barcode"],
                        OtpAuthUrl = (string) seed["otpAuthUrl"]
                    };
            }
        }

        private string Request(HttpMethod method, string path, object body = null, ClaimsToken claimsToken = null)
        {
            var request = new HttpRequestMessage(method, path);
            // Without a body, neither content nor a JSON content type is sent.
            if (body != null)
            {
                request.Content = new StringContent(Serializer.ToJson(body), Encoding.UTF8, "application/json");
            }
            if (claimsToken != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", claimsToken.Token);
            }
            // Fails before any network traffic when the instance is not initialized.
            return Send(_client ?? throw new IOException("Not connected to the controller."), request);
        }

        /// <summary>
        /// Returns the response body. An error status becomes the HttpException of its code, a
        /// rejected certificate a CertificateInvalidException, and a failed connection an
        /// IOException.
        /// </summary>
        private string Send(HttpClient client, HttpRequestMessage request)
        {
            HttpResponseMessage response;
            try
            {
                // Cleared first, so a verdict left over from an earlier handshake cannot be read.
                _certificateRejected = false;
                // A synchronous send: the calling thread waits for up to the timeout.
                response = client.Send(request);
            }
            catch (HttpRequestException e) when (_certificateRejected)
            {
                // Reached only when the validation callback refused the certificate; other
                // transport failures fall to the next catch.
                throw new CertificateInvalidException($"The certificate of {client.BaseAddress?.Host} is not signed by the trusted CA. {e.Message}");
            }
            catch (HttpRequestException e)
            {
                throw new IOException(e.Message, e);
            }
            catch (TaskCanceledException e)
            {
                // HttpClient reports its timeout as a TaskCanceledException.
                throw new IOException($"The controller {client.BaseAddress?.Host} did not answer in time.", e);
            }

            using (response)
            {
                // Read even for an error status, so the body can go into the exception.
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    // The Location header is passed along, which matters for redirects because
                    // they are not followed.
                    throw HttpException.FromStatusCode((int) response.StatusCode, body, response.Headers.Location?.ToString());
                }
                return body;
            }
        }

        private static T Read<T>(string json) where T : class
        {
            // When the serializer gives null, a FormatException names the expected type.
            return Serializer.ToObject<T>(json) ?? throw new FormatException($"The controller answered no {typeof(T).Name}.");
        }

        /// <summary>
        /// The text member of the JSON object; null when it is missing or null.
        /// </summary>
        private static string ReadText(string json, string name)
        {
            var value = Read<JObject>(json)[name];
            if (value == null || value.Type == JTokenType.Null)
            {
                return null;
            }
            // Any other type, such as a number, is refused rather than converted to text.
            if (value.Type != JTokenType.String)
            {
                throw new FormatException($"\"{name}\" in the controller's answer is not text.");
            }
            return (string) value;
        }

        private static bool IsTrusted(X509Certificate2 ca, X509Certificate2 certificate, SslPolicyErrors errors)
        {
            // A missing certificate or a host-name mismatch fails at once. The other
            // SslPolicyErrors are ignored because the chain is judged again below.
            if (certificate == null || (errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            {
                return false;
            }

            using (var chain = new X509Chain())
            {
                // Only the given CA counts as a root; the system's trusted roots play no part.
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                // True only when a chain from the certificate ends at that CA.
                return chain.Build(certificate);
            }
        }
    }
}
