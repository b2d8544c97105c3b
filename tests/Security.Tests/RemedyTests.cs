using System;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientIdle;
using Shared.Client.Resources;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class RemedyTests
    {
        /// <summary>
        /// alice signed in through one gateway.
        /// </summary>
        internal static RunningClient.Ui SignedIn(RunningClient client, ControllerStandIn controller, GatewayStandIn gateway)
        {
            var ui = client.AtLogin(controller);
            ui.Call("loginCredentials", "alice", "alice-password", false, false);
            ui.WaitForModel(m => (string) m["view"] == "connected");
            Assert.True(SpinWait.SpinUntil(() => gateway.LastLogin != null, 10000));
            // Prompts come one after the other: the message of the day goes first.
            Prompt(ui, "message-of-the-day");
            ui.Call("respondMotd", "message-of-the-day");
            Gone(ui, "message-of-the-day");
            return ui;
        }

        /// <summary>
        /// Waits for a user action with the given id, and, when a condition is given, one for which
        /// it also holds, then returns that action from the model snapshot.
        /// </summary>
        private static JObject Prompt(RunningClient.Ui ui, string id, Func<JObject, bool> condition = null)
        {
            return (JObject) ui.WaitForModel(m => m["userActions"]?.Any(a => (string) a["id"] == id && (condition?.Invoke((JObject) a) ?? true)) == true)["userActions"]
                .First(a => (string) a["id"] == id);
        }

        /// <summary>
        /// Holds only once userActions exists in the model; while it is absent the wait goes on.
        /// </summary>
        private static void Gone(RunningClient.Ui ui, string id)
        {
            ui.WaitForModel(m => m["userActions"]?.All(a => (string) a["id"] != id) == true);
        }

        /// <summary>
        /// Decodes the middle, payload part of a JWT: base64url characters are mapped back to
        /// base64 and '=' padding is added up to a multiple of four. For example, a 10-character
        /// part gets (4 - 10 % 4) % 4 = 2 and a 12-character one gets 0.
        /// </summary>
        internal static JObject Payload(string token)
        {
            var part = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '='))));
        }

        private static bool Updated(GatewayStandIn gateway, Func<JObject, bool> condition)
        {
            return SpinWait.SpinUntil(() => gateway.LastUpdate != null && condition(gateway.LastUpdate), 15000);
        }

        [Fact]
        public void SecondFactorRemedyAsksAgainAfterAWrongCodeAndTheGatewayGetsTheNewClaimsToken()
        {
            var gatewayPort = RunningClient.FreePort();
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{gatewayPort}"))
            using (var gateway = new GatewayStandIn(gatewayPort, controller.Ca))
            using (var client = new RunningClient())
            using (var ui = SignedIn(client, controller, gateway))
            {
                // SendRemedy returns the id the prompt appears under.
                var id = gateway.SendRemedy("code");
                Assert.Equal("mfaCode", (string) Prompt(ui, id)["type"]);
                ui.Call("respondMfaCode", id, "000000");
                // A wrong code keeps the prompt and puts OtpInvalid first in its errorMessages.
                Prompt(ui, id, prompt => (string) prompt["errorMessages"].FirstOrDefault() == DisplayMessages.OtpInvalid);
                controller.FailNext("/api/otp", 401, message: null);
                ui.Call("respondMfaCode", id, ControllerStandIn.TestCode);
                Prompt(ui, id, prompt => prompt["extraErrorMessage"].Type == JTokenType.Null);

                ui.Call("respondMfaCode", id, ControllerStandIn.TestCode);
                Gone(ui, id);
                // Only after the code is accepted does the gateway receive a claims token whose
                // payload lists code among its remedies.
                Assert.True(Updated(gateway, update => Payload((string) update["claimsToken"])["remedies"]?.Any(r => (string) r == "code") == true));
                ui.Call("quit");
            }
        }

        [Fact]
        public void ReasonGoesIntoTheDeviceClaimsActivatedPromptGoesAndRevocationRenews()
        {
            var gatewayPort = RunningClient.FreePort();
            using (var controller = new ControllerStandIn(RunningClient.FreePort(), null, $"127.0.0.1:{gatewayPort}"))
            using (var gateway = new GatewayStandIn(gatewayPort, controller.Ca))
            using (var client = new RunningClient())
            using (var ui = SignedIn(client, controller, gateway))
            {
                // A repeated answer to the gone message of the day answers no later prompt.
                ui.Call("respondMotd", "message-of-the-day");
                var reason = gateway.SendRemedy("reason");
                Prompt(ui, reason);
                // The pause gives the repeated message-of-the-day answer time to act; the reason
                // prompt must still be there afterwards.
                Thread.Sleep(1000);
                Assert.Contains(ui.WaitForModel(m => true)["userActions"], prompt => (string) prompt["id"] == reason);
                ui.Call("respondReason", reason, "audit");
                Gone(ui, reason);
                // The reason ends up in the untrusted claims token's payload under reason.reason.
                Assert.True(Updated(gateway, update => (string) Payload((string) update["untrustedClaimsToken"])["reason"]?["reason"] == "audit"));

                var message = gateway.SendRemedy("message");
                Prompt(ui, message);
                ui.Call("deactivateUserAction", message);
                // Deactivating keeps the message prompt, back in waitingForInput; activating it
                // then removes it.
                Prompt(ui, message, prompt => prompt["state"].ToString() == "waitingForInput");
                ui.Call("activateUserAction", message);
                Gone(ui, message);

                var claimsToken = (string) gateway.LastLogin["claimsToken"];
                // A revocation with 30 must lead the client to send a claims token other than the
                // one it signed in with.
                gateway.SendRevocation(30);
                Assert.True(Updated(gateway, update => (string) update["claimsToken"] != claimsToken));
                ui.Call("quit");
            }
        }

        [Fact]
        public void IdleTimeoutTriggersOnceAfterTheLastActivity()
        {
            var triggers = 0;
            // With the second delegate giving time 100, processing 159 does not trigger, 160
            // triggers, and 400 adds no second trigger.
            var idle = new ClientIdleLogic(() => 1, () => new Time(100));
            idle.OnTrigger += () => triggers++;

            idle.Process(new Time(159));
            Assert.Equal(0, triggers);
            idle.Process(new Time(160));
            idle.Process(new Time(400));
            Assert.Equal(1, triggers);
        }
    }
}
