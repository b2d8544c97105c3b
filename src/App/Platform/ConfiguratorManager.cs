using System;
using System.IO;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// The headless service's configuration, kept in service.json in the config folder: the
    /// credentials and the name of the client certificate that answer its login prompts. The
    /// profile link becomes the settings' controller URL, from which the service makes its profile.
    /// </summary>
    public class ConfiguratorManager : IConfiguratorManager {
        private readonly JsonFileStore _store;
        private readonly ISettingsManager _settingsManager;

        public event Action<Uri> OnConfigured;

        public ConfiguratorManager(string configFolder, ISettingsManager settingsManager) {
            _store = new JsonFileStore(Path.Combine(configFolder, "service.json"));
            _settingsManager = settingsManager;
        }

        public string PreferredAuthenticationCertificateName => _store.Get<string>("certificate");

        public Credentials GetCredentials() {
            return new Credentials { Username = _store.Get<string>("username"), Password = _store.Get<string>("password") };
        }

        public void Configure(Uri profileLink, Credentials credentials, string preferredAuthenticationCertificateName) {
            _store.Set("username", credentials?.Username);
            _store.Set("password", credentials?.Password);
            _store.Set("certificate", preferredAuthenticationCertificateName);
            _settingsManager.ControllerUrl = profileLink;
            OnConfigured?.Invoke(profileLink);
        }
    }
}
