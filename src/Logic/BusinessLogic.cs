using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ClientIdle;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Configuration;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Profile;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Vpn;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Utility;
using Shared.Utility.Version;
using ClaimsToken = Shared.Client.Tokens.ClaimsToken;
using Shared.Debug;


namespace Shared.Client.Logic
{
    /// <summary>
    /// For the Dependency Injection
    /// </summary>
    public class BusinessLogic
    {
        /// <summary>
        /// For the Dependency Injection
        /// </summary>
        public BusinessLogic(LoginLogicFactory loginLogicFactory,
                             VpnDriverLogicFactory vpnDriverLogicFactory,
                             UserActionLogicFactory userActionLogicFactory,
                             ControllerLogicFactory controllerLogicFactory,
                             SitesLogicFactory sitesLogicFactory,
                             SiteStatusProviderFactory siteStatusProviderFactory,
                             ClientIdleLogicFactory clientIdleLogicFactory,
                             ClientAppsFactory clientAppsFactory,
                             SetupLogic setupLogic,
                             AppConfiguration appConfig,
                             IVersionUpdateLogic versionUpdateLogic,
                             ITokenProvider tokenProvider,
                             IActionCenterProvider actionCenterProvider,
                             ICertificateProvider certificateProvider,
                             ISystemInformationProvider systemInformationProvider,
                             bool waitForReady = true,
                             bool isPlap = false) : this(loginLogicFactory,
                                                         vpnDriverLogicFactory,
                                                         userActionLogicFactory,
                                                         controllerLogicFactory,
                                                         sitesLogicFactory,
                                                         siteStatusProviderFactory,
                                                         clientIdleLogicFactory,
                                                         clientAppsFactory,
                                                         appConfig.SettingsManager,
                                                         appConfig.SecureStorage,
                                                         appConfig.PlatformTools,
                                                         versionUpdateLogic,
                                                         tokenProvider,
                                                         actionCenterProvider,
                                                         certificateProvider,
                                                         systemInformationProvider,
                                                         setupLogic,
                                                         waitForReady,
                                                         isPlap)
        {
        }

        /// <summary>
        /// For testability of the logic layer
        /// </summary>
        public BusinessLogic(LoginLogicFactory loginLogicFactory,
                             VpnDriverLogicFactory vpnDriverLogicFactory,
                             UserActionLogicFactory userActionLogicFactory,
                             ControllerLogicFactory controllerLogicFactory,
                             SitesLogicFactory sitesLogicFactory,
                             SiteStatusProviderFactory siteStatusProviderFactory,
                             ClientIdleLogicFactory clientIdleLogicFactory,
                             ClientAppsFactory clientAppsFactory,
                             ISettingsManager settingsManager,
                             ISecureStorage secureStorage,
                             IPlatformTools platformTools,
                             IVersionUpdateLogic versionUpdateLogic,
                             ITokenProvider tokenProvider,
                             IActionCenterProvider actionCenterProvider,
                             ICertificateProvider certificateProvider,
                             ISystemInformationProvider systemInformationProvider,
                             SetupLogic setupLogic,
                             bool waitForReady = true,
                             bool isPlap = false)
        {
            _loginLogicFactory = loginLogicFactory;
            _vpnDriverLogicFactory = vpnDriverLogicFactory;
            _userActionLogicFactory = userActionLogicFactory;
            _controllerLogicFactory = controllerLogicFactory;
            _sitesLogicFactory = sitesLogicFactory;
            _siteStatusProviderFactory = siteStatusProviderFactory;
            _clientIdleLogicFactory = clientIdleLogicFactory;
            _clientAppsFactory = clientAppsFactory;
            _versionUpdateLogic = versionUpdateLogic;
            _tokenProvider = tokenProvider;
            _actionCenterProvider = actionCenterProvider;
            _certificateProvider = certificateProvider;
            _systemInformationProvider = systemInformationProvider;
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
            _platformTools = platformTools;
            // This placeholder gives UpdateInternalState a current state to transition from in the
            // first call below.
            _internalState = new IdleState(this);
            _loginData = new LoginData
            {
                DeviceInfo = systemInformationProvider.DeviceInfo
            };
            // The loop pause is read once at construction, so later changes to the timeout setting
            // do not apply.
            _processLoopWait = _settingsManager.TimeoutSettings.LogicTimeout;
            _setupLogic = setupLogic;
            _isPlap = isPlap;
            _actionCenterProvider.SetupLogic = _setupLogic;

            tokenProvider.OnEntitlementTokensUpdated += TokenProviderOnEntitlementTokenUpdated;
            tokenProvider.OnClaimsTokenUpdated += TokenProviderClaimsTokenUpdated;

            actionCenterProvider.OnShutdown += HandleOnShutdown;
            actionCenterProvider.OnLogout += HandleOnLogout;
            actionCenterProvider.OnReady += HandleOnReady;
            // The wipe data event is triggered when the 'wipe data' button in the control center is clicked.
            actionCenterProvider.OnWipeData += HandleOnWipeData;
            actionCenterProvider.OnSettingsUpdated += HandleOnSettingsUpdate;
            // The locale invoked event is triggered when the 'choose language' button in the control center is clicked.
            actionCenterProvider.OnLocaleInvoked += HandleOnLocaleInvoked;
            // The app shortcut is clicked or opened. Filter the result based on succeeded.
            actionCenterProvider.OnAppShortcutLaunched += HandleAppShortcutLaunched;
            // Clean up the logic when an error recoverable issue was found
            actionCenterProvider.OnCleanUpState += ActionCenterProviderOnCleanUpState;

            // Set app settings. We store the initial state of the settings manager in our internal app settings, so we can compare later
            _actionCenterProvider.AppSettings = new AppSettings(_setupLogic.RetrieveSetup())
            {
                AutoStart = settingsManager.AutoStart,
                AutoSaml = settingsManager.AutoSaml,
                ClientType = _actionCenterProvider.ClientType
            };

            _setupLogic.OnSetupWillBeUpdated += SetupWillBeUpdated;

            // Without waiting for ready, the client goes straight to setup and auto-login is
            // turned off, because no ready event supplies the auto-login choice.
            var state = waitForReady ? (IInternalState) new IdleState(this) : new SetupState(this);
            if (waitForReady == false)
            {
                _shouldAutoLogin = false;
            }
            UpdateInternalState(state, updateUi: true);
        }

