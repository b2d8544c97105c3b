using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Extensions;
using Shared.Utility.Json;
using Newtonsoft.Json;
using Shared.Client.Logic.Components.Controller.Contracts.Error;

namespace Shared.Client.Logic.Components.Controller
{
/// <summary>
/// Wraps ControllerCoreApi with the storage, certificate and token providers, so each controller
/// call also persists cookies, tokens and certificates and raises DNS and FIPS change events.
/// </summary>
public class ControllerApi : IRemedyActionHandler
  {
    private readonly ISecureStorage _secureStorage;
    private readonly ICertificateProvider _certificateProvider;
    private readonly ITokenProvider _tokenProvider;
    private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;

    public bool IsInitialized => CoreApi.IsInitialized;
    public ControllerCoreApi CoreApi { get; }
    public bool FipsEnabled { get; private set; }
    public DnsSettings DnsSettings { get; private set; }
    public int InactivityTimeoutMinutes { get; private set; }

    public event FipsEnabledConfigUpdated OnFipsEnabledChanged;
    public event DnsSettingsChanged OnDnsSettingsChanged;


  public ControllerApi(
  ISecureStorage secureStorage,
  ICertificateProvider certificateProvider,
  ITokenProvider tokenProvider,
  IUntrustedClaimsHandler untrustedClaimsHandler,
  int connectionTimeout)
  {
      CoreApi = new ControllerCoreApi(connectionTimeout);
      _secureStorage = secureStorage;
      _certificateProvider = certificateProvider;
      _tokenProvider = tokenProvider;
      _untrustedClaimsHandler = untrustedClaimsHandler;
    }

    public void CleanUp()
    {
      CoreApi.CleanUp();
      _untrustedClaimsHandler.CleanUp();
      DnsSettings = new DnsSettings();
      FipsEnabled = false;
    }

    public void ReinitializeFetcher(ControllerUrl controllerUrl, int maxApiVersion)
    {
        CoreApi.ReinitializeFetcher(controllerUrl, maxApiVersion, _certificateProvider.CaCertificate);
    }

    /// <summary>
    /// Finds a registered Cloud Provider by its given Name.
    ///
    /// This method is designed for internal Client Logic purposes. It provides access to fundamental attributes of Identity Providers, 
    /// including name and whether they are restricted to specific desktop environments like Windows. Note that this method does not retrieve the 
    /// display name of the Identity Provider.
    ///
    /// If a display name is required, consider using the <see cref="FetchIdentityProviderById"/> method.
    ///
    /// <param name="name">Name of the Identity Provider to be searched for.</param>
    /// <returns>An instance of IdentityProvider if a match is found; null otherwise.</returns>
    /// </summary>
    public IdentityProvider FindIdentityProviderByName(string name)
    {
      return CoreApi.GetProviderNames().Find(idp => idp.Name == name);
    }

    /// <summary>
    /// Fetches a registered Cloud Provider based on its display name. This is designed for external plugins to retrieve Identity Provider
    /// class instances created from a name provided via the UI.
    /// <param name="name">Display name of the Identity Provider to be fetched.</param>
    /// <returns>An instance of IdentityProvider if a match is found; null otherwise.</returns>
    public IdentityProvider FetchIdentityProviderByDisplayName(string name)
    {
      return CoreApi.GetIdentityProviderByName(name);
    }

    /// <summary>
    /// Fetches a registered Cloud Provider by its unique identifier.
    /// <param name="id">Unique identifier of the Identity Provider to be fetched.</param>
    /// <returns>An instance of IdentityProvider if a match is found; null otherwise.</returns>
    public IdentityProvider FetchIdentityProviderById(Guid id)
    {
      return CoreApi.GetIdentityProviderById(id);
    }

