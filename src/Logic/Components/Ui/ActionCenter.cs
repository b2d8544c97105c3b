/*
 * Keeps the client's list of pending user-facing actions and the state the interface shows (sites,
 * entitlements, ringfence rules, session details, connection status, shortcuts and settings), and
 * reports each change to subscribers through events. Providers add actions with RequestNewInput
 * and take them away with RemoveRequest. Consumers react to OnPendingConsumerActionsUpdated by
 * reading a copy from GetPendingConsumerActions. Most state notifications are gated by
 * ShouldNotifyConsumer, but the shortcut-store event and the direct relays (locale, app triggered
 * or canceled, shortcut launched, clean state, logout, shutdown, wipe, ready) are not. Logout,
 * Shutdown, WipeData and Ready only log and raise their events, so subscribers do the actual work.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Profile;
using Shared.Client.Tokens;
using Log = Shared.Debug.Log;
using Shared.Client.DeviceClaims;
using Shared.Client.Types;
using Shared.Client.Vpn;

namespace Shared.Client.Logic.Components.Ui
{
    public class ActionCenter : IActionCenterConsumer, IActionCenterProvider, IAppLauncher
    {
        /// <summary>
        /// Pending actions in the order they were added. Membership is tested with Contains, and
        /// AddAction keeps at most one NewClientUpdateAction in the list.
        /// </summary>
        private readonly List<IAction> _actions;
        private readonly IShortcutHandler _shortcutHandler;
        public event AppShortcutsDelegate OnAppShortcutsUpdated;
        public event PendingConsumerActionsUpdatedDelegate OnPendingConsumerActionsUpdated;
        public event ConnectionStatusDelegate OnConnectionStatus;
        public event SitesUpdatedDelegate OnSitesUpdated;
        public event EntitlementTokenUpdatedDelegate OnEntitlementTokenUpdated;
        public event AppSettingsUpdatedDelegate OnSettingsUpdated;
        public event LocaleInvokedDelegate OnLocaleInvoked;
        public event CleanUpStateDelegate OnCleanUpState;
        public event SessionDetailsChangedDelegate OnSessionDetailsChanged;
        public event SendCurrentStateDelegate OnSendCurrentState;
        public event AppTriggeredDelegate OnAppTriggered;
        public event AppCanceledDelegate OnAppCanceled;
        public event ShutdownDelegate OnShutdown;
        public event LogoutDelegate OnLogout;
        public event ReadyDelegate OnReady;
        public event WipeDataDelegate OnWipeData;
        public event AppShortcutLaunchedDelegate OnAppShortcutLaunched;
        /// <summary>
        /// When false, the pending-actions, connection-status, sites, entitlement, session and
        /// settings events are suppressed, but the new values are still stored. The constructor
        /// sets it to true.
        /// </summary>
        public bool ShouldNotifyConsumer { get; set; }
        public AppSettings AppSettings { get; set; }
        public ClientType ClientType { get; }
        public SetupLogic SetupLogic
        {
            get => _setupLogic;
            set
            {
                // The old instance is detached first so that a replaced SetupLogic no longer
                // triggers SendCurrentState, and one update does not send the state twice.
                if (_setupLogic != null)
                {
                    _setupLogic.OnSetupUpdated -= SendCurrentState;
                }
                _setupLogic = value;
                _setupLogic.OnSetupUpdated += SendCurrentState;
            }
        }
        public ConnectionStatus ConnectionStatus
        {
            get => _status;
            set
            {
                // Assigning the current status again produces no log line and no event.
                if (_status == value)
                {
                    return;
                }

                Log.Debug($"New connection status '{value}'");
                _status = value;
                NotifyOnConnectionStatusUpdates(_status);
            }
        }
        public List<Site> Sites
        {
            get => _sites;
            set
            {
                // There is no equality check, so assigning the same list still raises
                // OnSitesUpdated.
                _sites = value;
                NotifyOnSitesUpdated();
            }
        }
        public List<SiteEntitlements> SiteEntitlements
        {
            get => _siteEntitlements;
            set
            {
                _siteEntitlements = value;
                NotifyOnEntitlementUpdated();
            }
        }
        public List<RingfenceRuleContract> RingfenceRules
        {
            get => _ringfenceRules;
            set
            {
                _ringfenceRules = value;
                // Raises the same event as SiteEntitlements, so subscribers cannot tell which of
                // the two lists changed.
                NotifyOnEntitlementUpdated();
            }
        }
        public SessionDetailsContract SessionDetails
        {
            get => _sessionDetails;
            set
            {
                _sessionDetails = value;
                NotifyOnSessionDetailsChanged();
            }
        }

        public AppShortcutStore AppShortcutStore
        {
            get => _appShortcutStore;
            set
            {
                _appShortcutStore = value;
                // Unlike the other setters, this one ignores ShouldNotifyConsumer.
                OnAppShortcutsUpdated?.Invoke(_appShortcutStore);
            }
        }
        /// <summary>
        /// Maps each IUserAction to its Id. AddAction fills it, and RemoveAction deletes mappings
        /// only for RenewUserAction instances.
        /// </summary>
        public BiDirectionalDictionary<IUserAction> UserActionToId { get; } = new BiDirectionalDictionary<IUserAction>();
        private List<Site> _sites = new List<Site>();
        private List<SiteEntitlements> _siteEntitlements = new List<SiteEntitlements>();
        private List<RingfenceRuleContract> _ringfenceRules = new List<RingfenceRuleContract>();
        private SessionDetailsContract _sessionDetails = new SessionDetailsContract();
        private SetupLogic _setupLogic;
        private ConnectionStatus _status;
        private AppShortcutStore _appShortcutStore;

        public ActionCenter(IShortcutHandler shortcutHandler, ClientType clientType)
        {
            ShouldNotifyConsumer = true;
            _actions = new List<IAction>();
            _appShortcutStore = new AppShortcutStore();
            _shortcutHandler = shortcutHandler;
            ClientType = clientType;
        }

        /// <summary>
        /// Raises OnSendCurrentState even when ShouldNotifyConsumer is false; only the
        /// pending-actions event is gated.
        /// </summary>
        public void SendCurrentState()
        {
            NotifyOnPendingConsumerActionsUpdated();
            OnSendCurrentState?.Invoke();
        }

        public void CleanUp()
        {
            // Writes the field rather than the property, so no sites event is raised.
            // Entitlements, rules and session details are left unchanged.
            _sites = new List<Site>();
            // Cancels the push and FIDO2 tasks of OTP actions before the list is cleared, since
            // they would otherwise keep running. The actions are not finished.
            foreach (var action in _actions)
            {
                (action as OtpAction)?.StopTask();
            }

            _actions.Clear();
            _appShortcutStore.Clear();
            NotifyOnPendingConsumerActionsUpdated();
        }

        public void CleanState()
        {
            Log.Debug("Clean state");
            OnCleanUpState?.Invoke();
        }

        public void Logout(ErrorMessage errorMessage = null, bool clearCredentials = true)
        {
            Log.Debug("[Logout]");
            NotifyOnLogout(clearCredentials, errorMessage);
        }

        public void Shutdown()
        {
            Log.Debug("[Shutdown]");
            NotifyOnShutdown();
        }

        /// <summary>
        /// AppSettings must be assigned before this and the other settings methods are called.
        /// </summary>
        public void ClearProfile()
        {
            AppSettings.Setup.ClearProfile();
        }

        public void WipeData()
        {
            Log.Debug("[WipeData]");
            NotifyOnWipeData();
        }

        public void Ready(ReadyParams readyParams)
        {
            Log.Debug("[Ready]");
            NotifyOnReady(readyParams);
        }

        public void SetAutoStart(bool autoStart)
        {
            // Changes the shared settings object in place and passes that same object to
            // subscribers.
            AppSettings.AutoStart = autoStart;
            NotifyOnSettingsUpdated(AppSettings);
        }

        public void SetAutoSaml(bool autoSaml)
        {
            AppSettings.AutoSaml = autoSaml;
            NotifyOnSettingsUpdated(AppSettings);
        }

        public void SetDisplayName(string displayName)
        {
            AppSettings.Setup.UpdateDisplayName(displayName);
            NotifyOnSettingsUpdated(AppSettings);
        }

        public void SetLocale(string locale)
        {
            OnLocaleInvoked?.Invoke(locale);
        }

        public void AppTriggered(string id)
        {
            OnAppTriggered?.Invoke(id);
        }

        public void AppCanceled()
        {
            OnAppCanceled?.Invoke();
        }

        /// <summary>
        /// Returns a shallow copy, so callers can iterate it while actions are added or removed
        /// here.
        /// </summary>
        public List<IAction> GetPendingConsumerActions()
        {
            Log.Debug("[GetPendingConsumerActions]");
            return new List<IAction>(_actions);
        }

        public void Launch(string uri, string source)
        {
            Log.Info($"Launching App with URL '{uri}'");
            // The handler's result is forwarded, so subscribers know whether the URL was already
            // handled.
            var handledBySource = _shortcutHandler.HandleUrl(uri);
            OnAppShortcutLaunched?.Invoke(uri, source, handledBySource);
        }

        /// <summary>
        /// An action that is already pending is not added twice. It is reset to waiting for input
        /// and reported again.
        /// </summary>
        public void RequestNewInput(IAction action)
        {
            if (!ActionAlreadyExist(action))
            {
                // The action is added before WaitForUserInput, so it is already in the list when
                // consumers read it after the notification.
                AddAction(action);
            }

            Log.Debug("[RequestNewInput: RequestNewInput]");
            action.WaitForUserInput();
            NotifyActionUpdated(action);
        }

        /// <summary>
        /// With silent set, the action is still removed and finished; only the pending-actions
        /// event is skipped.
        /// </summary>
        public void RemoveRequest(IAction action, bool silent = false)
        {
            Log.Debug("[CreateActionRequest: ConsumerAction]");
            RemoveAction(action, silent);
        }
        
        private void NotifyActionUpdated(IAction action)
        {
            if (action != null)
            {
                NotifyOnPendingConsumerActionsUpdated();
            }
        }

        private void AddAction(IAction action)
        {
            // The id mapping is registered before the list is changed.
            if (action is IUserAction uiAction)
            {
                UserActionToId.AddObject(uiAction, uiAction.Id);
            }

            // Only allow one new update message
            if (action is NewClientUpdateAction)
            {
                // Older update notices are dropped so the newest one replaces them. They are not
                // finished and their id mappings are not deleted.
                var existingActions = _actions.FindAll(a => a is NewClientUpdateAction);
                foreach (var existingAction in existingActions)
                {
                    _actions.Remove(existingAction);
                }
            }
            _actions.Add(action);
        }

        private void RemoveAction(IAction action, bool silent = false)
        {
            // Unknown or already removed actions are ignored, so Finish runs at most once for each
            // removal.
            if (!ActionAlreadyExist(action))
            {
                return;
            }

            // If an ArgumentOutOfRangeException is thrown, the method logs a warning and returns
            // without finishing the action or notifying.
            try
            {
                _actions.Remove(action);

                if (action is RenewUserAction renewAction)
                {
                    UserActionToId.DeleteObject(renewAction);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                Log.Warn("Action already removed");
                return;
            }

            // Finish runs only after the action has left the list.
            action.Finish();

            if (!silent)
            {
                NotifyActionUpdated(action);
            }
        }

        private bool ActionAlreadyExist(IAction action)
        {
            return _actions.Contains(action);
        }

        private void NotifyOnShutdown()
        {
            OnShutdown?.Invoke();
        }

        private void NotifyOnWipeData()
        {
            OnWipeData?.Invoke();
        }

        private void NotifyOnLogout(bool removeCredentials, ErrorMessage errorMessage)
        {
            Log.Debug("[NotifyOnLogout]");
            OnLogout?.Invoke(removeCredentials, errorMessage);
        }

        private void NotifyOnReady(ReadyParams readyParams)
        {
            Log.Debug("[NotifyOnReady]");
            OnReady?.Invoke(readyParams);
        }

        /// <summary>
        /// This is the single place that raises OnPendingConsumerActionsUpdated; the add, remove,
        /// cleanup and send-state paths all end here.
        /// </summary>
        private void NotifyOnPendingConsumerActionsUpdated()
        {
            Log.Trace($"Should notify set to '{ShouldNotifyConsumer}'");
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Log.Debug("[NotifyOnPendingConsumerActionsUpdated]");
            OnPendingConsumerActionsUpdated?.Invoke();
        }

        private void NotifyOnConnectionStatusUpdates(ConnectionStatus status)
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Log.Debug("[NotifyOnConnectionStatusUpdates]");
            OnConnectionStatus?.Invoke(status);
        }

        private void NotifyOnSitesUpdated()
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Log.Debug("[NotifyOnServiceUpdated]");
            OnSitesUpdated?.Invoke();
        }

        private void NotifyOnEntitlementUpdated()
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Log.Debug("[NotifyOnEntitlementUpdated]");
            OnEntitlementTokenUpdated?.Invoke();
        }

        private void NotifyOnSessionDetailsChanged()
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Log.Debug($"NotifyOnVpnServiceSettingsChanged");
            OnSessionDetailsChanged?.Invoke();
        }

        private void NotifyOnSettingsUpdated(AppSettings settings)
        {
            if (!ShouldNotifyConsumer)
            {
                return;
            }

            Log.Debug("[NotifyOnSettingsUpdated]");
            OnSettingsUpdated?.Invoke(settings);
        }
    }
}
