using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Signs in with a client certificate of the user.
    /// </summary>
    public class CertificateProvider : IdentityProvider
    {
        public const string TypeName = "certificate";

        public override string Type => TypeName;
        public override string AuthenticationFailureMessage => DisplayMessages.CertificateFailed;

        public CertificateProvider(string name, string displayName) : base(name, displayName)
        {
        }
    }
}
