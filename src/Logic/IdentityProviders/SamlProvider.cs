using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Signs in at an external identity provider in the browser, with SAML: the controller sends
    /// the user there (Location), and the identity provider sends the user back to the client's
    /// CallbackUrl with a SAML token, which the next sign-in hands to the controller once.
    /// </summary>
    public class SamlProvider : IdentityProvider
    {
        public const string TypeName = "saml";

        public override string Type => TypeName;
        public override bool RequireUiAction => true;
        public override string AuthenticationFailureMessage => DisplayMessages.SamlFailed;

        public string Token { get; set; }
        public string Location { get; private set; }
        public string CallbackUrl { get; set; }

        public SamlProvider(string name, string displayName) : base(name, displayName)
        {
        }

        public override void DiscardToken()
        {
            Token = null;
        }

        public override void CopySettings(IdentityProvider other)
        {
            Token = ((SamlProvider) other).Token;
        }

        public override void SeeOther(string location)
        {
            Location = location;
        }
    }
}