    public PostAuthenticationResponse UpdateClaimsToken(DeviceInfo deviceInfo, IdentityProvider provider)
    {
      Log.Info("Retrieving claims token.");
      var caCertificate = _certificateProvider.CaCertificate;

      var onBoardingCookieKey =
        ControllerOnBoarding.DistinguishedOnBoardingCookieKey(caCertificate, provider, deviceInfo, true);
      string onBoardingCookie = null;
      if (onBoardingCookieKey != null)
      {
        Log.Info($"Fetching on-boarding cookie for '{onBoardingCookieKey}' from secure storage.");
        onBoardingCookie = _secureStorage.FetchOnBoardingCookie(onBoardingCookieKey);
        if (string.IsNullOrEmpty(onBoardingCookie))
        {
          // The key is built again with the last argument false to find a cookie stored under the
          // older key format. A hit is copied to the new key, so later lookups succeed on the
          // first try.
          var onBoardingCookieKeyOld =
            ControllerOnBoarding.DistinguishedOnBoardingCookieKey(caCertificate, provider, deviceInfo, false);
          onBoardingCookie = _secureStorage.FetchOnBoardingCookie(onBoardingCookieKeyOld);
          if (!string.IsNullOrEmpty(onBoardingCookie))
          {
            Log.Info("Found on-boarding cookie with old format. Migrate to new format.");
            _secureStorage.StoreOnBoardingCookie(onBoardingCookieKey, onBoardingCookie);
          }
          else
          {
            Log.Info("No on-boarding cookie found.");
            // Collapses an empty string to null, so the controller is called with no cookie rather
            // than an empty one.
            onBoardingCookie = null;
          }
        }
        else
        {
          Log.Info($"On-boarding cookie available for '{onBoardingCookieKey}'.");
        }
      }

      // onBoardingCookie is null here when no key could be built or nothing was stored under
      // either key format.
      var authenticationResponse = CoreApi.GetClaimsToken(provider, deviceInfo, _tokenProvider.ClaimsToken, onBoardingCookie);
      // onBoardingKey may be null. In that case a cookie returned by the controller is not stored.
      var postAuthenticationResponse = HandlePostAuthentication(authenticationResponse, onBoardingCookieKey);
      // The provider's token is discarded only after a successful round trip. If GetClaimsToken or
      // HandlePostAuthentication throws, this line is skipped.
      provider.DiscardToken();
      return postAuthenticationResponse;
    }

    public AuthorizationData UpdateEntitlementTokens()
    {
      Log.Info("Retrieving entitlement tokens.");

      var authorizationData = CoreApi.Authorize(_tokenProvider.ClaimsToken, _untrustedClaimsHandler.UntrustedClaimsToken);
      // Stored tokens are replaced only when at least one new token came back. An empty result
      // leaves the previous AuthorizationData in place but is still returned to the caller.
      if (authorizationData.Tokens.Count > 0)
      {
        Log.Info($"{authorizationData.Tokens.Count} new entitlement token(s) retrieved.");
        foreach (var siteEntitlements in authorizationData.SiteEntitlements)
        {
          Log.Info($"Entitlements for '{siteEntitlements.Name}': " +
                         $"{string.Join(", ", siteEntitlements.Entitlements.Select(e => e.Name))}");
        }

        _tokenProvider.AuthorizationData = authorizationData;
      }

      return authorizationData;
    }

    /// <summary>
    /// This method handles updating of the VPN certificate.
    ///
    /// It returns:
    ///  - TRUE: VPN certificate is stored and valid.
    ///  - FALSE: The VPN certificate could not be retrieved.
    /// </summary>
    /// <param name="controllerUrl">Address of the Controller.</param>
    public bool UpdateVpnCertificate(ControllerUrl controllerUrl)
    {
      Log.Info("Retrieving VPN certificate.");
      var distinguishedName = _tokenProvider.ClaimsToken?.Info.DistinguishedName;
      // Without a distinguished name no certificate storage name can be built. The claims token is
      // marked expired so that it gets refreshed before the next attempt.
      if (string.IsNullOrEmpty(distinguishedName))
      {
        _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
        return false;
      }

      if (!RetrieveVpnCertificate(controllerUrl))
      {
        Log.Warn($"[InternalProcess: {nameof(RetrieveVpnCertificate)} failed]");
        return false;
      }

      return true;
    }

    private bool RetrieveVpnCertificate(ControllerUrl controllerUrl)
    {
      // Only called after UpdateVpnCertificate has checked that ClaimsToken and its distinguished
      // name are present.
      var distinguishedName = _tokenProvider.ClaimsToken.Info.DistinguishedName;
      var vpnStorageName = ControllerCertificate.CreateCertificateStorageName(controllerUrl, distinguishedName);
      return _certificateProvider.RetrieveVpnCertificate(CoreApi, _tokenProvider.ClaimsToken, _secureStorage,
        vpnStorageName);
    }

