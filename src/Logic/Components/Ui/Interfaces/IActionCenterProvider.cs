/*
 * Is the logic's side of the action center. The logic fills in the state that the UI reads, shows
 * and withdraws prompts, and subscribes to the events raised by what the UI asks for. These
 * include shutdown, logout, readiness, wiping data, new settings, a locale, a launched shortcut
 * and cleaning up.
 */
using System.Collections.Generic;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Profile;
using Shared.Client.Vpn;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    /// <summary>
    /// The side of the action center that the logic sees.
    /// </summary>
    public interface IActionCenterProvider
    {
        event ShutdownDelegate OnShutdown;
        event LogoutDelegate OnLogout;
        event ReadyDelegate OnReady;
        event WipeDataDelegate OnWipeData;
        event AppSettingsUpdatedDelegate OnSettingsUpdated;
        event LocaleInvokedDelegate OnLocaleInvoked;
        event AppShortcutLaunchedDelegate OnAppShortcutLaunched;
        event CleanUpStateDelegate OnCleanUpState;

        SetupLogic SetupLogic { set; }
        AppSettings AppSettings { get; set; }
        ClientType ClientType { get; }
        List<RingfenceRuleContract> RingfenceRules { set; }
        List<SiteEntitlements> SiteEntitlements { get; set; }
        SessionDetailsContract SessionDetails { get; set; }
        List<Site> Sites { set; }
        ConnectionStatus ConnectionStatus { set; }
        /// <summary>
        /// UserActionLifeCycleLogic takes nothing off its queue while this is false, so prompts
        /// wait instead of being shown to nobody.
        /// </summary>
        bool ShouldNotifyConsumer { get; set; }

        void SendCurrentState();
        void CleanUp();
        /// <summary>
        /// UserActionLifeCycleLogic calls this both to show a new prompt and to show the same
        /// prompt again after a cancel or a wrong answer.
        /// </summary>
        void RequestNewInput(IAction action);
        /// <summary>
        /// With silent true the prompt goes without notice; this is used when a RADIUS prompt is
        /// swapped for a fresh one.
        /// </summary>
        void RemoveRequest(IAction action, bool silent = false);
    }
}
