/*
 * Runs a client against the controller's mfa profile and drives on-boarding through the UI model:
 * a wrong one-time code, a RADIUS challenge, cancelling while waiting for a push, and an
 * on-boarding cookie saved under an older key. Connecting and AskedFor are the predicates passed
 * to WaitForModel. Every test ends with quit so the client exits.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace Security.Tests
{
    public class OnBoardingTests
    {
        private static bool Connecting(JObject model)
        {
            return (string) model["view"] == "connecting";
        }

        private static bool AskedFor(JObject model, string error)
        {
            // The cast yields null when errorMessages is absent or empty, so AskedFor with null
            // matches a prompt without errors, and AskedFor with a text matches a prompt whose
            // first error is that text.
            return (string) model["viewAction"]?["type"] == "onBoardingOtp" && (string) model["viewAction"]["errorMessages"]?.First == error;
        }

        [Fact]
        public void WrongCodeIsShownTheRightOneSignsInAndTheDeviceIsNotAskedAgain()
        {
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            using (var client = new RunningClient())
            using (var ui = client.AtLogin(controller, "mfa"))
            {
                ui.Call("loginCredentials", "carol", "carol-password", false, false);
                // The first on-boarding prompt must carry a secret.
                Assert.NotNull(ui.WaitForModel(m => AskedFor(m, null))["viewAction"]["secret"]);
                ui.Call("loginMfaCode", "000000");
                // A wrong code brings the same prompt back with the OtpInvalid text as its first
                // error.
                ui.WaitForModel(m => AskedFor(m, Shared.Client.Resources.DisplayMessages.OtpInvalid));
                ui.Call("loginMfaCode", ControllerStandIn.TestCode);
                ui.WaitForModel(Connecting);

                ui.Call("logout");
                ui.WaitForModel(m => (string) m["view"] == "login" && (string) m["viewAction"]?["type"] == "credentialsLogin");
                // After logging out, the same credentials go straight to connecting with no
                // prompt, so the on-boarded device is not asked again.
                ui.Call("loginCredentials", "carol", "carol-password", false, false);
                ui.WaitForModel(Connecting);
                ui.Call("quit");
            }
        }

        [Fact]
        public void FailedRadiusChallengeStartsOver()
        {
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            using (var client = new RunningClient())
            using (var ui = client.AtLogin(controller, "mfa"))
            {
                ui.Call("loginCredentials", "frank", "frank-password", false, false);
                ui.WaitForModel(m => AskedFor(m, null));
                ui.Call("loginMfaCode", "1111");
                // A rejected first answer must show the RADIUS rejection together with a challenge
                // message that contains the expected answer, and sending that answer signs in.
                ui.WaitForModel(m => AskedFor(m, "RADIUS access rejected.") && ((string) m["viewAction"]["message"]).Contains(ControllerStandIn.RadiusAnswer));
                ui.Call("loginMfaCode", ControllerStandIn.RadiusAnswer);
                ui.WaitForModel(Connecting);
                ui.Call("quit");
            }
        }

        [Fact]
        public void CancelWhileWaitingForPushGoesBackToTheLoginView()
        {
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            using (var client = new RunningClient())
            using (var ui = client.AtLogin(controller, "mfa"))
            {
                ui.Call("loginCredentials", "dave", "dave-password", false, false);
                // The test waits for a prompt that offers push before asking for push and then
                // cancelling.
                ui.WaitForModel(m => AskedFor(m, null) && (bool) m["viewAction"]["push"]);
                ui.Call("loginMfaPush");
                ui.Call("cancelLogin");
                ui.WaitForModel(m => (string) m["viewAction"]?["type"] == "credentialsLogin");
                // After three seconds, the latest model must still show the login view, so the
                // cancelled push did not move the client on.
                System.Threading.Thread.Sleep(3000);
                Assert.Equal("login", (string) ui.WaitForModel(m => true)["view"]);
                ui.Call("quit");
            }
        }

        [Fact]
        public void CookieStoredUnderTheOldKeyIsFoundAndMovedToTheNewOne()
        {
            using (var controller = new ControllerStandIn(RunningClient.FreePort()))
            using (var client = new RunningClient())
            {
                using (var ui = client.AtLogin(controller, "mfa"))
                {
                    ui.Call("loginCredentials", "carol", "carol-password", false, false);
                    ui.WaitForModel(m => AskedFor(m, null));
                    ui.Call("loginMfaCode", ControllerStandIn.TestCode);
                    ui.WaitForModel(Connecting);
                    ui.Call("quit");
                }
                // The client must have exited before its stored files are read and edited.
                Assert.True(client.WaitForExit());

                // The old key is the new one without the device id at its end.
                var secure = Path.Combine(client.ConfigFolder, "secure.json");
                var deviceId = File.ReadAllText(Path.Combine(client.ConfigFolder, "device-id")).Trim();
                var stored = JObject.Parse(File.ReadAllText(secure));
                // Single throws unless exactly one cookie is stored.
                var cookie = ((JObject) stored["onBoardingCookies"]).Properties().Single();
                Assert.EndsWith("-" + deviceId, cookie.Name);
                // Cuts the dash and the device id off the key. For example, key "k-abc" with id
                // "abc" keeps 5 - 3 - 1 = 1 character, giving "k".
                cookie.Replace(new JProperty(cookie.Name.Substring(0, cookie.Name.Length - deviceId.Length - 1), cookie.Value));
                File.WriteAllText(secure, stored.ToString());

                // The client restarts with the edited file. Signing in must go straight to
                // connecting, and afterwards the file must again hold a key that ends with the
                // device id.
                client.Start();
                using (var ui = client.Connect())
                {
                    ui.Call("ready", new { autoLogin = false });
                    ui.WaitForModel(m => (string) m["viewAction"]?["type"] == "credentialsLogin");
                    ui.Call("loginCredentials", "carol", "carol-password", false, false);
                    ui.WaitForModel(Connecting);
                    Assert.Contains(((JObject) JObject.Parse(File.ReadAllText(secure))["onBoardingCookies"]).Properties(), p => p.Name.EndsWith("-" + deviceId));
                    ui.Call("quit");
                }
            }
        }
    }
}
