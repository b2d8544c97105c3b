/*
 * Holds the three platform services (settings, secure storage and platform tools) that the
 * business logic is built with. The constructor stores them as given, with no null checks, and the
 * get-only properties cannot be reassigned later.
 */
using Shared.Client.App.Interfaces;

namespace Shared.Client.App.Configuration {
    /// <summary>
    /// The platform parts the business logic is built with.
    /// </summary>
    public class AppConfiguration {
        public ISettingsManager SettingsManager { get; }
        public ISecureStorage SecureStorage { get; }
        public IPlatformTools PlatformTools { get; }

        public AppConfiguration(ISettingsManager settingsManager, ISecureStorage secureStorage, IPlatformTools platformTools) {
            SettingsManager = settingsManager;
            SecureStorage = secureStorage;
            PlatformTools = platformTools;
        }
    }
}
