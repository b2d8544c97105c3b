/*
 * Holds the shared token provider, certificate provider, controller API and untrusted claims
 * handler, so a SiteStatusProvider can be made per login from just the login data.
 */
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Provider.Interfaces;

namespace Shared.Client.Logic.Provider
{
    public class SiteStatusProviderFactory
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly ControllerApi _controllerApi;
        private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;

        public SiteStatusProviderFactory(ITokenProvider tokenProvider, ICertificateProvider certificateProvider, ControllerApi controllerApi,
            IUntrustedClaimsHandler untrustedClaimsHandler)
        {
            _tokenProvider = tokenProvider;
            _certificateProvider = certificateProvider;
            _controllerApi = controllerApi;
            _untrustedClaimsHandler = untrustedClaimsHandler;
        }

        /// <summary>
        /// Takes the controller URL and identity provider from the login data. Every provider made
        /// here gets false as its last argument and the same shared services.
        /// </summary>
        public SiteStatusProvider Create(LoginData loginData)
        {
            return new SiteStatusProvider(loginData.ControllerUrl, loginData.IdentityProvider, _tokenProvider, _certificateProvider, _controllerApi,
                _untrustedClaimsHandler, false);
        }
    }
}
