/*
 * Adapts an IActionCenterConsumer into the events and calls that one UI connection uses. The
 * constructor subscribes private handlers to the consumer's events, and Dispose removes exactly
 * those subscriptions, so each instance must be disposed to stop forwarding. Each handler re-reads
 * the current state from the consumer and raises its own event with it. The Respond, Activate and
 * Deactivate methods pass UI requests back to the consumer, resolving string ids through its
 * UserActionToId map. SendState builds a full ModelData snapshot when the consumer asks for the
 * current state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Extensions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Profile;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower {
    public class EmpowerActionCenter : IDisposable {
        public event ViewActionUpdatedDelegate OnViewActionUpdated;
        public event UserActionsUpdatedDelegate OnUserActionsUpdated;
        public event CurrentViewUpdatedDelegate OnCurrentViewUpdated;
        public event SitesUpdatedDelegate OnSitesUpdated;
        public event AppShortcutsUpdatedDelegate OnAppShortcutsUpdated;
        public event AppSettingsUpdatedDelegate OnAppSettingsUpdated;
        public event SessionDetailsUpdatedDelegate OnSessionDetailsUpdated;
        public event SendStateDelegate OnSendCurrentState;
        public event EntitlementListUpdatedDelegate OnEntitlementListUpdated;
        private IActionCenterConsumer ActionCenter { get; }

        public SetupLogic SetupLogic => ActionCenter.SetupLogic;
        /// <summary>
        /// Null when there are no pending consumer actions or when none of them is a view action.
        /// Otherwise it is the first view action found.
        /// </summary>
        public IViewAction ViewAction {
            get {
                var providerActions = ActionCenter.GetPendingConsumerActions();
                return providerActions == null ? null : providerActions.FindFirstViewAction();
            }
        }
        public AppSettings AppSettings => ActionCenter.AppSettings;
        public List<RingfenceRuleContract> RingfenceRules => ActionCenter.RingfenceRules;
        /// <summary>
        /// Worked out again on every read from the connection status, the setup and the current
        /// view action; nothing is cached.
        /// </summary>
        public ModelViewType CurrentView => ConnectionStatusToViewParser.Parse(ActionCenter.ConnectionStatus, AppSettings.Setup, ViewAction);


        public EmpowerActionCenter(IActionCenterConsumer actionCenter) {
            ActionCenter = actionCenter;

            ActionCenter.OnPendingConsumerActionsUpdated += ViewActionUpdated;
            ActionCenter.OnPendingConsumerActionsUpdated += UserActionsUpdated;
            ActionCenter.OnConnectionStatus += CurrentViewUpdated;
            ActionCenter.OnSitesUpdated += SitesUpdated;
            ActionCenter.OnSendCurrentState += SendState;
            ActionCenter.OnAppShortcutsUpdated += AppShortcutsUpdated;
            ActionCenter.OnSessionDetailsChanged += SessionDetailsUpdated;
            ActionCenter.OnEntitlementTokenUpdated += HandleOnEntitlementTokenUpdated;
        }

        public void Dispose() {
            ActionCenter.OnPendingConsumerActionsUpdated -= ViewActionUpdated;
            ActionCenter.OnPendingConsumerActionsUpdated -= UserActionsUpdated;
            ActionCenter.OnConnectionStatus -= CurrentViewUpdated;
            ActionCenter.OnSitesUpdated -= SitesUpdated;
            ActionCenter.OnSendCurrentState -= SendState;
            ActionCenter.OnAppShortcutsUpdated -= AppShortcutsUpdated;
            ActionCenter.OnSessionDetailsChanged -= SessionDetailsUpdated;
            ActionCenter.OnEntitlementTokenUpdated -= HandleOnEntitlementTokenUpdated;
        }

        /// <summary>
        /// Clears the id mapping, after which GetAction throws for every id issued before.
        /// </summary>
        public void CleanUp() {
            ActionCenter.UserActionToId.Clear();
        }

        public void RespondToSetLocale(string locale) {
            ActionCenter.SetLocale(locale);
        }

        public void RespondToAutoStart(bool autoStart) {
            ActionCenter.SetAutoStart(autoStart);
            // Settings changes raise OnAppSettingsUpdated at once, carrying the consumer's
            // AppSettings as read after the change.
            SettingsUpdated();
        }

        public void RespondToAutoSaml(bool autoSaml) {
            ActionCenter.SetAutoSaml(autoSaml);
            SettingsUpdated();
        }

        public void RespondToClientUpdate(string id) {
            // An id that resolves to any other action type throws here. A missing id already
            // throws inside GetAction.
            if (GetAction(id) is NewClientUpdateAction clientUpdateAction) {
                clientUpdateAction.Processing = true;
                clientUpdateAction.Submit();
            } else {
                throw new Exception($"Could not find clientUpdateAction with id '{id}'");
            }
        }

        public void RespondToAppTriggered(string id) {
            ActionCenter.AppTriggered(id);
        }

        public void RespondAppCanceled() {
            ActionCenter.AppCanceled();
        }

        public IUserAction GetAction(string id) {
            ActionCenter.UserActionToId.GetObjectFromId(id, out IUserAction action);
            // A null lookup result becomes an exception, so callers of GetAction never receive
            // null.
            if (action == null) {
                throw new Exception($"Could not find userAction with id '{id}'");
            }

            return action;
        }

        public void ActivateAction(string id) {
            GetAction(id).Activate();
        }

        public void DeactivateAction(string id) {
            GetAction(id).Deactivate();
        }

        private void SendState() {
            // AppShortcuts is null when the consumer has no shortcut store. The other fields are
            // taken from the consumer as they stand at this moment.
            var data = new ModelData(AppSettings) {
                View = ConnectionStatusToViewParser.Parse(ActionCenter.ConnectionStatus, AppSettings.Setup, ViewAction),
                SessionDetails = ActionCenter.SessionDetails,
                UserActions = GetUserActions(),
                Sites = ActionCenter.Sites,
                AppShortcuts = ActionCenter.AppShortcutStore?.GetShortcuts().ToList(),
                SiteEntitlements = ActionCenter.SiteEntitlements
            };

            OnSendCurrentState?.Invoke(data);
        }

        private void ViewActionUpdated() {
            // The event is raised only when a view action exists, so subscribers never receive
            // null from this handler.
            if (ActionCenter.GetPendingConsumerActions().FindFirstViewAction() == null) {
                // No current view setting
                return;
            }

            OnViewActionUpdated?.Invoke(ViewAction);
        }

        private List<IUserAction> GetUserActions() {
            return ActionCenter.GetPendingConsumerActions().GetUserActions();
        }

        private void UserActionsUpdated() {
            var userActions = GetUserActions();

            // Each OTP seed action is submitted on its own task, so the event below is raised
            // without waiting for those submissions to finish.
            foreach (IAction seedAction in ActionCenter.GetPendingConsumerActions().FindAll(action => action is OtpSeedInformationAction)) {
                new TaskFactory().StartNew(() => { seedAction.Submit(); });
            }

            OnUserActionsUpdated?.Invoke(userActions);
        }
        private void CurrentViewUpdated(ConnectionStatus connectionStatus) {
            // Disconnecting clears the action id map before the new view is published, so ids
            // issued earlier stop resolving.
            if (connectionStatus == ConnectionStatus.Disconnecting) {
                CleanUp();
            }

            ModelViewType modelViewType = ConnectionStatusToViewParser.Parse(connectionStatus, AppSettings.Setup, ViewAction);
            
            OnCurrentViewUpdated?.Invoke(modelViewType);
        }

        private void SitesUpdated() {
            OnSitesUpdated?.Invoke(ActionCenter.Sites);
        }

        private void AppShortcutsUpdated(AppShortcutStore appShortcutStore) {
            // The shortcuts are turned into a list before being handed to subscribers.
            OnAppShortcutsUpdated?.Invoke(appShortcutStore.GetShortcuts().ToList());
        }

        private void SettingsUpdated() {
            OnAppSettingsUpdated?.Invoke(AppSettings);
        }

        private void SessionDetailsUpdated() {
            OnSessionDetailsUpdated?.Invoke(ActionCenter.SessionDetails);
        }

        private void HandleOnEntitlementTokenUpdated() {
            OnEntitlementListUpdated?.Invoke(ActionCenter.SiteEntitlements);
        }

        public void Logout() {
            ActionCenter.Logout();
        }

        public void Disconnect() {
            // Disconnect calls Logout with disconnect set to false. Logout, by contrast, leaves
            // that argument at the consumer's default.
            ActionCenter.Logout(disconnect: false);
        }

        public void ShutdownClient() {
            ActionCenter.Shutdown();
        }

        public void Ready(ReadyParams readyParams) {
            ActionCenter.Ready(readyParams);
        }

    }
}
