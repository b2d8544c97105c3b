/*
 * Drives a client's session with a controller. Each Process call, gated by a backoff timeout, runs
 * one pass that migrates CA certificates, advances a token-update state machine, initializes the
 * controller API, refreshes or reacquires the claims token, requests entitlement tokens, and
 * retrieves CA and VPN certificates. The _tokenUpdateStatus field carries state between passes,
 * and the Should* predicates decide which steps run in a fixed order, so one pass can chain a
 * claims update straight into an entitlement request. Most failures are logged by Process and
 * retried after the backoff, while repeated connection failures, empty entitlements and
 * on-boarding or argument errors raise OnLogout.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Http.Exceptions;
using Shared.Openssl.Exceptions;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Not thread-aware: all state is plain fields mutated by Process and by the ProviderHandler
    /// renewal callback, so callers are expected to drive it from one loop.
    /// </summary>
    public class ControllerLogic
    {
        /// <summary>
        /// Working from the start of each Process call, and Idle only once a pass has completed
        /// without an exception.
        /// </summary>
        public LogicStatus Status { get; private set; }

        /// <summary>
        /// Every call in this class passes false as the first argument together with an
        /// ErrorMessage describing why the session ends.
        /// </summary>
        public event LogoutDelegate OnLogout;
        private readonly ControllerUrl _controllerUrl;
        private readonly IdentityProvider _identityProvider;
        /// <summary>
        /// Defaults to NoUpdate, the first enum member, so a fresh instance requests nothing until
        /// a token validity changes.
        /// </summary>
        private TokenUpdateStatus _tokenUpdateStatus;
        private readonly ActionCenter _actionCenter;
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly Timeout _controllerTimeout;
        private readonly DeviceInfo _deviceInfo;
        private readonly ControllerApi _controllerApi;
        private readonly bool _isService;

        private const int MaxTokenUpdateRetries = 5;
        /// <summary>
        /// Shared by the claims and entitlement paths. It is reset to 5 on any success or 401, and
        /// decremented on each filtered IO or HTTP failure, so five consecutive failures (5, 4, 3,
        /// 2, 1, 0) trigger a logout on the fifth.
        /// </summary>
        private int _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
        /// <summary>
        /// Non-null while an interactive renewal is in progress; InternalProcess only starts a new
        /// renewal when this is null.
        /// </summary>
        private ProviderHandler _renewTokenProviderHandler;
        /// <summary>
        /// Starts true and is set back to true after every successful claims update, so the next CA
        /// certificate is fetched once per newly obtained claims token.
        /// </summary>
        private bool _checkNextCaCertificate = true;
        /// <summary>
        /// Replaced by the response of each successful claims update, so it may become null again;
        /// ClearPasswordWarning lets the UI dismiss it.
        /// </summary>
        public PasswordWarningContract PasswordWarning { get; private set; }

        /// <summary>
        /// States of the token update state machine; only InternalProcess, the Should* predicates
        /// and the renewal callbacks read or change it.
        /// </summary>
        enum TokenUpdateStatus {
            NoUpdate,
            UpdateEntitlement,
            UpdateClaimsToken,
            StartTokenRenewal,
            TokenRenewalOngoing,
            RefreshClaimsToken
        }

        public ControllerLogic(bool isService,
                               ControllerUrl controllerUrl,
                               IdentityProvider identityProvider,
                               ControllerApi controllerApi,
                               DeviceInfo deviceInfo,
                               ActionCenter actionCenter,
                               ProviderHandlerFactory providerHandlerFactory,
                               ITokenProvider tokenProvider,
                               ICertificateProvider certificateProvider)
        {
            _isService = isService;
            _controllerUrl = controllerUrl;
            _identityProvider = identityProvider;
            _controllerApi = controllerApi;
            _actionCenter = actionCenter;
            _providerHandlerFactory = providerHandlerFactory;
            _tokenProvider = tokenProvider;
            _deviceInfo = deviceInfo;
            Status = LogicStatus.Working;
            // Both validities start as Valid, so the first passes only initialize the API and
            // fetch certificates until something marks a token as stale.
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Valid;
            _tokenProvider.EntitlementTokensValidity = TokenValidity.Valid;
            _controllerTimeout = TimeoutSettings.CreateBackoffTimeout();
            _certificateProvider = certificateProvider;
        }

        public void ClearPasswordWarning()
        {
            PasswordWarning = null;
        }
        
        /// <summary>
        /// Releases the renewal handler, if one is active, and the controller API.
        /// </summary>
        public void Dispose()
        {
            _renewTokenProviderHandler?.CleanUp();
            _controllerApi.CleanUp();
        }

        public void Process(Time currentTime)
        {
            Status = LogicStatus.Working;

            // Nothing happens until the backoff timeout has elapsed, which throttles controller
            // traffic however often Process is called.
            if (!_controllerTimeout.HasTimedOut(currentTime))
            {
                return;
            }

            try
            {
                // Re-arming the timeout before doing any work means that any exception caught
                // below leaves it active, so the next attempt waits for the backoff interval.
                _controllerTimeout.ActivateTimeout(currentTime, Timeout.Behavior.Normal);

                InternalProcess(_controllerUrl, _identityProvider);

                // Reached only when the pass succeeded, so the timeout stops gating calls until
                // something re-arms it.
                _controllerTimeout.TimeoutBehavior = Timeout.Behavior.Inactive;
                
                Status = LogicStatus.Idle;
            }
            catch (CertificateInvalidException exception)
            {
                // Toggles between the two CA modes: a rejection under the old CA switches to
                // NextCaCert, which InternalProcess then migrates to, and a rejection under
                // NextCaCert falls back to NoUpdate.
                if (_certificateProvider.CertificationForceUpdate == CertificationForceUpdate.NextCaCert)
                {
                    Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted with " +
                              $"next CA. Will try with the old CA. Reason: {exception.Message}");
                    _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NoUpdate;
                }
                else
                {
                    Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted. " +
                              $"Will check next CA certificate. Reason: {exception.Message}");
                    _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
                }
            }
            catch (HttpNotAcceptableException exception)
            {
                // A 406 is not retried but surfaced to the caller as an API version
                // incompatibility, escaping Process entirely.
                throw new ApiVersionIncompatibleException(exception.Message, exception);
            }
            catch (HttpPreconditionFailedException)
            {
                Log.Info($"On-boarding failure during claims token renewal at '{_controllerUrl}'. Will logout.");
                // Catch clauses are tried in order, so the on-boarding and 500 cases are handled
                // here before the general HttpException handler below.
                OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.OnBoardingRequired));
            }
            catch (HttpInternalServerError exception)
            {
                Log.Error($"Internal Server Error (HTTP 500) received from controller '{_controllerUrl}'. Message: {exception.Message}");
            }
            catch (HttpException exception)
            {
                Log.Error($"Request to controller '{_controllerUrl}' has been rejected. Reason: {exception.Message}");
            }
            catch (IOException exception)
            {
                Log.Error($"Connection to controller '{_controllerUrl}' has failed. Reason: {exception.Message}");
            }
            catch (FormatException exception)
            {
                Log.Error($"JSON parsing error. {exception}");
            }
        }

        /// <summary>
        /// timeLeft is the claims token's revocation time as reported by the token provider and is
        /// passed through unchanged to the handler.
        /// </summary>
        private void StartTokenRenewal(int timeLeft)
        {
            _renewTokenProviderHandler = _providerHandlerFactory.
                                         CreateProviderHandler(_actionCenter,
                                                               _identityProvider);
            
            // When the handler completes, the identity provider takes over its settings and the
            // next pass sends a claims token update with them.
            _renewTokenProviderHandler.RenewToken(timeLeft, () =>
            {
                _identityProvider.CopySettings(_renewTokenProviderHandler.Provider);
                _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
            }, true);

            // If AutoSaml is on and using a non-local provider, try to auto-login to any available SAML provider
            if (_actionCenter.AppSettings.AutoSaml && !(_identityProvider is CredentialProvider))
            {
                // Second renewal attempt on the same handler with false as the last argument; its
                // callback has the same effect as the first.
                _renewTokenProviderHandler.RenewToken(timeLeft, () =>
                {
                    _identityProvider.CopySettings(_renewTokenProviderHandler.Provider);
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }, false);
            }
        }

        /// <summary>
        /// Steps run in a fixed order and each reads the status left by the previous one, so
        /// reordering them would change which requests one pass can make.
        /// </summary>
        private void InternalProcess(ControllerUrl controllerUrl, IdentityProvider selectedProvider)
        {
            // After a successful migration to the next CA, the claims token is marked Expired,
            // which sends the state machine below into reacquiring it in this same pass.
            if (_certificateProvider.CertificationForceUpdate == CertificationForceUpdate.NextCaCert)
            {
                if (_controllerApi.MigrateNextCaCertificate(controllerUrl))
                {
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                }
            }

            // The null check stops a second renewal while one is running; after a 401 the handler
            // is kept, so the state stays StartTokenRenewal without opening another one.
            if (_tokenUpdateStatus == TokenUpdateStatus.StartTokenRenewal &&
                _renewTokenProviderHandler == null)
            {
                _tokenUpdateStatus = TokenUpdateStatus.TokenRenewalOngoing;
                // Requires a claims token to exist here, since its Info.TokenId is read without a
                // null check.
                int timeLeft = _tokenProvider.GetRevocationTime(_tokenProvider.ClaimsToken.Info.TokenId);
                StartTokenRenewal(timeLeft);
            }

            // New work is only chosen from NoUpdate, so an update already in progress is never
            // overridden. NeedsRefresh tries a cheap refresh; otherwise providers needing UI start
            // interactive renewal and the rest re-authenticate directly.
            if (_tokenProvider.ClaimsTokenValidity != TokenValidity.Valid &&
                _tokenUpdateStatus == TokenUpdateStatus.NoUpdate)
            {
                // Need to update the claims token.
                if (_tokenProvider.ClaimsTokenValidity == TokenValidity.NeedsRefresh)
                {
                    _tokenUpdateStatus = TokenUpdateStatus.RefreshClaimsToken;
                }
                else
                {
                    _tokenUpdateStatus = selectedProvider.RequireUiAction
                                            ? TokenUpdateStatus.StartTokenRenewal
                                            : TokenUpdateStatus.UpdateClaimsToken;
                }
            }

            // Checked after the claims branch, so a claims problem takes priority and entitlements
            // are only requested when no other update is pending.
            if (_tokenProvider.EntitlementTokensValidity != TokenValidity.Valid &&
                _tokenUpdateStatus == TokenUpdateStatus.NoUpdate)
            {
                // We have no active entitlement token, but a valid claims token. 
                _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;
            }

            // Initialization needs both a URL and a CA certificate; without the CA the API stays
            // uninitialized and every step below is skipped.
            if (ShouldInitialize())
            {
                Log.Info("Initializing controller client.");

                // Initialize the controller API.
                _controllerApi.ReinitializeFetcher(controllerUrl, maxApiVersion: 4);

                // The pass ends after initialization, so token work starts on the next Process
                // call once the backoff allows it.
                return;
            }

            // On any failure the branch sets UpdateClaimsToken, so the full claims update just
            // below runs in the same pass.
            if (ShouldRefreshClaimsToken(_identityProvider))
            {
                // Refresh the claims token.
                Log.Info("Refreshing claims token.");
                try
                {
                    ClaimsToken refreshToken = _controllerApi.CoreApi.RefreshClaimsToken(_tokenProvider.ClaimsToken);
                    Log.Info($"Refresh succeeded. Claims Token: [{refreshToken.Info}]");
                    _tokenProvider.ClaimsToken = refreshToken;
                    // Going straight to NoUpdate skips the entitlement request, as the refreshed
                    // token replaces the old one without a new entitlement fetch.
                    _tokenUpdateStatus = TokenUpdateStatus.NoUpdate;
                }
                catch (HttpNotFoundException)
                {
                    Log.Info("Controller doesn't support claims token refresh. Will get a new one.");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (HttpUnauthorizedException)
                {
                    Log.Info("Controller didn't accept the claims token either. Will get a new one.");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (HttpException exception)
                {
                    Log.Warn("Unexpected HTTP response from the controller while refreshing the claims token. " +
                             $"Reason: {exception.Message}");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
            }

            // Runs after a direct UpdateClaimsToken decision, a failed refresh, or a completed
            // interactive renewal.
            if (ShouldUpdateClaimsToken(_identityProvider))
            {
                // Update the claims token.
                try
                {
                    PostAuthenticationResponse postAuthenticationResponse =
                        _controllerApi.UpdateClaimsToken(_deviceInfo, selectedProvider); 
                    PasswordWarning = postAuthenticationResponse.PasswordWarning;
                    // A success clears the failure budget, closes any renewal handler and arms
                    // both the entitlement request and the next CA check for this same pass.
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;
                    _checkNextCaCertificate = true;
                    _renewTokenProviderHandler?.CleanUp();
                    _renewTokenProviderHandler = null;
                }
                catch (HttpUnauthorizedException)
                {
                    // Credentials were rejected rather than the connection failing, so the retry
                    // budget is restored and the user is asked to re-authenticate; the existing
                    // handler shows the failure message.
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
                    Log.Warn($"Authentication to '{controllerUrl}' failed while renewing claims token. " +
                             "Prompting user to re-authenticate.");
                    _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;
                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(_identityProvider.AuthenticationFailureMessage));
                }
                catch (ArgumentException exception)
                {
                    // Treated as unrecoverable: the user is logged out and the pass stops before
                    // entitlements or certificates are touched.
                    Log.Warn($"Claims token update failed. {exception.Message}");
                    OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.PleaseContactYourAdministrator +
                        $" ({exception.Message})"));
                    return;
                }
                catch (Exception exception) when (exception is CryptographicException
                                                  // This is very hacky. But currently there is no good way of determining whether the
                                                  // controller has a certificate that we don't trust. This is the only way we
                                                  // know that SAML has been used.
                                                  || exception is HttpSeeOtherException)
                {
                    Log.Info($"Authentication to '{controllerUrl}' has been redirected to an external SAML provider while renewing claims token. " +
                              "Prompting user to re-authenticate.");
                    // Both cases fall back to interactive renewal, and the exception message is
                    // shown through the handler if one exists.
                    _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;
                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(exception.Message));
                }
                catch (Exception exception) when (!_isService &&
                                                  _tokenProvider.ClaimsTokenValidity == TokenValidity.Expired &&
                                                  (exception is IOException || exception is HttpException))
                {
                    // The filter limits retry counting to clients whose claims token is already
                    // Expired; a service or an only stale token lets the exception go straight to
                    // Process's handlers. The rethrow below reaches Process, which logs it and
                    // leaves the backoff armed.
                    --_tokenUpdateRetriesLeft;
                    if (_tokenUpdateRetriesLeft <= 0)
                    {
                        Log.Info($"Claims token could not be updated after {MaxTokenUpdateRetries} retries. Logging out.");
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.ControllerConnectionError));
                    }

                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(exception.Message));

                    // Throw again to make sure the Gui layer gets notified about the communication breakdown.
                    throw;
                }
            }

            if (ShouldUpdateEntitlementToken())
            {
                // We have a valid claims token. We can use it to request an entitlement token.
                try
                {
                    // The entitlement request relies on the claims token held by the token
                    // provider, which the predicate has checked for null.
                    EntitlementTokenResponse response = _controllerApi.UpdateEntitlementTokens();

                    // Log out the user if there are no entitlement tokens.
                    if (response.Tokens.Count == 0)
                    {
                        // An empty token list ends the session immediately, without resetting the
                        // retry budget or changing the state.
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.NoEntitlementToken));
                        return;
                    }
                    
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;

                    // Only UpdateEntitlement is cleared; the predicate admits no other state, so
                    // after a success the machine always returns to idle.
                    if (_tokenUpdateStatus == TokenUpdateStatus.UpdateEntitlement)
                    {
                        _tokenUpdateStatus = TokenUpdateStatus.NoUpdate;
                    }
                }
                catch (HttpUnauthorizedException)
                {
                    // A 401 means the claims token is no longer accepted, so it is marked Expired
                    // and a claims update runs in this same pass before the entitlement request is
                    // retried on a later pass.
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
                    Log.Info($"Entitlement token request to controller '{controllerUrl}' has been rejected. " +
                              "Claims token will be updated.");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (Exception exception) when (!_isService &&
                                                  _tokenProvider.EntitlementTokensValidity == TokenValidity.Expired &&
                                                  (exception is IOException || exception is HttpException))
                {
                    // Same budget and filter as the claims path, but keyed on the entitlement
                    // validity; the rethrown exception is logged by Process.
                    --_tokenUpdateRetriesLeft;

                    if (_tokenUpdateRetriesLeft <= 0)
                    {
                        Log.Info($"Entitlement token could not be renewed after {MaxTokenUpdateRetries} retries. Logging out.");
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.ControllerConnectionError));
                    }

                    // Throw again to make sure the Gui layer gets notified about the communication breakdown.
                    throw;
                }
            }

            // Uses the current claims token to authenticate the CA retrieval; the flag is cleared
            // only after the call returns, so a throwing retrieval is retried on a later pass.
            if (ShouldCheckNextCaCertificate())
            {
                _certificateProvider.RetrieveNextCaCertificate(controllerUrl, _controllerApi.CoreApi,
                                                               _tokenProvider.ClaimsToken);
                _checkNextCaCertificate = false;
            }

            // Runs last so that a claims token obtained earlier in the pass can be used for the
            // VPN certificate request.
            if (ShouldUpdateVpnCertificate())
            {
                _controllerApi.UpdateVpnCertificate(_controllerUrl);
            }
        }

        /// <summary>
        /// True only on passes before the API is initialized, which makes initialization a one-time
        /// step that blocks all other token work.
        /// </summary>
        private bool ShouldInitialize()
        {
            return !_controllerApi.IsInitialized &&
                   _controllerUrl != null &&
                   _certificateProvider.CaCertificate != null;
        }

        /// <summary>
        /// Like ShouldUpdateClaimsToken, it refuses to act without an initialized API and a
        /// provider, leaving the state pending for a later pass.
        /// </summary>
        private bool ShouldRefreshClaimsToken(IdentityProvider selectedProvider)
        {
            if (!_controllerApi.IsInitialized ||
                selectedProvider == null)
            {
                return false;
            }

            return _tokenUpdateStatus == TokenUpdateStatus.RefreshClaimsToken;
        }

        private bool ShouldUpdateClaimsToken(IdentityProvider selectedProvider)
        {
            if (!_controllerApi.IsInitialized ||
                selectedProvider == null)
            {
                return false;
            }

            return _tokenUpdateStatus == TokenUpdateStatus.UpdateClaimsToken;
        }

        /// <summary>
        /// Needs a claims token object, but not a Valid one; the controller's 401 is what sends an
        /// unusable token back to the claims update.
        /// </summary>
        private bool ShouldUpdateEntitlementToken()
        {
            if (!_controllerApi.IsInitialized ||
                _tokenProvider.ClaimsToken == null)
            {
                return false;
            }

            return _tokenUpdateStatus == TokenUpdateStatus.UpdateEntitlement;
        }

        /// <summary>
        /// Requests a VPN certificate when none is held or one is forced, provided the API is
        /// initialized and a claims token exists.
        /// </summary>
        private bool ShouldUpdateVpnCertificate()
        {
            if (_controllerApi.IsInitialized)
            {
                if (_certificateProvider.VpnCertificate == null ||
                    _certificateProvider.CertificationForceUpdate == CertificationForceUpdate.VpnCert)
                {
                    if (_tokenProvider.ClaimsToken != null)
                    {
                        // NeedsRefresh still counts as usable here; only an Expired token blocks
                        // the VPN request.
                        return _tokenProvider.ClaimsTokenValidity != TokenValidity.Expired;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fires at most once per claims token acquisition because of _checkNextCaCertificate, and
        /// only once the API and a claims token are available.
        /// </summary>
        private bool ShouldCheckNextCaCertificate()
        {
            if (!_controllerApi.IsInitialized ||
                _tokenProvider.ClaimsToken == null)
            {
                return false;
            }

            return _checkNextCaCertificate;
        }
    }
}
