// Stand-in for the controller: a plain HTTPS server on loopback with its own CA, a few identity
// providers, and a profile link printed for each of them.
//
// HTTP paths (JSON unless said otherwise; every request may carry the header Api-Version):
// | GET  /api/ca-certificate     | the CA certificate, PEM text                              |
// | GET  /api/version            | {"apiVersion": 4}                                         |
// | GET  /api/identity-providers | [{"id", "name", "displayName", "type"}]                   |
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class ControllerStandIn : IDisposable
    {
        private static readonly JArray IdentityProviders = JArray.FromObject(new[]
        {
            new { id = "1b4e28ba-2fa1-11d2-883f-0016d3cca427", name = "local", displayName = "Local users", type = "credentials" },
            new { id = "2c5f39cb-3fb2-11d2-883f-0016d3cca427", name = "certificates", displayName = "User certificates", type = "certificate" },
            new { id = "3d604adc-40c3-11d2-883f-0016d3cca427", name = "saml", displayName = "Company SSO", type = "saml" }
        });

        private readonly WebApplication _app;

        public X509Certificate2 Ca { get; }
        public string CaPem { get; }
        public int Port { get; }
        public string Url => $"https://127.0.0.1:{Port}/";

        public ControllerStandIn(int port)
        {
            Port = port;
            Ca = CreateCa();
            CaPem = Ca.ExportCertificatePem();

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            var serverCertificate = CreateServerCertificate(Ca);
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(serverCertificate)));
            _app = builder.Build();
            _app.MapGet("/api/ca-certificate", () => CaPem);
            _app.MapGet("/api/version", () => Json(new JObject { { "apiVersion", 4 } }));
            _app.MapGet("/api/identity-providers", () => Json(IdentityProviders));
            _app.StartAsync().Wait();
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
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(config.ToString(Newtonsoft.Json.Formatting.None))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return $"{Url}?config={encoded}";
        }

        public IEnumerable<string> ProfileLinks()
        {
            return IdentityProviders.Select(provider => ProfileLink((string) provider["name"]));
        }

        public void Dispose()
        {
            _app.StopAsync().Wait();
        }

        public static void Run(int port)
        {
            using (var controller = new ControllerStandIn(port))
            {
                Console.WriteLine($"Stand-in controller at {controller.Url}");
                foreach (var link in controller.ProfileLinks())
                {
                    Console.WriteLine(link);
                }
                controller._app.WaitForShutdownAsync().Wait();
            }
        }

        private static IResult Json(JToken value)
        {
            return Results.Content(value.ToString(), "application/json");
        }

        private static X509Certificate2 CreateCa()
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Stand-in Controller CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
            }
        }

        /// <summary>
        /// A certificate signed by the CA for 127.0.0.1 and localhost, with its private key.
        /// </summary>
        public static X509Certificate2 CreateServerCertificate(X509Certificate2 ca)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                var serial = new byte[8];
                RandomNumberGenerator.Fill(serial);
                using (var certificate = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial).CopyWithPrivateKey(key))
                {
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
                }
            }
        }
    }
}
