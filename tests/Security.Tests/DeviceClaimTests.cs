/*
 * Tests device claims both end to end and in parts. A running client signs in through a controller
 * and a gateway, and the test checks the device claims the controller receives, including a
 * claim-file hash that must change after the file is rewritten and the client signs in again. The
 * on-demand provider is also queried directly, the untrusted claims handler is made to collect
 * claims again on its schedule, and the settings manager's parsing of a managed app configuration
 * is checked. The controller takes the gateway's address when it is built, and the gateway takes
 * the controller's CA, so the gateway port is picked before either exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Shared.Base.Types;
using Shared.Client.App.Platform;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Controller.Contracts;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class DeviceClaimTests
    {
        /// <summary>
        /// Gives the lower-case hex SHA-512 of the UTF-8 bytes. Convert.ToHexString gives upper
        /// case, so ToLowerInvariant is needed for the string comparison with claimFileSha512 to
        /// match.
        /// </summary>
        private static string Sha512(string text)
        {
            return Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        [Fact]
        public void SignInSendsSystemOnDemandScriptAndManagedClaimsAndASecondSignInSeesTheChangedFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var gatewayPort = RunningClient.FreePort();
            // The controller is pointed at a claim file in the temporary folder. The test expects
            // the client's claims to report whether that file exists and what its hash is.
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{gatewayPort}") { ClaimFile = Path.Combine(folder, "claim-file") })
            using (var gateway = new GatewayStandIn(gatewayPort, controller.Ca))
            {
                File.WriteAllText(controller.ClaimFile, "one");
                var managed = Path.Combine(folder, "managed.json");
                // ag_url is the controller URL and must not come back as a claim. department is an
                // ordinary key and must appear both in the controller's claims and in the
                // gateway's untrusted claims token.
                File.WriteAllText(managed, new JObject { { "ag_url", controller.ProfileLink("local") }, { "department", "finance" } }.ToString());
                using (var client = new RunningClient(Path.Combine(folder, "config"), "--managed-app-config", managed))
                using (var ui = client.Connect())
                {
                    // The managed configuration's controller URL is the profile.
                    ui.Call("ready", new { autoLogin = false });
                    ui.Call("verifyUserApproval");
                    ui.WaitForModel(m => (string) m["viewAction"]?["type"] == "credentialsLogin");
                    ui.Call("loginCredentials", "alice", "alice-password", false, false);
                    // The claims are read only after the gateway has seen a login, which is waited
                    // for for up to 15 seconds, so the sign-in has gone through both servers.
                    Assert.True(SpinWait.SpinUntil(() => gateway.LastLogin != null, 15000));

                    var claims = controller.DeviceClaims;
                    Assert.True((bool) claims["claimFileExists"]);
                    Assert.Equal(Sha512("one"), (string) claims["claimFileSha512"]);
                    Assert.Equal("Linux", (string) claims["kernel"]);
                    Assert.Equal("finance", (string) claims["department"]);
                    // ag_url is a reserved key, so it stays out of the claims even though the
                    // managed configuration sets it.
                    Assert.Null(claims["ag_url"]);
                    Assert.Equal("desktop", (string) claims["clientType"]);
                    Assert.NotNull(claims["os"]);
                    // The same department value must also appear inside the payload of the
                    // untrusted claims token that the gateway received at login.
                    Assert.Equal("finance", (string) RemedyTests.Payload((string) gateway.LastLogin["untrustedClaimsToken"])["department"]);

                    // The file content changes before the disconnect, so the next sign-in must
                    // report the hash of "two" and not the hash of "one".
                    File.WriteAllText(controller.ClaimFile, "two");
                    ui.Call("disconnect");
                    // The new login view comes a moment after the view says login.
                    Assert.True(SpinWait.SpinUntil(() => ui.Call("loginCredentials", "alice", "alice-password", false, false)["error"] == null, 15000));
                    // DeviceClaims can be null between sign-ins, hence the null-conditional. The
                    // wait ends only once the claims carry the new hash.
                    Assert.True(SpinWait.SpinUntil(() => (string) controller.DeviceClaims?["claimFileSha512"] == Sha512("two"), 15000));
                    ui.Call("quit");
                }
            }
        }

        [Fact]
        public void OnDemandClaimsAnswerWhatThisMachineKnowsAndNullOnErrors()
        {
            var provider = new OnDemandClaimProvider();
            // Builds a contract whose claim name equals the command and which has exactly one
            // parameter, so each assertion varies only the command, the parameter name and the
            // value.
            object Ask(string command, string parameter, string value)
            {
                return provider.GetOnDemandClaimValue(new OnDemandClaimContract
                {
                    Command = command, ClaimName = command, Parameters = new Dictionary<string, string> { { parameter, value } }
                });
            }

            var missing = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
            // For a missing path, fileExists answers false, not null. fileSize with a missing
            // path, fileSize with the wrong parameter name, and an unknown command all answer null
            // instead of throwing.
            Assert.Equal(false, Ask("fileExists", "path", missing));
            Assert.Null(Ask("fileSize", "path", missing));
            Assert.Null(Ask("fileSize", "name", missing));
            Assert.Null(Ask("noSuchCommand", "path", missing));
            // The test process's own name must be reported as running.
            Assert.Equal(true, Ask("processRunning", "name", Process.GetCurrentProcess().ProcessName));
            // On the machine running the test, the registry check and the check for a service
            // named sshd are expected to answer false.
            Assert.Equal(false, Ask("regExists", "path", @"HKLM\Software"));
            Assert.Equal(false, Ask("serviceRunning", "name", "sshd"));
        }

        [Fact]
        public void AnAddressChangeCollectsTheClaimsAgainAndTheReasonCarriesOver()
        {
            var folder = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
            // The folder is never created here. The handler is built from providers and settings
            // that all use it, and the client type is Desktop.
            var handler = new UntrustedClaimsHandler(new SystemInformationProvider(folder), new OnDemandClaimProvider(), new SettingsManager(folder), ClientType.Desktop);
            var file = Path.Combine(folder, "claim-file");
            var fileExists = new OnDemandClaimContract { Command = "fileExists", ClaimName = "present", Parameters = new Dictionary<string, string> { { "path", file } } };
            // Only one on-demand claim is requested and no scripts are given. The script runner
            // throws, so any call to it would end the test with an error.
            handler.RunDeviceClaimsUpdate(new List<OnDemandClaimContract> { fileExists }, new List<string>(), scripts => throw new InvalidOperationException());
            // The reason is added after the first collection. The last assertion checks that it is
            // still in the token after the scheduled collection replaces the claims.
            handler.AddReason("audit", "checking");
            // The claim file does not exist yet, so the first collection reports false.
            Assert.Equal(false, handler.UntrustedClaimsToken.Plain["present"]);

            var updated = new ManualResetEventSlim();
            // The handler is subscribed before the file is written and the schedule starts, so an
            // update that fires quickly cannot be missed.
            handler.OnUntrustedClaimsTokenUpdated += token => updated.Set();
            File.WriteAllText(file, "");
            // Creating the file and then starting the scheduled update must produce a new token
            // within 10 seconds, with present now true.
            handler.StartScheduledDeviceClaimUpdate();
            Assert.True(updated.Wait(10000));
            Assert.Equal(true, handler.UntrustedClaimsToken.Plain["present"]);
            Assert.Equal("checking", ((IDictionary<string, object>) handler.UntrustedClaimsToken.Plain["reason"])["audit"]);
        }

        [Fact]
        public void ManagedAppConfigurationKeepsReservedKeysOutAndTakesOnlyAUsableControllerUrl()
        {
            var settings = new SettingsManager(Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid()));
            // The valid ag_url becomes ControllerUrl. ag_url and ag_config are both kept out of
            // the claims, so team is the only entry left.
            settings.ProcessManagedAppConfig("{\"ag_url\": \"https://controller.example/\", \"ag_config\": \"x\", \"team\": \"blue\"}", false);
            Assert.Equal(new Uri("https://controller.example/"), settings.ControllerUrl);
            Assert.Equal(new Dictionary<string, object> { { "team", "blue" } }, settings.ManagedAppConfigDeviceClaims());

            // The same configuration again is not applied unless enforced.
            settings.ControllerUrl = null;
            settings.ProcessManagedAppConfig("{\"ag_url\": \"https://controller.example/\", \"ag_config\": \"x\", \"team\": \"blue\"}", false);
            Assert.Null(settings.ControllerUrl);
            settings.ProcessManagedAppConfig("{\"ag_url\": \"https://controller.example/\", \"ag_config\": \"x\", \"team\": \"blue\"}", true);
            Assert.NotNull(settings.ControllerUrl);

            // A value that is not a URL leaves the earlier ControllerUrl in place. The new team
            // value is not checked here.
            settings.ProcessManagedAppConfig("{\"ag_url\": \"not a url\", \"team\": \"red\"}", false);
            Assert.Equal(new Uri("https://controller.example/"), settings.ControllerUrl);
            // A stored configuration that is not JSON gives an empty claim dictionary rather than
            // an exception.
            settings.ManagedAppConfig = "not json";
            Assert.Empty(settings.ManagedAppConfigDeviceClaims());
        }
    }
}
