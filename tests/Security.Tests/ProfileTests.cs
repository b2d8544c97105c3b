using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.Client.Resources;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Unlike RunningClient.AtLogin, waits for the setup view after ready and before
        /// verifyUserApproval, so each test starts from setup with autoLogin turned off.
        /// </summary>
        private static RunningClient.Ui ReadyForSetup(RunningClient client)
        {
            var ui = client.Connect();
            ui.Call("ready", new { autoLogin = false });
            ui.WaitForModel(m => (string) m["view"] == "setup");
            ui.Call("verifyUserApproval");
            return ui;
        }

        [Fact]
        public void ProfileLinksAddSwitchAndRemoveProfiles()
        {
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            using (var client = new RunningClient())
            using (var ui = ReadyForSetup(client))
            {
                Assert.True((bool) ui.Call("setMimeUrl", controller.ProfileLink("local"))["result"]);
                // Waits for viewAction to be an object, not only for the login view, because its
                // type is asserted next.
                var model = ui.WaitForModel(m => (string) m["view"] == "login" && m["viewAction"]?.Type == JTokenType.Object);
                Assert.Equal("credentialsLogin", (string) model["viewAction"]["type"]);
                var local = (string) Assert.Single(model["profiles"])["id"];

                // validateUrl reports a link already stored as known and any other as new, without
                // adding it.
                Assert.Equal("known", (string) ui.Call("validateUrl", controller.ProfileLink("local"))["result"]);
                Assert.Equal("new", (string) ui.Call("validateUrl", controller.ProfileLink("certificates"))["result"]);

                ui.Call("setMimeUrl", controller.ProfileLink("certificates"));
                model = ui.WaitForModel(m => m["profiles"]?.Count() == 2);
                // Adding a second profile selects it.
                Assert.NotEqual(local, (string) model["selectedProfile"]);

                Assert.Equal("success", (string) ui.Call("setProfile", local)["result"]);
                ui.WaitForModel(m => (string) m["selectedProfile"] == local);

                ui.Call("removeProfile", local);
                // Removing the selected profile selects the remaining one, whose certificates
                // provider brings the certificateLogin action.
                ui.WaitForModel(m => m["profiles"]?.Count() == 1 && (string) m["selectedProfile"] != local && (string) m["viewAction"]?["type"] == "certificateLogin");
                // model is still the snapshot taken after the second link was added, so its
                // selectedProfile is the certificates profile, the last one left.
                ui.Call("removeProfile", (string) model["selectedProfile"]);
                ui.WaitForModel(m => (string) m["view"] == "setup" && !m["profiles"].Any());
                ui.Call("quit");
            }
        }

        [Fact]
        public void UnusableLinksAreRefusedWithTheirText()
        {
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            using (var client = new RunningClient())
            using (var ui = ReadyForSetup(client))
            {
                var fingerprint = new string('0', 64);
                Assert.Equal(DisplayMessages.InvalidCertificateError, Error(ui.Call("setMimeUrl", controller.ProfileLink("local", fingerprint))));
                Assert.Equal(DisplayMessages.InvalidIdentityProvider, Error(ui.Call("setMimeUrl", controller.ProfileLink("nobody"))));
                Assert.Equal(DisplayMessages.NotAController, Error(ui.Call("setMimeUrl", controller.Url + "not-a-controller/")));
                Assert.Contains("https://", Error(ui.Call("setMimeUrl", "http://127.0.0.1/")));

                // Seeing the display name appear shows the client has handled the calls so far, so
                // the empty profile list means none of the refused links was stored.
                ui.Call("setDisplayName", "Ann");
                Assert.Empty(ui.WaitForModel(m => (string) m["displayName"] == "Ann")["profiles"]);
                ui.Call("quit");
            }
        }

        [Fact]
        public void AStoredProfileThatCannotBeReadIsLeftOut()
        {
            var folder = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var broken = new JObject { { "name", "Broken" }, { "controllerUrl", "no url" } };
            // The stored profile's value is itself a JSON string with an unusable controllerUrl,
            // written as secure.json into the config folder before the client starts from that
            // folder.
            File.WriteAllText(Path.Combine(folder, "secure.json"), new JObject { { "profiles", new JObject { { "broken", broken.ToString() } } } }.ToString());
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            using (var client = new RunningClient(folder))
            using (var ui = ReadyForSetup(client))
            {
                ui.Call("setMimeUrl", controller.ProfileLink("local"));
                var model = ui.WaitForModel(m => (string) m["view"] == "login");
                // Only the newly added profile is listed; the unreadable one is left out while the
                // client goes on to the login view.
                Assert.NotEqual("broken", (string) Assert.Single(model["profiles"])["id"]);
                ui.Call("quit");
            }
        }

        /// <summary>
        /// Reads error.message from a JSON-RPC response.
        /// </summary>
        private static string Error(JObject response)
        {
            return (string) response["error"]["message"];
        }
    }
}