    public PostAuthenticationResponse HandlePostAuthentication(AuthenticationResponse authenticationResponse, string onBoardingKey)
    {
      var postAuthenticationResponse = new PostAuthenticationResponse();

      // Both values are needed: a cookie received without a key has nowhere to be stored and is
      // dropped.
      if (authenticationResponse.OnBoardingCookie != null && onBoardingKey != null)
      {
        Log.Info("A new on-boarding cookie received, storing");
        _secureStorage.StoreOnBoardingCookie(onBoardingKey, authenticationResponse.OnBoardingCookie);
      }

      if (authenticationResponse.PasswordWarning != null)
      {
        Log.Info("Password expiration warning received.");
        postAuthenticationResponse.PasswordWarning = authenticationResponse.PasswordWarning;
      }

      Log.Info($"Authentication succeeded. Claims Token: [{authenticationResponse.ClaimsToken.Info}], " +
                     $"On-demand Claims: [{authenticationResponse.OnDemandClaims.ToArrayString()}], " +
                     $"Device Scripts: [{authenticationResponse.DeviceScriptChecksums.ToArrayString()}]");
      // The new claims token is stored before the device-claims update runs, and the download
      // callback uses this same token.
      _tokenProvider.ClaimsToken = authenticationResponse.ClaimsToken;
      // DNS and FIPS events fire only when the value actually changes. InactivityTimeoutMinutes is
      // overwritten on every response.
      UpdateDnsSettings(authenticationResponse);
      UpdateFipsSettings(authenticationResponse.FipsEnabled);
      InactivityTimeoutMinutes = authenticationResponse.InactivityTimeoutMinutes;

      _untrustedClaimsHandler.RunDeviceClaimsUpdate(
        authenticationResponse.OnDemandClaims,
        authenticationResponse.DeviceScriptChecksums,
        scriptsToDownload => CoreApi.DownloadScripts(authenticationResponse.ClaimsToken, scriptsToDownload));

      return postAuthenticationResponse;
    }

    public bool MigrateNextCaCertificate(ControllerUrl controllerUrl)
    {
      Log.Info($"SSL certificate of controller '{controllerUrl.Url.Host}' was not accepted. Trying the next CA certificate stored in the system.");
      var nextCaCertificate = _secureStorage.FetchNextCaCertificate(controllerUrl.Url.Host);
      if (nextCaCertificate == null)
      {
        // With no backup CA certificate left, the forced-update flag is reset so nothing keeps
        // waiting on a migration.
        _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NoUpdate;
        Log.Info("No next CA certificate found.");
        return false;
      }

      // The core API is re-initialized with the next CA certificate before storage is migrated.
      // The old certificate is still current here, so the old prefix can be read from it.
      CoreApi.Initialize(controllerUrl, nextCaCertificate);

      Log.Info("Next CA certificate is in use. Migrating storage.");
      // Both prefixes come from their CA certificates. Storage entries are re-keyed from the old
      // prefix to the new one, so onboarding cookies survive the CA change.
      var onBoardingPrefix = ControllerOnBoarding.GetOnBoardingPrefix(_certificateProvider.CaCertificate);
      var onBoardingPrefixNext = ControllerOnBoarding.GetOnBoardingPrefix(nextCaCertificate);
      _secureStorage.MigrateNextCaCertificate(controllerUrl.Url.Host, onBoardingPrefix, onBoardingPrefixNext);
      _certificateProvider.CaCertificate = nextCaCertificate;
      // A new CA certificate means the VPN certificate has to be fetched again.
      _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
      return true;
    }

