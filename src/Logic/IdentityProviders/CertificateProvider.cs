using System.Security.Cryptography.X509Certificates;
using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Signs in with a client certificate of the user, which the user picks at each sign-in and
    /// renewal.
    /// </summary>
    public class CertificateProvider : IdentityProvider
    {
        public const string TypeName = "certificate";

        public override string Type => TypeName;
        public override bool RequireUiAction => true;
        public override string AuthenticationFailureMessage => DisplayMessages.CertificateFailed;

        /// <summary>
        /// The picked certificate, with its private key.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        public CertificateProvider(string name, string displayName) : base(name, displayName)
        {
        }

        public override void CopySettings(IdentityProvider other)
        {
            Certificate = ((CertificateProvider) other).Certificate;
        }
    }
}