        /// <summary>
        /// On setup will be updated, change the current state if it is neither setup or logged in.
        /// </summary>
        private void SetupWillBeUpdated()
        {
            // If setup is already running, nothing is queued, because queuing it again would
            // repeat the setup.
            if (!(_internalState is SetupState))
            {
                // We don't want to change it to setup if it is already in setup, because then it would redo the setup.
                _queuedState = new SetupState(this);
            }
        }

        /// <summary>
        /// Handle consumables coming from tokens.
        /// </summary>
        private void HandleTokenConsumables(AuthorizationData authorizationData)
        {
            // Token consumables are ignored outside the logged-in state, because the user action
            // logic only exists there.
            if (!(_internalState is LoggedInState))
            {
                return;
            }

            // Don't show the password warning and the motd right after logging in.
            // They are shown after parsing of the entitlement token (which happens right after logging in).
            var consumables = new List<IConsumable>();
            if (!string.IsNullOrEmpty(authorizationData.MessageOfTheDay))
            {
                consumables.Add(new MotdConsumable(authorizationData.MessageOfTheDay));
            }

            if (_controllerLogic.PasswordWarning != null)
            {
                consumables.Add(new PasswordWarningConsumable(_controllerLogic.PasswordWarning.Message,
                                                              _controllerLogic.PasswordWarning.Expires));
                // The warning is cleared once it is queued, so each password warning is shown only
                // once.
                _controllerLogic.ClearPasswordWarning();
            }

            _userActionLifeCycleLogic.Consume(consumables);
        }

        /// <summary>
        /// Called when the client receives a new token, retrieved from the response of the periodic http request.
        /// </summary>
        private void TokenProviderOnEntitlementTokenUpdated(AuthorizationData authorizationData)
        {
            if (authorizationData == null)
            {
                return;
            }
            // Handle any token consumables
            HandleTokenConsumables(authorizationData);
            _actionCenterProvider.RingfenceRules = authorizationData.RingfenceRules;
            _actionCenterProvider.SiteEntitlements = authorizationData.SiteEntitlements;
            _clientAppLogic?.ParseEntitlementToken(authorizationData.SiteEntitlements);

            Debug.Log.Trace($"Client auto-update URL '{authorizationData.ClientUpdateUrl}'");
            if (string.IsNullOrEmpty(authorizationData.ClientUpdateUrl))
            {
                return;
            }

            // No update is triggered while disposing. Rules and entitlements above are still
            // applied.
            if (_disposing)
            {
                Debug.Log.Debug("Skipping auto-update because disposing");
                return;
            }

            Debug.Log.Debug($"Found client update URL '{authorizationData.ClientUpdateUrl}'");
            _versionUpdateLogic.TriggerVersionUpdate(authorizationData.ClientUpdateUrl);
        }

