using System;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.App.Interfaces {
    /// <summary>
    /// The configuration that answers the login prompts of a service without a user.
    /// </summary>
    public interface IConfiguratorManager {
        event Action<Uri> OnConfigured;
        string PreferredAuthenticationCertificateName { get; }
        Credentials GetCredentials();
        void Configure(Uri profileLink, Credentials credentials, string preferredAuthenticationCertificateName);
    }
}
