/*
 * Drives a client's login against a controller and turns nearly every lower-level failure (HTTP,
 * IO, certificate, JSON) into an ErrorMessageException that carries a display message.
 * InitializeController sets the controller URL, retrieves and checks the CA certificate, and
 * resolves the identity provider. Login then runs three steps in order: claims token, entitlement
 * tokens, VPN certificate. The fields _controllerUrl, _identityProvider and _deviceInfo are the
 * shared state, and IsOperationValid guards each step against running before they are set. So
 * InitializeController must come before Login, and Login before the OTP calls. When the controller
 * asks for a second factor, InitializeOnBoardingOtpSeed and ValidateOnBoardingOtp finish the
 * login; CleanUp resets all state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Openssl.Exceptions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller
{
    public class ControllerLoginApi : IControllerLoginApi
    {
        /// <summary>
        /// Set by SetNewController, even when that call later fails, and set back to null only by
        /// CleanUp; a null value makes every guarded operation throw.
        /// </summary>
        private ControllerUrl _controllerUrl;
        /// <summary>
        /// Together with _deviceInfo, assigned only at the start of Login from its LoginData and
        /// not reset when the login fails.
        /// </summary>
        private IdentityProvider _identityProvider;
        private DeviceInfo _deviceInfo;
        private readonly ControllerApi _controllerApi;
        private readonly ICertificateProvider _certificateProvider;
        private readonly ISecureStorage _secureStorage;
        private readonly ITokenProvider _tokenProvider;

        public ControllerLoginApi(ControllerApi controllerApi, ICertificateProvider certificateProvider,
            ISecureStorage secureStorage, ITokenProvider tokenProvider)
        {
            _controllerApi = controllerApi;
            _certificateProvider = certificateProvider;
            _secureStorage = secureStorage;
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// Drops the claims token, the authorization data and the certificate provider's login
        /// tokens, so a failed login leaves none of them set.
        /// </summary>
        private void CleanLoginTokens()
        {
            _tokenProvider.ClaimsToken = null;
            _tokenProvider.AuthorizationData = null;
            _certificateProvider.CleanLoginTokens();
        }

        /// <summary>
        /// Reports problems by throwing InvalidOperationException, not by returning a value. The
        /// default checks only the URL, which is enough for Login because Login assigns the other
        /// two fields itself. Steps that use the identity provider or device info pass checkAll =
        /// true.
        /// </summary>
        private void IsOperationValid(bool checkAll = false)
        {
            if (_controllerUrl == null)
            {
                Log.Error("Login called without Controller URL.");
                throw new InvalidOperationException();
            }

            if (!checkAll) return;

            if (_identityProvider == null)
            {
                Log.Error("Login called without Identity Provider.");
                throw new InvalidOperationException();
            }

            if (_deviceInfo == null)
            {
                Log.Error("Login called without Device Info.");
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// True only when all three fields are set and the API reports that it is initialized.
        /// Login assigns the fields before it tries anything, so this alone does not show that a
        /// login succeeded.
        /// </summary>
        public bool IsControllerInitialized()
        {
            return _controllerUrl != null && _identityProvider != null && _deviceInfo != null &&
                   _controllerApi.IsInitialized;
        }

        public void InitializeController(ControllerUrl controllerUrl, string caFingerprint,
            string identityProviderName, out IdentityProvider identityProvider, out string newCertificate)
        {
            // newCertificate comes back non-null only when RetrieveCaCertificate returned a
            // certificate and the CoreApi accepted it; after a CA migration it is null.
            SetNewController(controllerUrl, out newCertificate);

            // Verify the CA fingerprint if there's a new certificate
            if (newCertificate != null)
            {
                // The fingerprint string is compared exactly, so caFingerprint must use the same
                // case and separators as the provider's output. When no new certificate was
                // returned, the stored CA is used without this check.
                if (OpenSslProvider.GetCertificateFingerprintSha256(newCertificate) != caFingerprint)
                {
                    Log.Info("CA fingerprint does not match the one from the URL.");
                    throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, false);
                }

                Log.Info("CA fingerprint verified.");
            }

            // The identity provider lookup runs only after the certificate step has succeeded,
            // because any failure above throws first.
            identityProvider = FetchIdentityProvider(identityProviderName);
            Log.Info($@"Identity Provider {identityProviderName} found.");
        }

        /// <summary>
        /// Assigns the URL, fetches the CA certificate and initializes the CoreApi with it. Every
        /// failure is mapped to an ErrorMessageException with a message that fits the cause.
        /// </summary>
        private void SetNewController(ControllerUrl controllerUrl, out string newCertificate)
        {
            _controllerUrl = controllerUrl;
            Log.Debug($@"[SetControllerUrl: hostInfo '{controllerUrl}']");

            try
            {
                // A null result means the certificate already held by the certificate provider is
                // used (see the ?? below).
                newCertificate = _certificateProvider.RetrieveCaCertificate(controllerUrl, _controllerApi.CoreApi,
                    _secureStorage);

                try
                {
                    _controllerApi.CoreApi.Initialize(controllerUrl, newCertificate ?? _certificateProvider.CaCertificate);
                }
                catch (CertificateInvalidException)
                {
                    // Clearing the certificate makes InitializeController skip the fingerprint
                    // check, because the CA in use now comes from the migration, not from this
                    // retrieval.
                    newCertificate = null;

                    // MigrateNextCaCertificate gets one chance to switch to the next CA; if it
                    // returns false the controller counts as presenting an invalid certificate.
                    if (!_controllerApi.MigrateNextCaCertificate(controllerUrl))
                    {
                        throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, true);
                    }
                }
            }
            catch (ApiVersionIncompatibleException exception)
            {
                newCertificate = null;
                Log.Error($@"Incompatible API version with controller '{controllerUrl}'. Details: {exception.Message}]");
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError, false);
            }
            catch (CertificateInvalidException exception)
            {
                // Reached when RetrieveCaCertificate or MigrateNextCaCertificate throws a
                // certificate exception; the inner handler only covers Initialize.
                Log.Error(
                    $@"SSL certificate of controller '{controllerUrl}' was not accepted even with the next CA. Details: {exception.Message}");
                throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, true);
            }
            catch (HttpException exception)
            {
                // A status below the internal-server-error code (for example 404) means the host
                // answered but refused the API, so it is reported as not being a controller; 500
                // and above become an internal error.
                if (exception.StatusCode < HttpResponseCode.HttpServerInternalError)
                {
                    Log.Error(
                        $@"Request to controller '{_controllerUrl}' during provider name retrieval has been rejected with {exception.StatusCode}.");
                    throw new ErrorMessageException(DisplayMessages.NotAController, false);
                }

                Log.Error($@"Request to controller '{controllerUrl}' during CA certificate retrieval." +
                          $@" Reason: (HTTP {exception.StatusCode}) {exception.Message}");

                throw new ErrorMessageException(DisplayMessages.InternalError, false);
            }
            catch (IOException exception)
            {
                Log.Error($@"First connection to controller '{controllerUrl}' has failed. Details: {exception.Message}");
                // The IO exception's own message is shown to the user as it is.
                throw new ErrorMessageException(exception.Message, false);
            }
        }

        /// <summary>
        /// First looks the provider up by its name, then fetches it by display name; only when both
        /// return null does it raise InvalidIdentityProvider. Only HttpException is caught, so that
        /// ErrorMessageException reaches the caller unchanged.
        /// </summary>
        private IdentityProvider FetchIdentityProvider(string identityProviderName)
        {
            try
            {
                var provider = _controllerApi.FindIdentityProviderByName(identityProviderName);
                if (provider == null)
                {
                    provider = _controllerApi.FetchIdentityProviderByDisplayName(identityProviderName);
                    if (provider == null)
                    {
                        Log.Info($@"Identity Provider {identityProviderName} could not be found.");
                        throw new ErrorMessageException(DisplayMessages.InvalidIdentityProvider, false);
                    }
                }

                return provider;
            }
            catch (HttpException exception)
            {
                if (exception.StatusCode < HttpResponseCode.HttpServerInternalError)
                {
                    Log.Error(
                        $@"Request to controller '{_controllerUrl}' during provider name retrieval has been rejected with {exception.StatusCode}.");
                    throw new ErrorMessageException(DisplayMessages.NotAController, false);
                }

                Log.Error($@"Request to controller '{_controllerUrl}' during provider name retrieval." +
                          $@" Reason: (HTTP {exception.StatusCode}) {exception.Message}");

                throw new ErrorMessageException(DisplayMessages.InternalError, false);
            }
        }

        public void Login(LoginData loginData, AuthenticationDisplayMessages displayMessages)
        {
            // Only the URL is checked here, because provider and device info come from loginData
            // just below.
            IsOperationValid();

            _identityProvider = loginData.IdentityProvider;
            _deviceInfo = loginData.DeviceInfo;
            Log.Info($@"Logging in using '{_identityProvider.Name}'.");

            try
            {
                // The steps run strictly in this order and the first exception stops the rest. The
                // two later steps call IsOperationValid(true), which passes because the fields
                // were just assigned.
                LoginController(loginData, displayMessages);
                RetrieveEntitlementToken(loginData);
                UpdateVpnToken();

                Log.Debug("Successfully retrieved all tokens during login.");
            }
            catch (ErrorMessageException)
            {
                Log.Debug("Failed to login.");

                // Each handler clears the login tokens before it rethrows, so a partial login (for
                // example claims obtained but no entitlement) never persists.
                CleanLoginTokens();
                throw;
            }
            catch (ApiVersionIncompatibleException exception)
            {
                Log.Error(
                    $@"Incompatible API version with controller '{_controllerUrl}' on login. Details: {exception.Message}]");
                CleanLoginTokens();
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError, false);
            }
            catch (HttpSeeOtherException exception)
            {
                Log.Info($@"Redirection to an external identity provider is received. URL: {exception.Location}");
                // The redirect location is handed to the identity provider before the exception is
                // rethrown, so the caller can carry on with the external provider.
                _identityProvider.SeeOther(exception.Location);
                CleanLoginTokens();
                throw;
            }
            catch (OnBoardingOtpException)
            {
                Log.Info("Two factor authentication required for on-boarding.");
                CleanLoginTokens();
                throw;
            }
            catch (CertificateInvalidException exception)
            {
                Log.Error($@"SSL certificate of controller '{_controllerUrl}' is not accepted. Reason: {exception.Message}");
                CleanLoginTokens();
                throw new ErrorMessageException(exception.Message, false);
            }
        }

        private void LoginController(LoginData loginData, AuthenticationDisplayMessages authenticationDisplayMessage)
        {
            Log.Info($@"Authenticating for the first time. {loginData.IdentityProvider.Name}");

            // Drops the certificate provider's login tokens before the claims request, so the
            // request does not start with tokens from an earlier login.
            _certificateProvider.CleanLoginTokens();

            try
            {
                var response = _controllerApi.UpdateClaimsToken(loginData.DeviceInfo, loginData.IdentityProvider);

                if (response.PasswordWarning != null)
                {
                    // The consumables list is created lazily; a response without a password
                    // warning leaves it unchanged.
                    loginData.Consumables ??= new List<IConsumable>();
                    loginData.Consumables.Add(new PasswordWarningConsumable(response.PasswordWarning.Message,
                        response.PasswordWarning.Expires));
                }
            }
            catch (CertificateInvalidException)
            {
                // One retry after migrating to the next CA. If the migration fails, the original
                // certificate exception goes up to Login, which reports it.
                if (!_controllerApi.MigrateNextCaCertificate(_controllerUrl))
                {
                    throw;
                }
                _controllerApi.UpdateClaimsToken(loginData.DeviceInfo, loginData.IdentityProvider);
            }
            catch (HttpSeeOtherException)
            {
                // Rethrown unchanged so Login can pass the redirect location to the identity
                // provider; it is not turned into a generic internal error.
                throw;
            }
            catch (HttpNotAcceptableException exception)
            {
                // HTTP 406 is treated as an API version mismatch; Login maps it to
                // ApiIncompatibleError.
                throw new ApiVersionIncompatibleException(exception.Message, exception);
            }
            catch (IOException exception)
            {
                Log.Error($@"Connection to controller '{_controllerUrl}' during login has failed. Reason: {exception.Message}");
                throw new ErrorMessageException(exception.Message, false);
            }
            catch (HttpUnauthorizedException)
            {
                Log.Warn($@"Authentication to '{_controllerUrl}' failed on first login.");
                Log.Warn(authenticationDisplayMessage.AuthenticationFailed);
                throw new ErrorMessageException(authenticationDisplayMessage.AuthenticationFailed, true);
            }
            catch (HttpPreconditionFailedException exception)
            {
                // The 412 body says whether on-boarding needs an OTP. If it does,
                // OnBoardingOtpException carries the OTP message up through Login so the caller
                // can run the OTP flow. Otherwise on-boarding simply failed.
                var preconditionFailedResponse =
                    Serializer.ToObject<OnBoardingRestErrorContract>(exception.Body, null);

                if (preconditionFailedResponse.OtpRequired)
                {
                    throw new OnBoardingOtpException
                    {
                        OtpMessage = preconditionFailedResponse.OtpMessage
                    };
                }

                Log.Warn($@"On-boarding failed on the controller '{_controllerUrl}'. " +
                         preconditionFailedResponse.Message);

                throw new ErrorMessageException(DisplayMessages.OnBoardingFailedError, false);
            }
            catch (HttpException exception)
            {
                // Any other HTTP status ends up here, so the handlers above must stay ahead of
                // this one.
                Log.Error(
                    $@"Request to controller '{_controllerUrl}' during login has been rejected. Reason: (HTTP {exception.StatusCode}) {exception.Message}");

                throw new ErrorMessageException(DisplayMessages.InternalError, false);
            }
            catch (CryptographicException exception)
            {
                // Invalid private key is provided, notify the user 
                // for an invalid authentication attempt.
                throw new ErrorMessageException(exception.Message, false);
            }

            // This is required in case the SSL key on the device turns invalid (i.e. the device certificate is replaced 
            // on the controller). The controller would not send a 401 in such case but just redirect the authentication
            // request back to the identity provider which would initiate another login, but, at that time, the invalid 
            // SSL Key will cause an ArgumentException in the SslClientProvider's GeneratePfxCertificate(). 
            catch (ArgumentException exception)
            {
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator +
                                                $@" ({exception.Message})", true);
            }
            catch (FormatException exception)
            {
                // Raised by JSON parsing of a response; the user only sees a generic
                // contact-administrator message.
                Log.Error($@"JSON parsing error. {exception}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator, true);
            }
        }

        /// <summary>
        /// Needs all three fields, so it only works after Login has set the provider and device
        /// info. Zero tokens counts as a failure (NoEntitlementToken), and the message of the day
        /// is only collected when at least one token arrived.
        /// </summary>
        public void RetrieveEntitlementToken(LoginData loginData)
        {
            IsOperationValid(true);
            try
            {
                Log.Info("Getting entitlement tokens for the first time.");

                var authorizationData = _controllerApi.UpdateEntitlementTokens();

                if (authorizationData.Tokens.Count > 0)
                {
                    Log.Debug("Successfully retrieved entitlement token(s) during login.");
                    ParseMotd(loginData, authorizationData);
                }
                else
                {
                    Log.Info("No entitlement token could be retrieved during login.");
                    throw new ErrorMessageException(DisplayMessages.NoEntitlementToken, false);
                }
            }
            catch (IOException exception)
            {
                Log.Error($@"Retrieving new entitlement token from '{_controllerUrl}' during login has failed. " +
                          $@"Reason: {exception.Message}");
                throw new ErrorMessageException(exception.Message, false);
            }
            catch (HttpLicenseException)
            {
                // Caught ahead of the general HttpException handler so that reaching the license
                // limit gets its own message.
                Log.Warn($@"The user license limit has been reached on the controller '{_controllerUrl}'.");
                throw new ErrorMessageException(DisplayMessages.LicenseError, false);
            }
            catch (HttpException exception)
            {
                Log.Error($@"Retrieving entitlement token from controller '{_controllerUrl}' during login has been " +
                          $@"rejected. Reason: (HTTP {exception.StatusCode}) {exception.Message}");

                // Unlike LoginController, this shows the HTTP exception's message directly, not a
                // generic display message.
                throw new ErrorMessageException(exception.Message, false);
            }
            catch (FormatException exception)
            {
                Log.Error($@"JSON parsing error. {exception}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator, true);
            }
        }

        private void ParseMotd(LoginData loginData, AuthorizationData authorizationData)
        {
            // A null or empty message adds nothing, and no list is created.
            if (!string.IsNullOrEmpty(authorizationData.MessageOfTheDay))
            {
                loginData.Consumables ??= new List<IConsumable>();
                loginData.Consumables.Add(MotdConsumable.GetFullScreen(authorizationData.MessageOfTheDay));
            }
        }

        /// <summary>
        /// A false result from UpdateVpnCertificate is reported as LoginFailed; transport and HTTP
        /// errors keep their own messages.
        /// </summary>
        private void UpdateVpnToken()
        {
            IsOperationValid(true);
            try
            {
                Log.Info("Updating vpn certificate.");
                if (_controllerApi.UpdateVpnCertificate(_controllerUrl))
                {
                    Log.Debug("Successfully retrieved vpn certificate during login.");
                }
                else
                {
                    Log.Info("Vpn certificate could not be retreived during login.");
                    throw new ErrorMessageException(DisplayMessages.LoginFailed, false);
                }
            }
            catch (IOException exception)
            {
                Log.Error($@"Retrieving vpn certificate from controller '{_controllerUrl}' during login has failed. " +
                          $@"Reason: {exception.Message}");
                throw new ErrorMessageException(exception.Message, false);
            }
            catch (HttpException exception)
            {
                Log.Error($@"Retrieving vpn certificate from controller '{_controllerUrl}' during login has been " +
                          $@"rejected. Reason: (HTTP {exception.StatusCode}) {exception.Message}");

                throw new ErrorMessageException(exception.Message, false);
            }
        }

        /// <summary>
        /// Validates On-boarding OTP and authenticates with the controller.
        /// </summary>
        public void ValidateOnBoardingOtp(IOtpSeed seed, string otp, ref bool canceled)
        {
            // Uses the fields set by Login, so it is only valid after a login attempt that stopped
            // with OnBoardingOtpException.
            IsOperationValid(true);
            Log.Info("Sending on-boarding OTP to controller.");

            try
            {
                // For a push OTP that asks to send the password, the stored credential password
                // replaces otp. With a provider that is not a CredentialProvider, otp stays as
                // given.
                if ((seed as PushOtp)?.SendPassword ?? false)
                {
                    if (_identityProvider is CredentialProvider provider)
                    {
                        otp = provider.Credentials.Password;
                    }
                }
                
                // The state is non-null only for a RADIUS challenge; the timeout is passed as 0
                // when the seed has none.
                var state = (seed as RadiusChallenge)?.State;

                {
                    var response =
                        _controllerApi.CoreApi.OnBoardWithOtp(_identityProvider, _deviceInfo, otp, state,
                            (seed as OtpSeedWithTimeout)?.Timeout ?? 0);
                    // The key includes the device id; it is null when the identity provider needs
                    // no on-boarding.
                    var cookieKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(
                        _certificateProvider.CaCertificate, _identityProvider,
                        _deviceInfo, true);

                    // User canceled the OTP authentication after sending it, accept the on board cookie but discard the rest.
                    if (canceled && cookieKey != null)
                    {
                        Log.Info("On-boarding with OTP succeeded but the user had canceled the OTP. " +
                                 "Discarding the authentication response but storing the on-boarding cookie.");

                        // Only the cookie is kept. If the user canceled but the cookie key is
                        // null, execution falls through to the normal post-authentication below.
                        _secureStorage.StoreOnBoardingCookie(cookieKey, response.OnBoardingCookie);
                        return;
                    }

                    Log.Info("Successfully on-boarded with OTP.");

                    // Hands the on-boarding response and cookie key to the API to finish
                    // authentication.
                    _controllerApi.HandlePostAuthentication(response, cookieKey);
                }
            }
            catch (IOException exception)
            {
                Log.Error($@"Connection to controller during on-boarding OTP authentication has failed. Reason: {exception.Message}");
                throw new ErrorMessageException(exception.Message, false);
            }
            catch (HttpException exception) when (!(exception is HttpPreconditionFailedException))
            {
                // The filter leaves HttpPreconditionFailedException out, so a 412 leaves this
                // method untranslated.
                string message = null;

                // Only a 401 body is parsed for a server message. For any other status, or a body
                // that is no error contract, the message stays null.
                if (exception.StatusCode == HttpResponseCode.HttpClientUnauthorized) // Unauthorized
                {
                    // e.g. RADIUS failed access
                    try
                    {
                        var errorContent = Serializer.ToObject<ControllerErrorContract>(exception.Body, null);
                        message = errorContent?.Message;
                    }
                    catch (FormatException)
                    {
                    }
                }

                // During a RADIUS challenge, a 401 or 500 raises RadiusReinitializeException with
                // any server message in place of the usual OTP error.
                if (!string.IsNullOrEmpty((seed as RadiusChallenge)?.State))
                {
                    // The controller returns HTTP 401 when the deadline for RADIUS authentication expires or
                    // when RADIUS authentication fails. For otherwise, it returns an HTTP 500.
                    if (exception.StatusCode == HttpResponseCode.HttpClientUnauthorized ||
                        exception.StatusCode == HttpResponseCode.HttpServerInternalError)
                    {
                        throw new RadiusReinitializeException(exception, message);
                    }
                }

                Log.Error($@"Request to controller during on-boarding OTP authentication has been rejected. " +
                          $@"Reason: (HTTP {exception.StatusCode}) {exception.Message}");

                // Whether the status counts as invalid input picks the OTP error text and is
                // passed on as the exception's flag.
                var isInvalidInput = HttpResponseCode.IsHttpErrorInvalidInput(exception.StatusCode);

                throw new ErrorMessageException(
                    ControllerOtp.GetOtpErrorMessage(seed is PushOtp, seed is FIDO2Otp, isInvalidInput), message,
                    isInvalidInput);
            }
            // This is required in case the SSL key on the device turns invalid. The controller would not send a 401
            // in such case, but just redirect the authentication back to the identity provider which would initiate
            // another login but, at that time, the invalid SSL Key will cause an ArgumentException in
            // the SslClientProvider's GeneratePfxCertificate(). 
            catch (ArgumentException exception)
            {
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator +
                                                $@" ({exception.Message})", true);
            }
            catch (FormatException exception)
            {
                Log.Error($@"JSON parsing error. {exception}");
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator, true);
            }
        }

        public IOtpSeed InitializeOnBoardingOtpSeed()
        {
            // No validity check here: whatever the three fields hold, null included, is passed to
            // the API.
            return _controllerApi.InitializeOnBoardingOtpSeed(_controllerUrl, _deviceInfo, _identityProvider);
        }

        public void StoreClientCertificate()
        {
            _certificateProvider.StoreClientCertificate(_controllerUrl);
        }

        /// <summary>
        /// Clears tokens first, then the fields, so IsControllerInitialized returns false and
        /// InitializeController must run again before Login.
        /// </summary>
        public void CleanUp()
        {
            CleanLoginTokens();

            _controllerUrl = null;
            _identityProvider = null;
            _deviceInfo = null;

            _controllerApi.CleanUp();
        }
    }
}
