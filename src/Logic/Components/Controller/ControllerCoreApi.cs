using System;
using System.Collections.Generic;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Talks HTTPS and JSON to the controller, trusting only the controller's CA certificate.
    /// </summary>
    public class ControllerCoreApi : ICaCertificateFetcher, IVpnCertificateFetcher
    {
        private readonly int _connectionTimeout;

        public bool IsInitialized => throw new NotImplementedException();

        public ControllerCoreApi(int connectionTimeout)
        {
            _connectionTimeout = connectionTimeout;
        }

        public void CleanUp()
        {
            throw new NotImplementedException();
        }

        public void Initialize(ControllerUrl controllerUrl, string caCertificate)
        {
            throw new NotImplementedException();
        }

        public void ReinitializeFetcher(ControllerUrl controllerUrl, int apiVersion, string caCertificate)
        {
            throw new NotImplementedException();
        }

        public string GetCaCertificate(ControllerUrl controllerUrl)
        {
            throw new NotImplementedException();
        }

        public string GetNextCaCertificate(ClaimsToken token)
        {
            throw new NotImplementedException();
        }

        public string SignVpnCertificate(ClaimsToken token, string rsaPublicKey)
        {
            throw new NotImplementedException();
        }

        public List<IdentityProvider> GetProviderNames()
        {
            throw new NotImplementedException();
        }

        public IdentityProvider GetIdentityProviderByName(string name)
        {
            throw new NotImplementedException();
        }

        public IdentityProvider GetIdentityProviderById(Guid id)
        {
            throw new NotImplementedException();
        }

        public AuthenticationResponse GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken currentClaimsToken, string onBoardingCookie)
        {
            throw new NotImplementedException();
        }

        public AuthorizationData Authorize(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken)
        {
            throw new NotImplementedException();
        }

        public object DownloadScripts(ClaimsToken claimsToken, List<string> scriptsToDownload)
        {
            throw new NotImplementedException();
        }

        public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password)
        {
            throw new NotImplementedException();
        }

        public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo)
        {
            throw new NotImplementedException();
        }

        public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info)
        {
            throw new NotImplementedException();
        }

        public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info)
        {
            throw new NotImplementedException();
        }

        public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken)
        {
            throw new NotImplementedException();
        }

        public AuthenticationResponse OnBoardWithOtp(IdentityProvider provider, DeviceInfo deviceInfo, string otp, string state, int timeout)
        {
            throw new NotImplementedException();
        }
    }
}