        /// <summary>
        /// Called when the client receives a new token, retrieved from the response of the periodic http request.
        /// </summary>
        private void TokenProviderClaimsTokenUpdated(ClaimsToken claimsToken)
        {
            // The username is taken from the second CN of the distinguished name. It is empty when
            // fewer than two CNs are present.
            var cns = DistinguishedNameParsing.GetCns(claimsToken?.Info.DistinguishedName);
            var username = cns.Count >= 2 ? cns[1] : "";

            // Only the username is changed. The connection fields in the session details are left
            // to the driver handler.
            var sessionDetails = _actionCenterProvider.SessionDetails;
            sessionDetails.Username = username;
            _actionCenterProvider.SessionDetails = sessionDetails;
        }

        /// <summary>
        /// Dispose all the logics.
        /// </summary>
        public void Dispose()
        {
            Debug.Log.Debug("Begin dispose");
            _disposing = true;
            _logoutErrorMessage = null;

            // The sub-logics are disposed before Shutdown stops the loop. Login logic disposal may
            // run twice, once here and once in Shutdown.
            _vpnDriverLogic?.Dispose();
            _controllerLogic?.Dispose();
            _loginLogic?.Dispose();
            _sitesLogic?.Dispose();
            _siteStatusProvider?.Dispose();
            Shutdown();

            _tokenProvider.OnEntitlementTokensUpdated -= TokenProviderOnEntitlementTokenUpdated;
            _tokenProvider.OnClaimsTokenUpdated -= TokenProviderClaimsTokenUpdated;
            _actionCenterProvider.OnShutdown -= HandleOnShutdown;
            _actionCenterProvider.OnLogout -= HandleOnLogout;
            _actionCenterProvider.OnReady -= HandleOnReady;
            _actionCenterProvider.OnWipeData -= HandleOnWipeData;
            _actionCenterProvider.OnSettingsUpdated -= HandleOnSettingsUpdate;
            _actionCenterProvider.OnLocaleInvoked -= HandleOnLocaleInvoked;
            _actionCenterProvider.OnAppShortcutLaunched -= HandleAppShortcutLaunched;
            _actionCenterProvider.OnCleanUpState -= ActionCenterProviderOnCleanUpState;
            _setupLogic.OnSetupWillBeUpdated -= SetupWillBeUpdated;

            Debug.Log.Debug("Dispose finished");
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        private void Logout()
        {
            Debug.Log.Info("Logging out from gateways and cleaning up.");
            _shouldAutoLogin = false;
            _currentSites.Clear();
            // The cleared list is sent to the UI, and the same cleared instance stays as the cache
            // used for later comparisons.
            _actionCenterProvider.Sites = _currentSites;

            _tokenProvider.CleanUp();
            _actionCenterProvider.SiteEntitlements = new List<SiteEntitlements>();
            _actionCenterProvider.RingfenceRules = new List<RingfenceRuleContract>();

            // The pause flag is reset so the platform does not remain paused after sign-out.
            _platformTools.Pause = false;
            Debug.Log.Info("Logout done.");
        }

        public void Shutdown()
        {
            _keepRunning = false;
            _loginLogic?.Dispose();
        }

        /// <summary>
        /// Start the logic layer.
        /// </summary>
        public void Start()
        {
            Debug.Log.Info("Process starting.");
            Debug.Log.Info("ApplicationVersion: " + ApplicationVersion.Current()?.Version);
            Debug.Log.Info("OSVersion: " + Environment.OSVersion);
            Debug.Log.Info("RuntimeVersion: " + Environment.Version);
            // Each tick processes the state with the seconds since start, then sleeps for the
            // logic timeout. Shutdown or a shutdown event clears _keepRunning, which ends the loop
            // after the current tick.
            while (_keepRunning)
            {
                var currentTimeSec = Time.GetTimeInSecondsSinceStart();
                Process(currentTimeSec);
                System.Threading.Thread.Sleep(_processLoopWait);
            }
        }

        /// <summary>
        /// The periodic update function.
        /// </summary>
        private void Process(Time currentTime)
        {
            // A queued switch is applied before the state is processed, so handler requests take
            // effect on the next tick and not in the middle of one.
            UpdateToQueuedState();
            _internalState.Process(currentTime);
            // A requested connection status refresh is sent once, after processing, and the flag
            // is then reset.
            if (_updateConnectionStatus)
            {
                _actionCenterProvider.ConnectionStatus = _internalState.ConnectionStatus;
                _updateConnectionStatus = false;
            }
        }

        internal void PrepareState(IInternalState internalState)
        {
            Debug.Log.Debug($"Prepare state '{internalState.GetType()}'");
            // The current state is only pushed for setup when no setup exists yet, so the UI can
            // show the setup screen.
            if (internalState is SetupState && !_actionCenterProvider.AppSettings.Setup.Created)
            {
                _actionCenterProvider.SendCurrentState();
            }

            if (internalState is LoggingInState)
            {
                // The login data is rebuilt from the selected profile on every sign-in attempt. A
                // missing profile leaves the controller URL and identity provider null.
                _loginData = new LoginData
                {
                    ControllerUrl = _actionCenterProvider.AppSettings.Setup.SelectedProfile?.ControllerUrl,
                    IdentityProvider = _actionCenterProvider.AppSettings.Setup.SelectedProfile
                        ?.IdentityProvider,
                    DeviceInfo = _systemInformationProvider.DeviceInfo
                };
                _loginLogic = _loginLogicFactory.Create(_loginData, _shouldAutoLogin, _isPlap);
            }
            // Construction order follows the dependencies. The site status provider feeds the
            // driver and the sites logic, and the user action logic must exist before sites and
            // client apps take it. The site config update runs last, once every consumer exists.
            if (internalState is LoggedInState)
            {
                _siteStatusProvider = _siteStatusProviderFactory.Create(_loginData);
                _vpnDriverLogic = _vpnDriverLogicFactory.Create(_siteStatusProvider);
                _vpnDriverLogic.OnVpnDriverSettingsChanged += HandleOnSessionDetailsChanged;

                _userActionLifeCycleLogic = _userActionLogicFactory.Create(_loginData);
                // Token consumables - consume the message of the day
                _userActionLifeCycleLogic.Consume(_loginData.Consumables);

                _sitesLogic = _sitesLogicFactory.Create(_siteStatusProvider, _userActionLifeCycleLogic);
                _clientAppLogic = _clientAppsFactory.Create(_sitesLogic, _userActionLifeCycleLogic);
                // Entitlements already received before login are applied at once, because the
                // token event only parses them for later updates.
                _clientAppLogic.ParseEntitlementToken(_actionCenterProvider.SiteEntitlements);

                _controllerLogic = _controllerLogicFactory.Create(_loginData);
                _controllerLogic.OnLogout += HandleOnLogout;
                _clientIdleLogic = _clientIdleLogicFactory.Create();
                _clientIdleLogic.OnTrigger += SignOutAfterIdle;
                _siteStatusProvider.UpdateSiteConfig();
            }
        }

        private void HandleOnSessionDetailsChanged(SessionDetailsContract vpnSessionDetails)
        {
            // The app settings manager shouldn't be updated entirely as the username (and that's it right now) are obtained for the claims token.
            // So we just update a part of the SessionDetails object
            var current = _actionCenterProvider.SessionDetails;
            current.Connected = vpnSessionDetails.Connected;
            current.Ip4 = vpnSessionDetails.Ip4;
            current.Ip6 = vpnSessionDetails.Ip6;
            _actionCenterProvider.SessionDetails = current;
        }

        internal void DiscardState(IInternalState internalState)
        {
            Debug.Log.Debug($"Discard state '{internalState.GetType()}'");
            if (internalState is LoggingInState)
            {
                _loginLogic = null;
            }
            // Leaving LoggedInState only detaches and drops the per-session helpers. The driver,
            // site status, sites and client apps logic live on until DisconnectingState is
            // discarded, because disconnecting still uses them.
            if (internalState is LoggedInState)
            {
                // Stop and cleanup the logic
                _vpnDriverLogic.OnVpnDriverSettingsChanged -= HandleOnSessionDetailsChanged;
                _userActionLifeCycleLogic = null;

                _controllerLogic.OnLogout -= HandleOnLogout;
                _controllerLogic.Dispose();
                _controllerLogic = null;
                _clientIdleLogic.OnTrigger -= SignOutAfterIdle;
                _clientIdleLogic = null;
            }
            // This is where the per-session objects created in PrepareState for LoggedInState are
            // finally disposed, and the login data is dropped. ClearLoginSettings must therefore
            // run before this point, since it reads the controller URL from the login data.
            if (internalState is DisconnectingState)
            {
                _vpnDriverLogic.Dispose();
                _vpnDriverLogic = null;
                // Without the driver nothing is connected; the username stays as the token left it.
                HandleOnSessionDetailsChanged(new SessionDetailsContract());

                _siteStatusProvider.Dispose();
                _siteStatusProvider = null;

                _sitesLogic.Dispose();
                _sitesLogic = null;

                _clientAppLogic.Dispose();
                _clientAppLogic = null;

                _loginData = null;
            }
        }

        internal void ProcessSubLogic(Time currentTime)
        {
            // We can never turn _platformTools.ShouldIBeRunning off here because we're in the logic loop.
            if (!_platformTools.ShouldIBeRunning)
            {
                return;
            }

            // Call order matters: user actions are processed before the controller so consumables
            // queued by the controller are taken in the next pass, not mixed into this one.
            _clientIdleLogic.Process(currentTime);
            _userActionLifeCycleLogic.Process();  // NOTE: It should be before the controller logic process to avoid consumption order problems.
            _controllerLogic.Process(currentTime);
            ProcessVpnDriver(currentTime);

            // Sites are synchronized before UpdateAvailableSites so the UI list reflects this
            // tick's site status.
            _sitesLogic.SynchronizeSites(_siteStatusProvider.Sites, currentTime);
            _clientAppLogic.Process();

            UpdateAvailableSites();
        }

        public void ProcessSetup(Time currentTime)
        {
            // The move to logging in only happens once setup reports success and the loop is still
            // running.
            if (!_setupLogic.Process(currentTime) || !_keepRunning)
            {
                return;
            }
            UpdateInternalState(new LoggingInState(this));
        }

        internal void ProcessLoggingIn(Time currentTime)
        {
            // The pending logout error and the credential-removal flag are handed to the login
            // logic, then the error is cleared so it is shown once only.
            var success = _loginLogic.Process(_logoutErrorMessage, _removeCredentialsOnLogout);
            _logoutErrorMessage = null;
            // A shutdown during a successful login still leaves the state unchanged, so no
            // logged-in sub-logics are created while the loop is stopping.
            if (!success || !_keepRunning)
            {
                return;
            }
            // The UI is not notified on this transition; the state is announced at the end of this
            // method, once the first sub-logic pass has run with notifications muted.
            UpdateInternalState(new LoggedInState(this, _settingsManager.TimeoutSettings.ConnectingStatusTimeout), updateUi: false);

            // Turn down UI notifications while we clean and perform the next process
            // Otherwise it would assume the client wants to disconnect right after fresh login.
            bool previous = _actionCenterProvider.ShouldNotifyConsumer;
            // Notifications are muted during the first driver and sub-logic pass so the consumer
            // does not read a fresh login as a request to disconnect. The finally block restores
            // the previous value even if a step throws.
            _actionCenterProvider.ShouldNotifyConsumer = false;
            try
            {
                // We need to ensure that the vpn driver state gets updated after the login attempt has been made
                // Otherwise obtaining the session details would be incorrectly marked as soon as the driver
                // has been correctly initialized
                ProcessVpnDriver(currentTime);
                ProcessSubLogic(currentTime);
            }
            finally
            {
                _actionCenterProvider.ShouldNotifyConsumer = previous;
            }
            // Notify the consumer
            NotifyNewState(_internalState);
        }

        internal void ProcessDisconnecting()
        {
            Debug.Log.Info("Disconnecting.");
            _actionCenterProvider.ShouldNotifyConsumer = false;

            // Certificates and remembered credentials are only cleared when the logout asked for
            // it. The client certificate is removed using the current login data, so this runs
            // before Logout and before the state change discards it.
            if (_removeCredentialsOnLogout)
            {
                ClearLoginSettings();
                _actionCenterProvider.AppSettings.Setup.ClearRememberMe();
            }
            Logout();
            // Notifications stay off through the switch to setup and the cleanup. Re-enabling them
            // afterwards and sending the full state gives the UI a single consistent update.
            UpdateInternalState(new SetupState(this));
            _actionCenterProvider.CleanUp();

            _actionCenterProvider.ShouldNotifyConsumer = true;
            _actionCenterProvider.SendCurrentState();
            Debug.Log.Debug($"[ProcessLogic: disconnect complete, internalstate '{_internalState}']");
        }

        /// <summary>
        /// The periodic update function for the vpn driver logic.
        /// </summary>
        public void ProcessVpnDriver(Time currentTime)
        {
            try
            {
                _vpnDriverLogic.Process(currentTime);
            }
            catch (ApiVersionIncompatibleException e)
            {
                Debug.Log.Error($"Incompatible TUN driver detected. Details: {e.Message}");
            }
            catch (VpnDriverMalfunctionException e)
            {
                Debug.Log.Error($"Error in TUN driver. Error: {e.Message}");
                // If the driver can't start we should sign out because there is nothing more we can do.
                HandleOnLogout(false, new ErrorMessage(e.Message));
            }
        }

        /// <summary>
        /// Updates _internalState to _queuedState if not null.
        /// </summary>
        private void UpdateToQueuedState()
        {
            if (_queuedState == null)
            {
                return;
            }
            Debug.Log.Debug($"Queued state '{_queuedState}']");
            if (_queuedState is DisconnectingState)
            {
                // The regular update path passes the internal state and then performs the nested update only after having exited the previous state (i.e. *after* DiscardState() has been called for DisconnectingState)
                // The following call effectively performs this evaluation as queued-state path does not honor this predetermined exit.
                _actionCenterProvider.CleanUp();
            }
            UpdateInternalState(_queuedState);
            _queuedState = null;
        }

        /// <summary>
        /// Handle the ready event.
        /// </summary>
        private void HandleOnReady(ReadyParams readyParams)
        {
            Debug.Log.Info("UI connected.");
            _shouldAutoLogin = readyParams.AutoLogin;
            // The first ready event moves the client from idle to setup on the next tick. Later
            // ready events only re-enable notifications and resend the current state.
            if (_internalState is IdleState && _queuedState == null)
            {
                _queuedState = new SetupState(this);
            }
            else
            {
                _actionCenterProvider.ShouldNotifyConsumer = true;
                _actionCenterProvider.SendCurrentState();
            }
        }

        /// <summary>
        /// Actual logout logic called if required after the last logic process loop
        /// <note>
        /// We have to wait for the last process loop to complete to avoid stale business logic variables
        /// </note>
        /// </summary>
        private void ActionCenterProviderOnCleanUpState()
        {
            //  OnCleanUpState() serves as cancellation control in the event of a timeout happening during login
            _actionCenterProvider.ShouldNotifyConsumer = true; // Enable UI notification so that the information is sent to the UI when the "Disconnecting" state is discarded and left for a while in the "Idle" state.
            // Dropping the queued state cancels a pending switch, including a queued disconnect.
            _queuedState = null;
        }

        /// <summary>
        /// Handle the logout event.
        /// </summary>
        private void HandleOnLogout(bool removeCredentials, ErrorMessage errorMessage)
        {
            // This handler only records the request. The state switch happens on the next loop
            // tick through the queued state, so sub-logics finish their current pass first.
            _actionCenterProvider.ShouldNotifyConsumer = false; // Disable UI notification so that we can clear the "Disconnecting" state and leave it in "Idle" state quickly.
            Debug.Log.Debug($"Logout request with '{removeCredentials}'");
            // Passes the credentials delete-request to return value so that ProcessLoggingIn() can tell whether credentials should be erased when LoginLogic is destroyed.
            _removeCredentialsOnLogout = removeCredentials;
            // Schedule a state switch. DisconnectingState is processed later (when it's time).
            _queuedState = new DisconnectingState(this);
            // Set error message
            _logoutErrorMessage = errorMessage;
        }

        /// <summary>
        /// Handle the shutdown event.
        /// </summary>
        private void HandleOnShutdown()
        {
            Debug.Log.Debug("Shutdown requested");
            _keepRunning = false;
            _loginLogic?.Dispose();
        }

        /// <summary>
        /// Handle the wipe data event.
        /// </summary>
        private void HandleOnWipeData()
        {
            _secureStorage.Wipe();
            _settingsManager.Wipe();
        }

        /// <summary>
        /// Handle the settings update event.
        /// </summary>
        private void HandleOnSettingsUpdate(AppSettings settings)
        {
            _settingsManager.AutoStart = settings.AutoStart;
            _settingsManager.AutoSaml = settings.AutoSaml;
        }

        /// <summary>
        /// Handle the locale change.
        /// </summary>
        private void HandleOnLocaleInvoked(string locale)
        {
            Debug.Log.Info($"Setting locale to {locale}.");
            I18NHelper.SetLanguageFromLocale(locale);
        }

        /// <summary>
        /// Trigger a new status event.
        /// This function will be deleted when the state change is possible to trigger for a new status, such as a timeout.
        /// </summary>
        public void RefreshConnectionStatus()
        {
            _updateConnectionStatus = true;
        }

        /// <summary>
        /// Update from the current state to the new state.
        /// </summary>
        private void UpdateInternalState(IInternalState newState, bool updateUi = true)
        {
            // A rejected or no-op transition leaves the state unchanged and sends nothing to the
            // UI.
            if (!_internalState.DoTransition(newState))
            {
                // Transition is not possible or has no effect
                return;
            }
            Debug.Log.Debug($"[UpdateInternalState: newLogicState '{newState}', prev '{_internalState}']");
            _internalState = newState;

            if (!updateUi)
            {
                return;
            }

            NotifyNewState(newState);
        }

        /// <summary>
        /// Notify actionCenter of new state
        /// </summary>
        /// <param name="state"></param>
        private void NotifyNewState(IInternalState state)
        {
            bool previous = _actionCenterProvider.ShouldNotifyConsumer;
            try
            {
                // The new status is always sent, even while notifications are muted, and the
                // previous setting is restored afterwards. Any error from the provider is
                // swallowed so a state change is never aborted by the UI.
                _actionCenterProvider.ShouldNotifyConsumer = true;
                // Since the logout button is only enabled in connected or idle state, notify the ui of the new connection status.
                _actionCenterProvider.ConnectionStatus = state.ConnectionStatus;
            }
            catch (Exception)
            {
            }
            _actionCenterProvider.ShouldNotifyConsumer = previous;
        }

        /// <summary>
        /// Clears user specific settings sensitive to LoginLogic and certificate.
        /// Call this for a force disconnection or when CheckAuth reports failure
        /// </summary>
        private void ClearLoginSettings()
        {
            Debug.Log.Info("Removing VPN certificate.");
            _certificateProvider.RemoveClientCertificate(_loginData.ControllerUrl);

            Debug.Log.Info("Removing credentials.");
            _secureStorage.RemoveCredentials();
        }
        public enum ConnectedSitesStatus
        {
            None, Partially, All
        }

        /// <summary>
        /// Get the sites that are included in the users entitlements.
        /// </summary>
        public ConnectedSitesStatus GetConnectedSites()
        {
            // Returns None for an empty site list as well as when no site is connected, because
            // the connected count is then zero.
            var sites = _sitesLogic.GetSites(_vpnDriverLogic.SessionDetails.Connected);
            var connections = sites.Count(service => service.Connected);
            if (connections == 0)
                return ConnectedSitesStatus.None;
            else if (connections != sites.Count)
                return ConnectedSitesStatus.Partially;
            return ConnectedSitesStatus.All;
        }

        /// <summary>
        /// Update the available sites to the user interface.
        /// </summary>
        private void UpdateAvailableSites()
        {
            var connectedServices = _sitesLogic.GetSites(_vpnDriverLogic.SessionDetails.Connected);
            connectedServices.ForEach(site =>
            {
                var token = _tokenProvider.GetEntitlementToken(site.Name);
                site.ShortName = token?.SiteInfo.ShortName;
                // A site with no entitlement token gets a null short name and a count of zero.
                site.EntitlementCount = token?.SiteEntitlements.Entitlements.Count ?? 0;
            });
            // The UI is only pushed a new site list when it differs, but the cached list is always
            // replaced so the token-derived short names and counts stay current.
            if (!Site.AreSitesEqual(connectedServices, _currentSites))
            {
                _actionCenterProvider.Sites = connectedServices;
            }
            _currentSites = connectedServices;
        }

        /// <summary>
        /// Sign out due to idle timeout.
        /// </summary>
        private void SignOutAfterIdle()
        {
            Debug.Log.Info("Signing out after staying idle.");
            // An idle sign-out keeps the stored credentials and shows a localized warning on the
            // login screen.
            HandleOnLogout(false, new ErrorMessage(I18NHelper.Localize("Warning.SignOutAfterIdle")));
        }

        /// <summary>
        /// Handle the shortcut ipc call.
        /// </summary>
        private void HandleAppShortcutLaunched(string uri, string source, bool succeeded)
        {
            if (!succeeded)
            {
                // Unsupported shortcut consumable for client consumption
                _userActionLifeCycleLogic?.Consume(new UnsupportedShortcutConsumable(source));
            }
        }

        private List<Site> _currentSites = new List<Site>();

        private bool _keepRunning = true;

        /// <summary>For the Dependency Injection</summary>
        private LoginLogicFactory _loginLogicFactory;
        /// <summary>For the Dependency Injection</summary>
        private VpnDriverLogicFactory _vpnDriverLogicFactory;
        /// <summary>For the Dependency Injection</summary>
        private UserActionLogicFactory _userActionLogicFactory;
        /// <summary>For the Dependency Injection</summary>
        private ControllerLogicFactory _controllerLogicFactory;
        /// <summary>For the Dependency Injection</summary>
        private SitesLogicFactory _sitesLogicFactory;
        /// <summary>For the Dependency Injection</summary>
        private SiteStatusProviderFactory _siteStatusProviderFactory;
        /// <summary>For the Dependency Injection</summary>
        private ClientIdleLogicFactory _clientIdleLogicFactory;
        /// <summary>For the Dependency Injection</summary>
        private ClientAppsFactory _clientAppsFactory;

        /// <summary>
        /// For life-cycle logic.
        /// </summary>
        private ControllerLogic _controllerLogic;

        /// <summary>
        /// For auto-updates
        /// </summary>
        private readonly IVersionUpdateLogic _versionUpdateLogic;

        /// <summary>
        /// The login logic.
        /// </summary>
        private LoginLogic _loginLogic;

        /// <summary>
        /// The vpn driver logic.
        /// </summary>
        private VpnDriverLogic _vpnDriverLogic;

        /// <summary>
        /// The user action logic
        /// </summary>
        private UserActionLifeCycleLogic _userActionLifeCycleLogic;

        /// <summary>
        /// For site logic.
        /// </summary>
        private SitesLogic _sitesLogic;

        /// <summary>
        /// For site status
        /// </summary>
        private SiteStatusProvider _siteStatusProvider;

        /// <summary>
        /// For the token provider.
        /// </summary>
        private readonly ITokenProvider _tokenProvider;

        /// <summary>
        /// Component responsible for all user interaction. E.g. the tray and the control center.
        /// </summary>
        private readonly IActionCenterProvider _actionCenterProvider;

        /// <summary>
        /// The provider is responsible for providing the vpn client certificate to use for tunnel setup.
        /// </summary>
        private readonly ICertificateProvider _certificateProvider;

        /// <summary>
        /// For provision of system information (MAC, device identifiers)
        /// </summary>
        private readonly ISystemInformationProvider _systemInformationProvider;

        /// <summary>
        /// The settings manager is cross platform component for storing application and user settings
        /// </summary>
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// The secure storage is cross platform component for storing user secrets
        /// </summary>
        private readonly ISecureStorage _secureStorage;

        /// <summary>
        /// The pause interface is a cross-platform interface for pausing the operation of the Logic object
        /// prior to termination. For example, it is currently used to allow on-screen logging output to
        /// remain visible when the mobile app is not connected to a VPN.
        /// </summary>
        private readonly IPlatformTools _platformTools;

        /// <summary>
        /// Check if the client should sign in after connection is ready.
        /// </summary>
        private bool _shouldAutoLogin;

        /// <summary>
        /// The setup logic
        /// </summary>
        private readonly SetupLogic _setupLogic;

        /// <summary>
        /// The client apps logic
        /// </summary>
        private ClientAppLogic _clientAppLogic;

        /// <summary>
        /// IdleLogic to handle the client will be signed out after a certain idle time.
        /// </summary>
        private IClientIdleLogic _clientIdleLogic;

        /// <summary>
        /// Wait for this amount of miliseconds before doing new process loop.
        /// </summary>
        private readonly int _processLoopWait;

        /// <summary>
        /// Internal busy state to avoid multiple logout.
        /// </summary>
        private bool _disposing;

        /// <summary>
        /// If true then remove the client certificated logout request.
        /// </summary>
        private bool _removeCredentialsOnLogout;

        /// <summary>
        /// If true then request update the connection status to the actioncenter.
        /// </summary>
        private bool _updateConnectionStatus;

        /// <summary>
        /// The current internal logic state.
        /// </summary>
        private IInternalState _internalState;

        /// <summary>
        /// The queued internal logic state.
        /// </summary>
        private IInternalState _queuedState;

        /// <summary>
        /// Private field to set Logout error message.
        /// </summary>
        private ErrorMessage _logoutErrorMessage;

        private LoginData _loginData;

        /// <summary>
        /// Returns the overall connection status derived from IVpnDriverLogic, IControllerLogic and ISitesLogic.
        /// </summary>
        public LogicStatus Status
        {
            get
            {
                var statuses = new LogicStatus[]
                {
                    _vpnDriverLogic.Status,
                    _controllerLogic.Status,
                    _sitesLogic.Status
                };
                // Reduces the three sub-logic statuses to Idle only when every one is Idle; a
                // single Working status makes the result Working. Example: Idle, Working, Idle
                // gives Working. All three sub-logics must exist, so this is only valid while
                // logged in.
                return statuses.Aggregate(LogicStatus.Idle, (acc, status) =>
                    (new LogicStatus[] {acc, status}.All(s => s == LogicStatus.Idle)) ? LogicStatus.Idle : LogicStatus.Working);
            }
        }

        private readonly bool _isPlap;
    }
}
