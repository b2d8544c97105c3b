using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Shared.Client.DeviceClaims;
using Shared.Client.App;
using Shared.Client.App.Platform;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class ClientUpdateTests
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());

        /// <summary>
        /// An installer that leaves the file "installed" beside itself.
        /// </summary>
        private string Installer(string name)
        {
            Directory.CreateDirectory(_folder);
            var path = Path.Combine(_folder, name);
            // The marker file appears only if the script actually ran, and the first test checks
            // for it.
            File.WriteAllText(path, $"#!/bin/sh\necho done > '{Path.Combine(_folder, "installed")}'\n");
            return path;
        }

        private static string Url(string path, string checksum = null)
        {
            // Without a checksum the file's own digest is used, in the uppercase hex that
            // Convert.ToHexString writes, so the URL matches the file; a checksum that is passed
            // in goes into the URL unchanged.
            return new Uri(path).AbsoluteUri + "#sha256=" + (checksum ?? Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))));
        }

        [Fact]
        public void AnOfferedUpdateIsAskedForThenInstalledAndTheClientEnds()
        {
            var gatewayPort = RunningClient.FreePort();
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{gatewayPort}"))
            using (var gateway = new GatewayStandIn(gatewayPort, controller.Ca))
            using (var client = new RunningClient())
            {
                controller.OfferUpdate(Installer("client-update.sh"), RunningClient.FreePort());
                using (var ui = RemedyTests.SignedIn(client, controller, gateway))
                {
                    ui.WaitForModel(m => m["userActions"]?.Any(a => (string) a["type"] == "clientNewUpdate" && (string) a["updateState"] == "informed") == true);

                    ui.Call("respondClientUpdate", "new-client-update");
                    // Answering runs the installer, and the client process is expected to end.
                    Assert.True(client.WaitForExit());
                    Assert.True(File.Exists(Path.Combine(_folder, "installed")));
                }
            }
        }

        [Fact]
        public void AnUnverifiedPackageIsNotOfferedAFailedDownloadShowsItsErrorAndANewOfferReplacesThePrompt()
        {
            var settings = new SettingsManager(_folder);
            var actionCenter = new ActionCenter(new ShortcutHandler("true"), ClientType.Desktop) { AppSettings = new AppSettings(null) };
            var logic = new LinuxVersionUpdateLogic(settings, actionCenter);
            NewClientUpdateAction Prompt(Func<NewClientUpdateAction, bool> condition)
            {
                NewClientUpdateAction prompt = null;
                // Polls for up to 5 seconds and gives null if nothing matches by then;
                // SingleOrDefault throws if more than one pending update prompt matches.
                SpinWait.SpinUntil(() => (prompt = actionCenter.GetPendingConsumerActions().OfType<NewClientUpdateAction>().SingleOrDefault(condition)) != null, 5000);
                return prompt;
            }

            var installer = Installer("client-update.sh");
            logic.TriggerVersionUpdate(Url(installer, new string('0', 64)));
            // With this given digest the test expects no prompt within 5 seconds and no pending
            // update to be stored.
            Assert.Null(Prompt(prompt => true));
            Assert.False(settings.HasPendingVersionUpdate);

            logic.TriggerVersionUpdate(Url(Path.Combine(_folder, "missing.sh"), new string('0', 64)));
            // A file that does not exist is reported through the prompt's error message instead.
            Assert.Contains("could not be downloaded", Prompt(prompt => prompt.ErrorMessage?.Message.Length > 0)?.ErrorMessage.Message);

            logic.TriggerVersionUpdate(Url(installer));
            var first = Prompt(prompt => prompt.ErrorMessage == null);
            Assert.True(settings.HasPendingVersionUpdate);
            logic.TriggerVersionUpdate(Url(installer));
            // The condition would also match the earlier error prompt, so this passes only if each
            // offer replaced the prompt before it.
            Assert.NotNull(Prompt(prompt => prompt != first));
        }
    }
}
