/*
 * Declares the persisted settings. TimeoutSettings, PreferredAuthenticationCertificateName,
 * DefaultRememberMe and IsService are read-only here, and the rest can be read and written.
 * SettingsManager keeps each setting under one key of settings.json, and Wipe drops them all.
 */
using System;
using Shared.Base.Types;

namespace Shared.Client.App.Interfaces {
    /// <summary>
    /// Store of the application's and the user's settings.
    /// </summary>
    public interface ISettingsManager {
        TimeoutSettings TimeoutSettings { get; }
        bool AutoStart { get; set; }
        bool AutoSaml { get; set; }
        bool HasPendingVersionUpdate { get; set; }
        string ManagedAppConfig { get; set; }
        Uri ControllerUrl { get; set; }
        bool HasUserApproval { get; set; }
        string DisplayName { get; set; }
        byte[] SelectedProvider { get; set; }
        string PreferredAuthenticationCertificateName { get; }
        string Profile { get; set; }
        bool DefaultRememberMe { get; }
        bool IsService { get; }
        void Wipe();
    }
}
