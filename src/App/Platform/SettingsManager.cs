/*
 * Exposes each setting as a property over one top-level key of settings.json, held in a
 * JsonFileStore. Each setter writes the file at once, and each getter reads the in-memory copy.
 * Missing keys fall back to defaults: false for flags, null for texts, port 7200, "xdg-open" as
 * URL opener, 30 for the connecting-status timeout and true for remember-me. Setting a text or URL
 * to null removes its key.
 */
using System;
using System.IO;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// The settings, kept in settings.json in the config folder.
    /// </summary>
    public class SettingsManager : ISettingsManager {
        public const int DefaultPort = 7200;
        private readonly JsonFileStore _store;

        public SettingsManager(string configFolder, bool isService = false) {
            _store = new JsonFileStore(Path.Combine(configFolder, "settings.json"));
            IsService = isService;
            // Read once here, so a later change of connectingStatusTimeout in the file takes
            // effect only in a new instance. Wipe does not reset it either.
            TimeoutSettings = new TimeoutSettings(_store.Get("connectingStatusTimeout", 30));
        }

        public TimeoutSettings TimeoutSettings { get; }

        /// <summary>
        /// The local port the UI connects to.
        /// </summary>
        public int Port => _store.Get("port", DefaultPort);

        /// <summary>
        /// The command that opens a URL.
        /// </summary>
        public string UrlOpener => _store.Get("urlOpener", "xdg-open");

        public bool AutoStart {
            get => _store.Get<bool>("autoStart");
            set => _store.Set("autoStart", value);
        }

        public bool AutoSaml {
            get => _store.Get<bool>("autoSaml");
            set => _store.Set("autoSaml", value);
        }

        public bool HasPendingVersionUpdate {
            get => _store.Get<bool>("hasPendingVersionUpdate");
            set => _store.Set("hasPendingVersionUpdate", value);
        }

        public string ManagedAppConfig {
            get => _store.Get<string>("managedAppConfig");
            set => _store.Set("managedAppConfig", value);
        }

        public Uri ControllerUrl {
            // Json.NET stores the Uri as its string and reads it back into a Uri.
            get => _store.Get<Uri>("controllerUrl");
            set => _store.Set("controllerUrl", value);
        }

        public bool HasUserApproval {
            get => _store.Get<bool>("hasUserApproval");
            set => _store.Set("hasUserApproval", value);
        }

        public string DisplayName {
            get => _store.Get<string>("displayName");
            set => _store.Set("displayName", value);
        }

        public byte[] SelectedProvider {
            // Json.NET keeps a byte array as base64 text and decodes it again on read.
            get => _store.Get<byte[]>("selectedProvider");
            set => _store.Set("selectedProvider", value);
        }

        public string PreferredAuthenticationCertificateName => _store.Get<string>("preferredAuthenticationCertificateName");

        public string Profile {
            get => _store.Get<string>("profile");
            set => _store.Set("profile", value);
        }

        public bool DefaultRememberMe => _store.Get("defaultRememberMe", true);

        /// <summary>
        /// Whether the client runs as the headless service.
        /// </summary>
        public bool IsService { get; }

        public void Wipe() {
            // After clearing, every getter returns its default again until the setting is set.
            _store.Clear();
        }
    }
}
