using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.App.Interfaces {
    /// <summary>
    /// The configuration that answers the login prompts of a service without a user.
    /// </summary>
    public interface IConfiguratorManager {
        string PreferredAuthenticationCertificateName { get; }
        Credentials GetCredentials();
    }
}