    /// <summary>
    /// This method handles sending the OTP pin to the controller.
    ///
    /// There are no checks in place to prevent this method from being called prematurely or multiple times.
    /// These checks are handled by <see cref="OtpUserAction.Execute"/>.
    /// </summary>
    public bool InitializeOtpSeed(IdentityProvider identityProvider, Guid providerId, out IOtpSeed otpSeed)
    {
      Log.Info($"Initializing OTP seed for {providerId}");
      otpSeed = null;
      try
      {
        // The password is sent only for credential providers. For any other provider type, null is
        // passed.
        otpSeed = CoreApi.InitializeOtpSeed(_tokenProvider.ClaimsToken, providerId, (identityProvider as CredentialProvider)?.Credentials.Password);
        if (otpSeed != null)
          return true;
      }
      catch (IOException ioException)
      {
        Log.Error($"Connection to controller during OTP seed initialization has failed. Reason: {ioException.Message}");
      }
      catch (HttpException httpException)
      {
        Log.Error($"Request to controller during OTP initialization has been rejected. Reason: (HTTP {httpException.StatusCode}) {httpException.Message}");
      }
      return false;
    }

    /// <summary>
    /// This method handles the initialization of the seed used for on-boarding OTP.
    /// </summary>
    /// <param name="controllerUrl">Address of the Controller.</param>
    /// <param name="deviceInfo">Device info including a device identifier.</param>
    /// <param name="provider">The Identity Provider the on-boarding OTP is required for.</param>
    /// <returns>An instance of IOtpSeed holding the data into the on-boarding OTP needs to sent to controller.
    /// It may return NULL, if requesting the on-boarding OTP seed from the controller fails.</returns>
    public IOtpSeed InitializeOnBoardingOtpSeed(ControllerUrl controllerUrl, DeviceInfo deviceInfo, IdentityProvider provider)
    {
      Log.Info("Initializing on-boarding OTP seed.");
      try
      {
        return CoreApi.InitializeOnBoardingOtpSeed(provider, deviceInfo);
      }
      catch (IOException ioException)
      {
        Log.Error(
          $"Connection to controller '{controllerUrl}' during on-boarding OTP seed initialization has failed. Reason: {ioException.Message}");
        // The IO message is passed to the user as is. HTTP rejections are shown as a generic
        // internal error.
        throw new ErrorMessageException(ioException.Message, false);
      }
      catch (HttpException httpException)
      {
        Log.Error(
          $"Request to controller '{controllerUrl}' during on-boarding OTP initialization has been rejected. Reason: (HTTP {httpException.StatusCode}) {httpException.Message}");
        throw new ErrorMessageException(DisplayMessages.InternalError, false);
      }
    }


