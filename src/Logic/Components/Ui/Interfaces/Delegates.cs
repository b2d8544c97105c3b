/*
 * Callback signatures for client events: app settings, shortcuts and launches, connection status,
 * logout, readiness, session and site changes, shutdown and data wipe. Most take no arguments.
 */
using Shared.Client.App;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public delegate void AppCanceledDelegate();

    public delegate void AppSettingsUpdatedDelegate(AppSettings appSettings);

    /// <summary>
    /// One signature covers both outcomes, with succeeded telling a failed launch from a good one.
    /// </summary>
    public delegate void AppShortcutLaunchedDelegate(string uri, string source, bool succeeded);

    public delegate void AppShortcutsDelegate(AppShortcutStore appShortcutStore);

    public delegate void AppTriggeredDelegate(string id);

    public delegate void CleanUpStateDelegate();

    public delegate void ConnectionStatusDelegate(ConnectionStatus connectionStatus);

    public delegate void EntitlementTokenUpdatedDelegate();

    public delegate void LocaleInvokedDelegate(string locale);

    /// <summary>
    /// One call carries both whether credentials are removed and the error message that goes with
    /// the logout.
    /// </summary>
    public delegate void LogoutDelegate(bool removeCredentials, ErrorMessage errorMessage);

    public delegate void PendingConsumerActionsUpdatedDelegate();

    public delegate void ProcessingDoneDelegate();

    public delegate void ReadyDelegate(ReadyParams readyParams);

    public delegate void SendCurrentStateDelegate();

    public delegate void SessionDetailsChangedDelegate();

    public delegate void ShutdownDelegate();

    public delegate void SitesUpdatedDelegate();

    public delegate void WipeDataDelegate();
}
