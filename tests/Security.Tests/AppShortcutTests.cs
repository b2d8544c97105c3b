using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class AppShortcutTests
    {
        /// <summary>
        /// A client that opens URLs with the browser stand-in.
        /// </summary>
        private static RunningClient WithBrowser()
        {
            var config = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "settings.json"), $"{{\"urlOpener\": \"dotnet {typeof(BrowserStandIn).Assembly.Location} browser\"}}");
            return new RunningClient(config);
        }

        [Fact]
        public void GatewayAppsBecomeShortcutsThatLaunchAndAnEarlyAppUrlLaunchesAfterSignIn()
        {
            // The gateway port is picked first because the controller is built with the gateway's
            // address before the gateway itself exists.
            var gatewayPort = RunningClient.FreePort();
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{gatewayPort}"))
            using (var gateway = new GatewayStandIn(gatewayPort, controller.Ca))
            using (var client = WithBrowser())
            using (var ui = client.AtLogin(controller))
            {
                var early = controller.Url + "apps/early";
                // Even before sign-in, the client classes a URL under the controller's apps path
                // as an app.
                Assert.Equal("app", (string) ui.Call("validateUrl", early)["result"]);
                ui.Call("setMimeUrl", early);
                ui.Call("loginCredentials", "alice", "alice-password", false, false);
                // The URL handed over before sign-in must be opened exactly once after it, and the
                // gateway must also have seen the login; up to 15 seconds are allowed.
                Assert.True(SpinWait.SpinUntil(() => controller.Requests("apps/early") == 1 && gateway.LastLogin != null, 15000));

                // The site's entitlement is an app too.
                gateway.SendApps($"wiki={controller.Url}apps/wiki", "desktop=rdp://desktop.example/");
                var shortcuts = ui.WaitForModel(m => m["appShortcuts"]?.Count() == 3)["appShortcuts"];
                // Three shortcuts: "web" first, then the two apps in the order they were sent.
                Assert.Equal(new[] { "web", "wiki", "desktop" }, shortcuts.Select(s => (string) s["name"]));
                ui.Call("appTriggered", "wiki");
                // There is no wait here: the count is read as soon as Call returns.
                Assert.Equal(1, controller.Requests("apps/wiki"));

                ui.Call("logout");
                // Logout returns to the login view and empties the shortcut list.
                ui.WaitForModel(m => (string) m["view"] == "login" && !m["appShortcuts"].Any());
                ui.Call("quit");
            }
        }

        [Fact]
        public void AnAppThatCannotBeOpenedAsksTheUserUntilAnswered()
        {
            var gatewayPort = RunningClient.FreePort();
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{gatewayPort}"))
            using (var gateway = new GatewayStandIn(gatewayPort, controller.Ca))
            using (var client = WithBrowser())
            using (var ui = RemedyTests.SignedIn(client, controller, gateway))
            {
                gateway.SendApps("desktop=rdp://desktop.example/");
                ui.WaitForModel(m => m["appShortcuts"]?.Count() == 2);
                ui.Call("appTriggered", "desktop");
                // Opening the rdp app yields a prompt with the id "unsupported-shortcut" whose
                // message names the app.
                var prompt = ui.WaitForModel(m => m["userActions"]?.Any(a => (string) a["id"] == "unsupported-shortcut") == true)["userActions"].First();
                Assert.Contains("desktop", (string) prompt["message"]);

                ui.Call("respondUnsupportedShortcut", "unsupported-shortcut");
                // Answering with the prompt's id removes it, which leaves no pending actions.
                ui.WaitForModel(m => !m["userActions"].Any());
                ui.Call("quit");
            }
        }

        [Fact]
        public void ParsingKeepsAppsWithAnIdAndAnAbsoluteUrlOncePerId()
        {
            var apps = ClientAppParser.Parse(new AppsContract
            {
                Apps = new List<AppShortcut>
                {
                    new AppShortcut { Id = "wiki", Name = "Wiki", Url = "https://wiki.example/" },
                    new AppShortcut { Id = "wiki", Name = "Wiki again", Url = "https://wiki2.example/" },
                    new AppShortcut { Id = "", Name = "No id", Url = "https://none.example/" },
                    new AppShortcut { Id = "relative", Name = "Relative", Url = "/relative" },
                    null,
                    new AppShortcut { Id = "desktop", Name = "Desktop", Url = "rdp://desktop.example/" }
                }
            });

            // Kept are the first "wiki" and "desktop"; dropped are the second "wiki", the empty
            // id, the relative URL and the null entry, while an rdp URL counts as absolute. A
            // contract whose Apps list is never set parses to an empty result.
            Assert.Equal(new[] { "Wiki", "Desktop" }, apps.Select(app => app.Name));
            Assert.Empty(ClientAppParser.Parse(new AppsContract()));
        }
    }
}
