/*
 * Login with a username and password, entered by the user or taken from the configuration
 * manager's stored credentials.
 */
using Shared.Client.App.Interfaces;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class CredentialsLoginAction : AuthenticationLoginAction
    {
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Stores all fields before SubmitWithLinks, which sets Processing and then submits, so
        /// handlers already see the values.
        /// </summary>
        public void Submit(string username, string password, bool rememberMe, bool gotoSetup = false, bool useStoredCredentials = false)
        {
            Username = username;
            Password = password;
            RememberMe = rememberMe;
            UseStoredCredentials = useStoredCredentials;
            SubmitWithLinks(gotoSetup);
        }

        public override void ServiceResponse(IConfiguratorManager configurationManager)
        {
            var credentials = configurationManager.GetCredentials();
            // Configured credentials are always submitted with RememberMe true and without going
            // to setup.
            Submit(credentials.Username, credentials.Password, true);
        }
    }
}
