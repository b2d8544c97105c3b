using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInConnectsTheSiteAndDisconnectKeepsTheRememberedPassword()
        {
            var gatewayPort = RunningClient.FreePort();
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{gatewayPort}"))
            using (var gateway = new GatewayStandIn(gatewayPort, controller.Ca))
            using (var client = new RunningClient())
            using (var ui = client.AtLogin(controller))
            {
                ui.Call("loginCredentials", "alice", "wrong", false, false);
                // A wrong password keeps the login view and adds error messages to its viewAction.
                ui.WaitForModel(m => m["viewAction"]?["errorMessages"]?.Any() == true);

                // The third argument is true here, unlike in the wrong attempt; after the
                // disconnect below, the login view offers useStoredCredentials.
                ui.Call("loginCredentials", "alice", "alice-password", true, false);
                var sites = ui.WaitForModel(m => m["sites"]?.FirstOrDefault()?["connected"]?.Value<bool>() == true)["sites"];
                Assert.Equal("Site A", (string) Assert.Single(sites)["name"]);
                ui.WaitForModel(m => (string) m["view"] == "connected");
                var motd = ui.WaitForModel(m => m["userActions"]?.Any() == true)["userActions"][0];
                Assert.Equal("messageOfTheDay", (string) motd["type"]);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => gateway.LastLogin?["claimsToken"] != null, 5000));

                ui.Call("respondMotd", (string) motd["id"]);
                // Holds only when userActions is present and empty.
                ui.WaitForModel(m => m["userActions"]?.Any() == false);
                ui.Call("disconnect");
                var signedOut = ui.WaitForModel(m => (string) m["view"] == "login" && m["viewAction"]?["useStoredCredentials"]?.Value<bool>() == true);
                Assert.False((bool) signedOut["sessionDetails"]["connected"]);
                // After disconnecting, the session is no longer connected and has no IPv4 address.
                Assert.Null((string) signedOut["sessionDetails"]["ip4"]);
                ui.Call("quit");
            }
        }

        [Fact]
        public void StatusIsPartialWhileOneGatewayIsDownAndConnectedOnceItIsUp()
        {
            var ports = new[] { RunningClient.FreePort(), RunningClient.FreePort() };
            var config = Path.Combine(Path.GetTempPath(), "security-test-" + System.Guid.NewGuid());
            Directory.CreateDirectory(config);
            // A connectingStatusTimeout of 1 in settings.json lets the client settle on
            // partiallyConnected soon while the second gateway has no listener.
            File.WriteAllText(Path.Combine(config, "settings.json"), "{\"connectingStatusTimeout\": 1}");
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{ports[0]}", $"127.0.0.1:{ports[1]}"))
            using (new GatewayStandIn(ports[0], controller.Ca))
            using (var client = new RunningClient(config))
            using (var ui = client.AtLogin(controller))
            {
                ui.Call("loginCredentials", "alice", "alice-password", false, false);
                ui.WaitForModel(m => (string) m["view"] == "partiallyConnected");

                using (new GatewayStandIn(ports[1], controller.Ca))
                {
                    ui.WaitForModel(m => (string) m["view"] == "connected");
                    ui.Call("logout");
                    ui.WaitForModel(m => (string) m["view"] == "login");
                    ui.Call("quit");
                    // quit must end Program.Main within the default 20 seconds.
                    Assert.True(client.WaitForExit());
                }
            }
        }
    }
}
