using Shared.Client.Logic.IdentityProviders.Interfaces;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Signs in with a username and a password.
    /// </summary>
    public class CredentialProvider : IdentityProvider, IRememberMe
    {
        public Credentials Credentials { get; }
        public bool RememberMe { get; set; }

        public CredentialProvider(string name, string displayName, bool rememberMe, Credentials credentials) : base(name, displayName)
        {
            RememberMe = rememberMe;
            Credentials = credentials;
        }
    }
}