    /// <summary>
    /// This method handles sending the OTP or Push pin to the controller.
    ///
    /// There are no checks in place to prevent this method from being called prematurely or multiple times.
    /// These checks are handled by <see cref="OtpUserAction.Execute"/>.
    /// </summary>
    public void ValidateOtp(IdentityProvider identityProvider, OtpRequestInformation info, ref bool canceled)
    {
      Log.Info($"Sending OTP pin to controller. {info}");
      if (!CoreApi.IsInitialized)
        throw new ErrorMessageException(DisplayMessages.ControllerConnectionError, false);

      if (info.SendPassword)
        info.Otp = (identityProvider as CredentialProvider)?.Credentials.Password;

      try
      {
        // Controller validation
        var claimsToken = CoreApi.GetOtpAuthenticationClaimsToken(_tokenProvider.ClaimsToken, info);
        // A token received after the user cancelled is dropped and not stored.
        if (canceled)
        {
          // This is here for the case where the user cannot cancel fast enough before the full login process is completed.
          Log.Info($"Successfully got a new claims token with OTP for {info.RemedyProperties.ClaimSuffix} but the OTP was canceled by user, so discarding it.");
          return;
        }
        if (claimsToken != null)
        {
          Log.Info($"Successfully got a new claims token with OTP for {info.RemedyProperties.ClaimSuffix}.");
          _tokenProvider.ClaimsToken = claimsToken;
          // Authentication successful
        }
        else
        {
          throw new ErrorMessageException(DisplayMessages.InternalError, false);
        }
      }
      catch (IOException ioException)
      {
        Log.Error($"Connection to controller during OTP authentication has failed. Reason: {ioException.Message}");
        throw new ErrorMessageException(ioException.Message, false);
      }
      catch (HttpException httpException)
      {
        string serverErrorMessage = null;
        // Only a 401 body is parsed for a server message. Other statuses, and a body that is no
        // error contract, leave serverErrorMessage null.
        if (httpException.StatusCode == HttpResponseCode.HttpClientUnauthorized)
        {
          try
          {
            var controllerError = Serializer.ToObject<ControllerErrorContract>(httpException.Body, null);
            serverErrorMessage = controllerError?.Message;
          }
          catch (FormatException)
          {
          }
        }
        // A 401 or 500 during an ongoing RADIUS challenge (State set) restarts the challenge
        // instead of showing an OTP error.
        if (info.State != null && (httpException.StatusCode == HttpResponseCode.HttpClientUnauthorized || httpException.StatusCode == HttpResponseCode.HttpServerInternalError))
        {
          throw new RadiusReinitializeException(httpException, serverErrorMessage);
        }
        else
        {
          Log.Error($"Request to controller during OTP authentication has been rejected. Reason: (HTTP {httpException.StatusCode}) {httpException.Message}");
          // The invalid-input flag selects a "wrong code" message and is also passed on to the
          // exception.
          var isInvalidInput = HttpResponseCode.IsHttpErrorInvalidInput(httpException.StatusCode);
          throw new ErrorMessageException(ControllerOtp.GetOtpErrorMessage(info.Push, info.FIDO2, isInvalidInput), serverErrorMessage, isInvalidInput);
        }
      }
    }
    /// <summary>
    /// This method handles validation of the file for EnterPassword remedy
    /// </summary>
    /// <param name="info"></param>
    /// <param name="errorMessage"></param>
    /// <returns>Whether the validation succeeded</returns>
    public bool ValidateEnterPassword(EnterPasswordInfo info,out ErrorMessage errorMessage)
    {
      Log.Info($"Sending Password to controller. {info}]");
      errorMessage = null;
      if (!CoreApi.IsInitialized)
      {
        errorMessage = new ErrorMessage(DisplayMessages.ControllerConnectionError);
        return false;
      }

      try
      {
        var claimsToken = CoreApi.GetEnterPasswordClaimsToken(_tokenProvider.ClaimsToken, info);
        if (claimsToken != null)
        {
          Log.Info($"Successfully got a new claims token with Password for " +
                         $"{info.RemedyProperties.ClaimSuffix}.");
          _tokenProvider.ClaimsToken = claimsToken;
          return true;
        }

        errorMessage = new ErrorMessage(DisplayMessages.InternalError);
      }
      catch (HttpException httpException)
      {
        Log.Error($"Request to controller during Password authentication has been rejected. " +
                        $"Reason: (HTTP {httpException.StatusCode}) {httpException.Message}");
        var message = DisplayMessages.InternalError;
        // For invalid input, the message names whichever credential was sent: a SAML token first,
        // then signed certificate data, otherwise the password. Any other status gives an internal
        // error.
        if (HttpResponseCode.IsHttpErrorInvalidInput(httpException.StatusCode))
        {
          if (!string.IsNullOrEmpty(info.SamlToken))
            message = DisplayMessages.SamlFailed;
          // An SSL certificate is provided
          else if (info.SignedData != null)
            message = DisplayMessages.CertificateFailed;
          else
            message = DisplayMessages.InvalidPassword;
        }

        errorMessage = new ErrorMessage(message);
      }
      catch (IOException ioException)
      {
        Log.Error($"Connection to controller during Password authentication has failed. Reason: {ioException.Message}");
        errorMessage = new ErrorMessage(ioException.Message);
      }

      return false;
    }

    private void UpdateDnsSettings(AuthenticationResponse authenticationResponse)
    {
      var newDnsSettings = new DnsSettings(authenticationResponse.DnsServers, authenticationResponse.DnsSearchDomains, authenticationResponse.BlockLocalDnsRequests);
      // Equal settings return early, so listeners are not notified for unchanged values.
      if (DnsSettings.Equals(newDnsSettings))
        return;

      DnsSettings = newDnsSettings;
      OnDnsSettingsChanged?.Invoke();
    }
    private void UpdateFipsSettings(bool fipsEnabled)
    {
      Log.Debug(fipsEnabled.ToString());
      if (FipsEnabled == fipsEnabled)
        return;

       FipsEnabled = fipsEnabled;
      OnFipsEnabledChanged?.Invoke(fipsEnabled);
    }
  }
}
