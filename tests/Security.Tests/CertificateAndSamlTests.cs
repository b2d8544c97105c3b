using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.Resources;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class CertificateAndSamlTests
    {
        [Fact]
        public void CertificateSignInTakesThePickedCertificate()
        {
            var config = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(config, "certificates"));
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            {
                var p12 = controller.IssueUserCertificate("alice");
                File.WriteAllBytes(Path.Combine(config, "certificates", "alice.p12"), p12);
                // A file that cannot be read is left out.
                File.WriteAllText(Path.Combine(config, "certificates", "x.p12"), "not a certificate");
                // Loading the same bytes with no password gives the thumbprint that the client
                // should report as the certificate's id.
                var thumbprint = X509CertificateLoader.LoadPkcs12(p12, null).Thumbprint;
                using (var client = new RunningClient(config))
                using (var ui = client.AtLogin(controller, "certificates", "certificateLogin"))
                {
                    // There is exactly one entry, the readable file, and its id is the thumbprint.
                    Assert.Equal(thumbprint, (string) ui.WaitForModel(m => true)["viewAction"]["certificates"].Single()["id"]);
                    ui.Call("loginCertificate", "NO-SUCH-THUMBPRINT");
                    // An unknown thumbprint ends with CertificateFailed as the view action's first
                    // error message.
                    ui.WaitForModel(m => (string) m["viewAction"]?["errorMessages"]?.FirstOrDefault() == DisplayMessages.CertificateFailed);

                    ui.Call("loginCertificate", thumbprint);
                    ui.WaitForModel(m => (string) m["view"] == "connecting");
                    ui.Call("quit");
                }
            }
        }

        [Fact]
        public void SamlSignInGoesThroughTheBrowserWithoutAPassword()
        {
            var config = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
            Directory.CreateDirectory(config);
            var browser = typeof(ControllerStandIn).Assembly.Location;
            File.WriteAllText(Path.Combine(config, "settings.json"), $"{{\"urlOpener\": \"dotnet {browser} browser\"}}");
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            using (var client = new RunningClient(config))
            using (var ui = client.AtLogin(controller, "saml", "samlLogin"))
            {
                // loginSaml takes no arguments; reaching "connecting" shows that the round trip
                // through the opener finished.
                ui.Call("loginSaml");
                ui.WaitForModel(m => (string) m["view"] == "connecting");
                ui.Call("quit");
            }
        }
    }
}
