using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Signs in with a username and a password; RememberMe keeps them for the next sign-in.
    /// </summary>
    public class CredentialProvider : IdentityProvider, IRememberMe
    {
        public const string TypeName = "credentials";

        public Credentials Credentials { get; }
        public bool RememberMe { get; set; }
        public override string Type => TypeName;
        public override string AuthenticationFailureMessage => DisplayMessages.InvalidPassword;

        public CredentialProvider(string name, string displayName, bool rememberMe, Credentials credentials) : base(name, displayName)
        {
            RememberMe = rememberMe;
            Credentials = credentials;
        }

        /// <summary>
        /// Takes the credentials the user gave in a renewal.
        /// </summary>
        public override void CopySettings(IdentityProvider other)
        {
            var credentials = ((CredentialProvider) other).Credentials;
            Credentials.Username = credentials.Username;
            Credentials.Password = credentials.Password;
        }

        public override string CreateDistinguishedOnBoardingCookieKey()
        {
            return $"{Name}-{Credentials.Username}";
        }
    }
}
