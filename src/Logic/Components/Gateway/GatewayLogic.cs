/*
 * Runs the login and token-update exchange with one gateway as a polled state machine. The caller
 * invokes Process repeatedly with the current time, and a reconnect timeout decides whether a pass
 * runs at all. On each pass, ProcessInternal recreates the control channel client when it is
 * absent or disconnected, and ProcessApis then starts or polls an asynchronous login or update
 * request. Token events from the token provider and the untrusted-claims consumer schedule updates
 * through shared flags, and exceptions thrown during a pass become changes to token validity, to
 * the next action or to the timeout. Dispose detaches the events and tears down the channel.
 */
using System;
using System.IO;
using Shared.Base.Exceptions;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Gateway
{
    public class GatewayLogic : IGatewayLogic
    {
        /// <summary>
        /// Receives the parsed app list each time the control channel reports an app update.
        /// </summary>
        private readonly ClientAppSource _clientAppSource;
        public LogicStatus Status { get; set; }
        public string GatewayName { get; }

        private const int TimeoutOnApiIncompatible = 30;

        private IControlChannelClient _controlChannelClient;
        /// <summary>
        /// A non-null handler means a request was started and is still being polled across Process
        /// calls; it is set back to null once its result has been read.
        /// </summary>
        private IControlChannelRequestHandler<bool> _loginRequestHandler;
        private IControlChannelRequestHandler<bool> _updateTokensRequestHandler;
        /// <summary>
        /// Set when the gateway asked for a new claims token; it blocks login in ProcessApis until
        /// HandleClaimsTokenUpdated, a SessionNotFoundException or CleanUp clears it.
        /// </summary>
        private bool _waitingClaimsTokenUpdate;
        /// <summary>
        /// Starts at Login so that the first pass with a connected channel logs in.
        /// </summary>
        private TokenActions _tokenAction = TokenActions.Login;
        /// <summary>
        /// Only DisposeControlChannel takes this lock; the other reads and writes of
        /// _controlChannelClient happen outside it.
        /// </summary>
        private readonly object _controlChannelDisposeLock = new object();
        /// <summary>
        /// Set by every token event and cleared just before a login or update request is sent, so a
        /// true value after a request completes means tokens changed while it was in flight.
        /// </summary>
        private bool _hasIncomingTokenDuringRequest;
        private readonly ITokenProvider _tokenProvider;
        private readonly IUntrustedClaimsTokenConsumer _untrustedTokenConsumer;
        private readonly IControlChannelFactory _controlChannelFactory;
        private readonly Timeout _controlChannelReconnectTimeout;
        private readonly string _siteName;
        private readonly string _gatewayDebugString;

        public GatewayLogic(string siteName, string gatewayName, IControlChannelFactory controlChannelFactory,
            ITokenProvider tokenProvider,
            IUntrustedClaimsTokenConsumer untrustedTokenConsumer,
            ClientAppSource clientAppSource, Timeout increasingTimeout)
        {
            _siteName = siteName;
            GatewayName = gatewayName;
            _clientAppSource = clientAppSource;

            _tokenProvider = tokenProvider;
            // Holds the URL host, or null when there is no URL; it appears only in log messages.
            _gatewayDebugString = (controlChannelFactory.ControlChannelUrl?.Host);
            _controlChannelFactory = controlChannelFactory;
            _controlChannelReconnectTimeout = increasingTimeout;

            // These handlers are removed only in CleanUp, so Dispose must be called for the
            // providers to stop calling into this object.
            _tokenProvider.OnClaimsTokenUpdated += HandleClaimsTokenUpdated;
            _tokenProvider.OnEntitlementTokensUpdated += HandleEntitlementTokensUpdated;

            _untrustedTokenConsumer = untrustedTokenConsumer;
            _untrustedTokenConsumer.OnUntrustedClaimsTokenUpdated += HandleUntrustedClaimsTokenUpdated;
        }

        public void AddTimeoutBuffer(int timeout)
        {
            _controlChannelReconnectTimeout.AddTimeoutBuffer(timeout);
        }

        public void ChangeTimeoutBehavior(Timeout.Behavior behavior)
        {
            _controlChannelReconnectTimeout.TimeoutBehavior = behavior;
        }

        /// <summary>
        /// Only the next action changes; the current client stays open, so the login is sent again
        /// on the existing channel once it is connected and no claims token update is awaited.
        /// </summary>
        public void ForceReconnect()
        {
            _tokenAction = TokenActions.Login;
        }

        /// <summary>
        /// Dropping the update handler means an in-flight update result is never read, and the next
        /// update pass sends a new request carrying the current tokens. A pending Login stays
        /// Login; Nothing or Update becomes Update. An in-flight login is kept, and the flag set
        /// here makes ProcessApis follow a successful login with an update.
        /// </summary>
        private void NewTokenArrived()
        {
            _hasIncomingTokenDuringRequest = true;
            _updateTokensRequestHandler = null;
            if (_tokenAction != TokenActions.Login)
            {
                _tokenAction = TokenActions.Update;
            }
        }

        private void HandleClaimsTokenUpdated(ClaimsToken claimsToken)
        {
            if (claimsToken == null)
            {
                return;
            }

            Log.Info($"New claims token [{claimsToken.Info.TokenId}] supplied for gateway '{_gatewayDebugString}'. " +
                     "Will send it.");
            NewTokenArrived();
            // Clearing the flag lets a login that was held back after a refresh or a rejection go
            // ahead on the next pass.
            _waitingClaimsTokenUpdate = false;
        }

        private void HandleEntitlementTokensUpdated(AuthorizationData authorizationData)
        {
            // Entitlement updates are ignored while the entitlement tokens are marked Expired, and
            // also when no data was supplied.
            if (_tokenProvider.EntitlementTokensValidity == TokenValidity.Expired || authorizationData == null)
            {
                return;
            }

            Log.Info($"New entitlement token supplied for gateway '{_gatewayDebugString}'. Will send it.");
            NewTokenArrived();
        }

        private void HandleUntrustedClaimsTokenUpdated(UntrustedClaimsToken untrustedClaimsToken)
        {
            if (untrustedClaimsToken == null)
            {
                return;
            }

            Log.Info($"New device claims supplied for gateway '{_gatewayDebugString}'. Will send it.");
            NewTokenArrived();
        }

        public void Dispose()
        {
            CleanUp();
        }

        private void CleanUp()
        {
            DisposeControlChannel();

            _tokenProvider.OnClaimsTokenUpdated -= HandleClaimsTokenUpdated;
            _tokenProvider.OnEntitlementTokensUpdated -= HandleEntitlementTokensUpdated;
            _untrustedTokenConsumer.OnUntrustedClaimsTokenUpdated -= HandleUntrustedClaimsTokenUpdated;

            _waitingClaimsTokenUpdate = false;
            // Clearing both flags here means no pending action survives disposal.
            _tokenAction = TokenActions.Nothing;
        }

        /// <summary>
        /// The null check makes repeated calls harmless. The app-update handler is removed before
        /// the client is disposed, and the factory's own CleanUp runs as well.
        /// </summary>
        private void DisposeControlChannel()
        {
            lock (_controlChannelDisposeLock)
            {
                if (_controlChannelClient == null)
                {
                    return;
                }

                Log.Debug("Disposing control channel client");
                _controlChannelClient.OnAppUpdate -= HandleAppUpdate;
                _controlChannelFactory.CleanUp();
                _controlChannelClient.Dispose();
                _controlChannelClient = null;
            }
        }

        public void Process(Time currentTime)
        {
            // While the reconnect timeout is still running the pass does nothing, which throttles
            // both reconnects and request polling.
            if (!_controlChannelReconnectTimeout.HasTimedOut(currentTime))
            {
                return;
            }

            try
            {
                // The timeout is activated before the work, so a pass that fails or throws leaves
                // the timeout running and the next attempt waits for it.
                _controlChannelReconnectTimeout.ActivateTimeout(currentTime, Timeout.Behavior.Normal);

                var result = ProcessInternal();

                // Continue and Success both reset the timeout so that polling can go on. Only
                // Success sets Idle; Continue leaves Status unchanged.
                if (result != ProcessResult.Failed)
                {
                    _controlChannelReconnectTimeout.Reset();

                    if (result == ProcessResult.Success)
                    {
                        Status = LogicStatus.Idle;
                    }

                    return;
                }
            }
            catch (ClaimsTokenNeedsRefreshException e)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' could not process the claims token. " +
                         $"Will refresh the token. Reason: {e.Message}");
                // NeedsRefresh is not Expired, so the channel stays up, but login waits until a
                // new claims token arrives and clears _waitingClaimsTokenUpdate.
                _tokenProvider.ClaimsTokenValidity = TokenValidity.NeedsRefresh;
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = true;
            }
            catch (NewClaimsTokenRequiredException e)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' rejected the claims token. " +
                         $"Will get a new claims token from controller. Reason: {e.Message}");
                // With both marked Expired, ProcessInternal returns Failed on every pass until the
                // provider reports another validity.
                _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = true;
            }
            catch (NewEntitlementTokenRequiredException e)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' rejected the entitlement token. " +
                         $"Will get new entitlement tokens from controller. Reason: {e.Message}");
                // The next action is left as it is; ProcessInternal returns Failed while the
                // entitlement tokens stay Expired, and HandleEntitlementTokensUpdated ignores new
                // ones during that time.
                _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
            }
            catch (ApiVersionIncompatibleException e)
            {
                Log.Error($"Incompatible API version [{e.Message}] with gateway '{_gatewayDebugString}'.");
                // The buffer extends the timeout that was just activated, so the next try after an
                // API mismatch comes later.
                _controlChannelReconnectTimeout.AddTimeoutBuffer(TimeoutOnApiIncompatible);
            }
            catch (SessionNotFoundException)
            {
                // request a reconnect
                Log.Warn($"Gateway '{_gatewayDebugString}' does not recognize us.");
                // After the reset, the next pass logs in again on the existing client, and the
                // login is not held back waiting for a claims token.
                _controlChannelReconnectTimeout.Reset();
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = false;
            }
            catch (IOException e)
            {
                Log.Warn($"Connection/request to gateway '{_gatewayDebugString}' failed. {e.Message}");
            }
            catch (Exception e) when (e is UntrustedClaimsTokenInvalidException || e is OperationFailedException)
            {
                Log.Error($"Connection to gateway '{_gatewayDebugString}' failed due to '{e.Message}'");
            }

            // Reached after a Failed result or any caught exception.
            Status = LogicStatus.Working;
        }

        private ProcessResult ProcessInternal()
        {
            // Expired tokens end the pass before the channel is touched, so no connection is
            // opened or rebuilt with tokens the gateway would reject.
            if (_tokenProvider.ClaimsTokenValidity == TokenValidity.Expired || _tokenProvider.EntitlementTokensValidity == TokenValidity.Expired)
            {
                return ProcessResult.Failed;
            }

            // A lost connection is disposed here, and the block below builds a new client in the
            // same pass.
            if (_controlChannelClient != null && _controlChannelClient.Connection == Connection.Disconnected)
            {
                Log.Warn($"Gateway connection to '{_gatewayDebugString}' is lost. Will reconnect.");
                DisposeControlChannel();
            }

            if (_controlChannelClient == null)
            {
                Log.Info($"Creating a new gateway connection to '{_gatewayDebugString}'.");
                IControlChannelClient controlChannelClient;
                try
                {
                    controlChannelClient = _controlChannelFactory.CreateControlChannelClient(this);
                }
                catch (IOException e)
                {
                    Log.Error($"Connection problem with gateway '{_gatewayDebugString}'. Reason: {e.Message}");
                    return ProcessResult.Failed;
                }
                _controlChannelClient = controlChannelClient;
                _controlChannelClient.OnAppUpdate += HandleAppUpdate;
                // Handlers from the old channel are dropped and a login is forced, since a new
                // channel starts without a session.
                _loginRequestHandler = null;
                _updateTokensRequestHandler = null;
                _tokenAction = TokenActions.Login;
            }

            return ProcessApis(_controlChannelClient);
        }

        private void HandleAppUpdate(AppsContract apps)
        {
            // Each update replaces the whole client app list with the newly parsed one.
            _clientAppSource.ClientApps = ClientAppParser.Parse(apps);
        }

        private bool ControlChannelConnected()
        {
            return (_controlChannelClient != null && _controlChannelClient.Connection == Connection.Connected);
        }

        /// <summary>
        /// If the channel is not Connected, neither step runs and Success is returned while the
        /// pending action is kept. HandleLoginRequest returns Continue, Failed or Success, and only
        /// Success goes past the early return. Example: a token event arrives while a login is in
        /// flight; the login succeeds, the incoming-token flag is still true, the action becomes
        /// Update, and the same pass starts an update request that returns Continue until its
        /// result is collected.
        /// </summary>
        private ProcessResult ProcessApis(IControlChannelClient controlChannelClient)
        {
            if (ControlChannelConnected() && _tokenAction == TokenActions.Login && !_waitingClaimsTokenUpdate)
            {
                var loginResult = HandleLoginRequest(controlChannelClient);
                if (loginResult != ProcessResult.Aborted)
                {
                    if (loginResult == ProcessResult.Failed)
                    {
                        Log.Info($"Gateway '{_gatewayDebugString}' has rejected the login request.");
                    }

                    if (loginResult != ProcessResult.Success)
                    {
                        return loginResult;
                    }

                    Log.Info($"Successfully logged into gateway '{_gatewayDebugString}'.");
                }
                // When no token arrived during the login, the login already carried the current
                // tokens, so there is nothing left to do.
                if (!_hasIncomingTokenDuringRequest)
                {
                    _tokenAction = TokenActions.Nothing;
                    return loginResult;
                }
                _tokenAction = TokenActions.Update;
            }
            if (ControlChannelConnected() && _tokenAction == TokenActions.Update)
            {
                var updateTokensResult = HandleUpdateTokensRequest(controlChannelClient);
                // Aborted means there were no tokens to send; the update is then dropped and the
                // pass ends as Success.
                if (updateTokensResult != ProcessResult.Aborted)
                {
                    if (updateTokensResult == ProcessResult.Failed)
                    {
                        Log.Info($"Gateway '{_gatewayDebugString}' has rejected the update-tokens request.");
                    }

                    if (updateTokensResult != ProcessResult.Success)
                    {
                        return updateTokensResult;
                    }

                    Log.Info($"Successfully updated tokens on gateway '{_gatewayDebugString}'.");
                    // Tokens that arrived during this update were not sent with it.
                    // NewTokenArrived has already set the action to Update and cleared the
                    // handler, so Continue makes the next pass send them.
                    if (_hasIncomingTokenDuringRequest)
                    {
                        return ProcessResult.Continue;
                    }
                }
                _tokenAction = TokenActions.Nothing;
            }

            return ProcessResult.Success;
        }

        private ProcessResult HandleLoginRequest(IControlChannelClient controlChannelClient)
        {
            // The handler is created only once per login and then polled on later passes until its
            // result is collected.
            if (_loginRequestHandler == null && !CreateLoginRequest(controlChannelClient, out _loginRequestHandler))
            {
                // With no claims token there is nothing to log in with yet; the login stays pending
                // until one arrives.
                return ProcessResult.Continue;
            }

            if (!_loginRequestHandler.ResultCollected())
            {
                return ProcessResult.Continue;
            }

            var requestHandler = _loginRequestHandler;
            // The handler is cleared before its result is read, so any later login starts a new
            // request.
            _loginRequestHandler = null;
            if (!requestHandler.GetResult())
            {
                return ProcessResult.Failed;
            }

            return ProcessResult.Success;
        }

        /// <summary>
        /// Only the claims token is required; the untrusted claims token and the entitlement token
        /// are passed through even when null. The incoming-token flag is cleared right before
        /// sending, so only tokens that arrive after this point cause a follow-up update.
        /// </summary>
        private bool CreateLoginRequest(IControlChannelClient controlChannelClient, out IControlChannelRequestHandler<bool> requestHandler)
        {
            requestHandler = null;

            var claimsToken = _tokenProvider.ClaimsToken;
            var untrustedClaimsToken = _untrustedTokenConsumer.UntrustedClaimsToken;
            var entitlementToken = _tokenProvider.GetEntitlementToken(_siteName);
            if (claimsToken == null)
            {
                _loginRequestHandler = null;
                return false;
            }

            Log.Info($"Logging in to gateway '{_gatewayDebugString}'.");
            _hasIncomingTokenDuringRequest = false;
            requestHandler = controlChannelClient.BeginLogin(claimsToken, untrustedClaimsToken, entitlementToken);
            return true;
        }

        private ProcessResult HandleUpdateTokensRequest(IControlChannelClient controlChannelClient)
        {
            // Aborted, rather than Continue, tells ProcessApis to give up the update when there
            // are no tokens at all.
            if (_updateTokensRequestHandler == null && !CreateTokenUpdateRequest(controlChannelClient, out _updateTokensRequestHandler))
            {
                return ProcessResult.Aborted;
            }

            if (!_updateTokensRequestHandler.ResultCollected())
            {
                return ProcessResult.Continue;
            }

            var requestHandler = _updateTokensRequestHandler;
            _updateTokensRequestHandler = null;
            if (!requestHandler.GetResult())
            {
                return ProcessResult.Failed;
            }

            return ProcessResult.Success;
        }

        /// <summary>
        /// Any one non-null token is enough to send an update, and the null ones are sent as null.
        /// </summary>
        private bool CreateTokenUpdateRequest(IControlChannelClient controlChannelClient, out IControlChannelRequestHandler<bool> requestHandler)
        {
            requestHandler = null;

            var claimsToken = _tokenProvider.ClaimsToken;
            var untrustedClaimsToken = _untrustedTokenConsumer.UntrustedClaimsToken;
            var entitlementToken = _tokenProvider.GetEntitlementToken(_siteName);
            if (claimsToken == null && untrustedClaimsToken == null && entitlementToken == null)
            {
                _updateTokensRequestHandler = null;
                return false;
            }

            Log.Info($"Updating tokens at gateway '{_gatewayDebugString}'.");
            _hasIncomingTokenDuringRequest = false;
            requestHandler = controlChannelClient.BeginUpdateTokens(claimsToken, untrustedClaimsToken, entitlementToken);
            return true;
        }

        /// <summary>
        /// The next request ProcessApis should make on a connected channel; Nothing means no
        /// request is due.
        /// </summary>
        private enum TokenActions
        {
            Nothing,
            Login,
            Update
        }
    }
}
