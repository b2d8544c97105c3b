/*
 * Tests the headless service. One test starts the service assembly as a separate dotnet process,
 * configures it through a connection on its port, and tells which identity provider signed in from
 * the dn of the last claims token the gateway received. The other tests call the configure parser
 * and the service UI handler in process. The end-to-end case signs in with a user certificate,
 * switches to a password profile first with a wrong and then with the right password, stops the
 * service with SIGTERM, and expects a restarted service to sign in again by itself from the
 * configuration saved in the same folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Platform;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Profile;
using Shared.Service.Configurator;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class HeadlessServiceTests
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());

        private Process StartService(int port)
        {
            // ArgumentList passes each argument as its own item, so the folder path needs no
            // quoting. Every start uses the same folder, so a restart sees the saved
            // configuration.
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            foreach (var argument in new[] { typeof(ServiceApp).Assembly.Location, "--headless", "--config", _folder, "--port", port.ToString() })
            {
                start.ArgumentList.Add(argument);
            }
            return Process.Start(start);
        }

        private static void Stop(Process service)
        {
            // The service is sent SIGTERM and must exit within 20 seconds with code 0.
            Process.Start("kill", $"-TERM {service.Id}").WaitForExit();
            Assert.True(service.WaitForExit(20000));
            Assert.Equal(0, service.ExitCode);
        }

        [Fact]
        public void ConfiguredServiceSignsInByItselfAfterAWrongPasswordAndAgainAfterARestart()
        {
            var gatewayPort = RunningClient.FreePort();
            var port = RunningClient.FreePort();
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{gatewayPort}"))
            using (var gateway = new GatewayStandIn(gatewayPort, controller.Ca))
            {
                Directory.CreateDirectory(Path.Combine(_folder, "certificates"));
                // The user certificate is written into the certificates folder before the service
                // starts, under the name that configure later picks.
                File.WriteAllBytes(Path.Combine(_folder, "certificates", "alice.p12"), controller.IssueUserCertificate("alice"));
                using (var service = StartService(port))
                using (var configuration = RunningClient.Connect(port))
                {
                    // Configures with a profile link and a certificate name, with no username or
                    // password.
                    configuration.Call("configure", controller.ProfileLink("certificates"), null, null, "alice");
                    Assert.True(SpinWait.SpinUntil(() => SignedInWith(gateway, "certificates"), 30000));
                    // Another profile link signs out and makes that profile.
                    Assert.True((bool) configuration.Call("configure", controller.ProfileLink("local"), "alice", "wrong")["result"]);
                    // The configure call with a wrong password still returns true, and the failure
                    // comes back afterwards as a serviceMessage request.
                    configuration.WaitForRequest(request => (string) request["method"] == "serviceMessage");
                    configuration.Call("configure", controller.ProfileLink("local"), "alice", "alice-password");
                    Assert.True(SpinWait.SpinUntil(() => SignedInWith(gateway, "local"), 30000));
                    Stop(service);
                }

                // The restarted service must produce a new login object. The != compares
                // references, so an earlier login cannot satisfy the wait.
                var firstLogin = gateway.LastLogin;
                using (var service = StartService(port))
                {
                    Assert.True(SpinWait.SpinUntil(() => gateway.LastLogin != firstLogin && SignedInWith(gateway, "local"), 30000));
                    Stop(service);
                }
            }
        }

        private static bool SignedInWith(GatewayStandIn gateway, string identityProvider)
        {
            var login = gateway.LastLogin;
            // The claims token payload is decoded, and the sign-in counts only when its dn ends
            // with "OU=" followed by the identity provider name.
            return login != null && ((string) RemedyTests.Payload((string) login["claimsToken"])["dn"]).EndsWith("OU=" + identityProvider);
        }

        [Fact]
        public void ConfigurationNeedsAProfileLinkAndCredentialsOrACertificateAndIsTheApproval()
        {
            var settings = new SettingsManager(_folder, true);
            var configurator = new ConfiguratorManager(_folder, settings);
            var setup = new Setup(settings, new SecureStorage(_folder));
            var parser = new ConfigureParser(configurator, setup);
            const string link = "https://controller.example/?config=eyJpZGVudGl0eVByb3ZpZGVyTmFtZSI6ImxvY2FsIn0";

            // A link without a config query, an http link and a username without a password are
            // all refused. None of these failed calls may set the approval or the controller URL.
            Assert.Equal("The URL must be a profile link.", Assert.Throws<ArgumentException>(() => parser.configure("https://controller.example/", "alice", "secret", null)).Message);
            Assert.Contains("https://", Assert.Throws<ArgumentException>(() => parser.configure("http://controller.example/?config=x", "alice", "secret", null)).Message);
            Assert.Throws<ArgumentException>(() => parser.configure(link, "alice", null, null));
            Assert.False(setup.UserApproval);
            Assert.Null(settings.ControllerUrl);

            Assert.True(parser.configure(link, null, null, "alice"));
            Assert.Equal("alice", configurator.PreferredAuthenticationCertificateName);
            // Configuring with credentials after a certificate clears the certificate preference.
            // It stores a password that a new ConfiguratorManager on the same folder can read
            // back, saves the link as the controller URL and sets the approval.
            Assert.True(parser.configure(link, "alice", "secret", null));
            Assert.Equal("secret", new ConfiguratorManager(_folder, settings).GetCredentials().Password);
            Assert.Null(configurator.PreferredAuthenticationCertificateName);
            Assert.Equal(new Uri(link), settings.ControllerUrl);
            Assert.True(setup.UserApproval);
        }

        [Fact]
        public void AnOnBoardingPromptIsRefusedAndReported()
        {
            var settings = new SettingsManager(_folder, true);
            var actionCenter = new ActionCenter(new ShortcutHandler("true"), ClientType.Headless);
            var reports = new List<string>();
            using (var handler = new ServiceUiHandler(actionCenter, new ConfiguratorManager(_folder, settings), new NullPlatformTools()))
            {
                handler.OnReport += reports.Add;
                // A headless service cannot answer an on-boarding prompt, so the handler must
                // report a fixed text. The report may arrive on another thread, so the test waits
                // up to 5 seconds for it.
                actionCenter.RequestNewInput(new OnBoardingOtpAction());
                Assert.True(SpinWait.SpinUntil(() => reports.Count > 0, 5000));
                Assert.Equal("On-boarding with two-factor authentication is not supported", reports[0]);
            }
        }
    }
}
