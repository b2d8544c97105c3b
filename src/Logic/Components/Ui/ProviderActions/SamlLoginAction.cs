namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// The login view of a SAML identity provider: the user starts the sign-in in the browser.
    /// </summary>
    public class SamlLoginAction : LoginAction
    {
    }
}
