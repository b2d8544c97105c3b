namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Signs in with a client certificate of the user.
    /// </summary>
    public class CertificateProvider : IdentityProvider
    {
        public CertificateProvider(string name, string displayName) : base(name, displayName)
        {
        }
    }
}
