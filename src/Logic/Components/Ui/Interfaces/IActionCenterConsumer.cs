/*
 * Gives a connected UI the client state that the logic publishes: settings, sites, session
 * details, shortcuts, ringfence rules and entitlements. Events fire when that state changes. The
 * UI sends its choices back through the methods: locale, auto-start, automatic SAML, app launch or
 * cancel, logout, shutdown and readiness. IActionCenterProvider is the logic's side of the same
 * action center, where most of this state is set.
 */
using System.Collections.Generic;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Profile;
using Shared.Client.Types;
using Shared.Client.Vpn;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    /// <summary>
    /// The side of the action center that a connected UI sees.
    /// </summary>
    public interface IActionCenterConsumer
    {
        event PendingConsumerActionsUpdatedDelegate OnPendingConsumerActionsUpdated;
        event ConnectionStatusDelegate OnConnectionStatus;
        event SitesUpdatedDelegate OnSitesUpdated;
        event SendCurrentStateDelegate OnSendCurrentState;
        event AppShortcutsDelegate OnAppShortcutsUpdated;
        event SessionDetailsChangedDelegate OnSessionDetailsChanged;
        event EntitlementTokenUpdatedDelegate OnEntitlementTokenUpdated;

        SetupLogic SetupLogic { get; }
        AppSettings AppSettings { get; }
        List<RingfenceRuleContract> RingfenceRules { get; }
        ConnectionStatus ConnectionStatus { get; }
        SessionDetailsContract SessionDetails { get; }
        List<Site> Sites { get; }
        AppShortcutStore AppShortcutStore { get; }
        List<SiteEntitlements> SiteEntitlements { get; }
        BiDirectionalDictionary<IUserAction> UserActionToId { get; }

        /// <summary>
        /// The prompts waiting for an answer; OnPendingConsumerActionsUpdated fires when this list
        /// changes.
        /// </summary>
        List<IAction> GetPendingConsumerActions();
        void SetLocale(string locale);
        void SetAutoStart(bool autoStart);
        void SetAutoSaml(bool autoSaml);
        void AppTriggered(string id);
        void AppCanceled();
        /// <summary>
        /// By default a logout carries no error and also disconnects.
        /// </summary>
        void Logout(ErrorMessage errorMessage = null, bool disconnect = true);
        void Shutdown();
        void Ready(ReadyParams readyParams);
    }
}
