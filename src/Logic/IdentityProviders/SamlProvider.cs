using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Signs in at an external identity provider in the browser, with SAML.
    /// </summary>
    public class SamlProvider : IdentityProvider
    {
        public const string TypeName = "saml";

        public override string Type => TypeName;
        public override bool RequireUiAction => true;
        public override string AuthenticationFailureMessage => DisplayMessages.SamlFailed;

        public SamlProvider(string name, string displayName) : base(name, displayName)
        {
        }
    }
}
