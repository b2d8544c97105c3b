using System.Threading;
using Shared.Client.Resources;
using Xunit;

namespace Security.Tests
{
    public class UiServiceTests
    {
        [Fact]
        public void UiSeesTheModelChangesSettingsAndQuitsAndTheSettingsStay()
        {
            var client = new RunningClient();
            using (var ui = client.Connect())
            {
                Assert.True((bool) ui.Call("ready", new { autoLogin = false })["result"]);
                var model = ui.WaitForModel(m => m["view"] != null);
                Assert.Equal("setup", (string) model["view"]);
                Assert.Empty(model["profiles"]);
                Assert.False((bool) model["autoStart"]);

                ui.Call("setDisplayName", "  Ann   Lee ");
                ui.WaitForModel(m => (string) m["displayName"] == "Ann Lee");
                Assert.True((bool) ui.Call("setAutoStart", true)["result"]);
                ui.WaitForModel(m => m["autoStart"] != null && (bool) m["autoStart"]);

                ui.Call("quit");
                Assert.True(client.WaitForExit());
            }

            client.Start();
            using (var ui = client.Connect())
            {
                ui.Call("ready", new { autoLogin = false });
                var model = ui.WaitForModel(m => m["view"] != null);
                Assert.Equal("Ann Lee", (string) model["displayName"]);
                Assert.True((bool) model["autoStart"]);
                ui.Call("quit");
            }
            Assert.True(client.WaitForExit());
        }

        [Fact]
        public void SecondConnectionGetsTheModelButMayNotQuit()
        {
            var client = new RunningClient();
            using (var main = client.Connect())
            using (var second = client.Connect())
            {
                main.Call("ready", new { autoLogin = false });
                main.WaitForModel(m => m["view"] != null);
                second.Call("ready", new { autoLogin = false });
                second.WaitForModel(m => m["view"] != null);

                Assert.NotNull(second.Call("quit")["error"]);
                Assert.False(client.WaitForExit(500));

                main.Call("quit");
                Assert.True(client.WaitForExit());
            }
        }

        [Fact]
        public void ConnectionLostBeforeReadyLeavesTheMainSlotFree()
        {
            var client = new RunningClient();
            using (var gone = client.Connect())
            {
                Assert.NotNull(gone.Call("quit")["error"]);
            }
            // The client notices the lost connection in its own time; then a new one is main.
            for (var attempt = 0; ; attempt++)
            {
                using (var ui = client.Connect())
                {
                    ui.Call("ready", new { autoLogin = false });
                    if (ui.Call("quit")["error"] == null)
                    {
                        break;
                    }
                }
                Assert.True(attempt < 20);
                Thread.Sleep(500);
            }
            Assert.True(client.WaitForExit());
        }

        [Fact]
        public void BadDisplayNameAndUnknownMethodAreErrors()
        {
            var client = new RunningClient();
            using (var ui = client.Connect())
            {
                ui.Call("ready", new { autoLogin = false });
                ui.WaitForModel(m => m["view"] != null);

                var badName = ui.Call("setDisplayName", "Ann<b>");
                Assert.Equal(DisplayMessages.DisplayNameNoSpecialChar, (string) badName["error"]["message"]);
                Assert.Equal(-32601, (int) ui.Call("noSuchMethod")["error"]["code"]);

                ui.Call("quit");
                Assert.True(client.WaitForExit());
            }
        }
    }
}
