namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// The login view of a SAML identity provider: the user starts the sign-in in the browser,
    /// which comes back with the SAML token.
    /// </summary>
    public class SamlLoginAction : LoginAction
    {
        public string SamlToken { get; set; }
    }
}
