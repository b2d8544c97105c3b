/*
 * Builds the per-gateway logic object for one gateway of one site, using the authorization data
 * currently held by the token provider. The site is looked up by name among the authorization
 * tokens, then the gateway by name within that site's gateway list. If the authorization data, the
 * site or the gateway is missing, no logic is built and null is returned. Otherwise a control
 * channel factory is bound to the site's API version and the gateway's control channel URL, and is
 * passed to the new logic together with a fresh backoff timeout.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Gateway.Factory
{
    public class GatewayLogicFactory : IGatewayLogicFactory
    {
        private readonly ITextMessageCommunicationFactory _vpnCommunicationFactory;
        private readonly TimeoutSettings _timeoutSettings;
        private readonly ITokenProvider _tokenProvider;
        private readonly IUntrustedClaimsTokenConsumer _untrustedTokenConsumer;
        private readonly ISiteStatusProvider _siteStatusProvider;
        private readonly IRemedyConsumer _remedyConsumer;
        private readonly ICertificateProvider _certificateProvider;

        public GatewayLogicFactory(ITextMessageCommunicationFactory vpnCommunicationFactory, 
            TimeoutSettings timeoutSettings,
            ITokenProvider tokenProvider, 
            IUntrustedClaimsTokenConsumer untrustedTokenConsumer, 
            ICertificateProvider certificateProvider, 
            ISiteStatusProvider siteStatusProvider, 
            IRemedyConsumer remedyConsumer)
        {
            _vpnCommunicationFactory = vpnCommunicationFactory;
            _timeoutSettings = timeoutSettings;
            _tokenProvider = tokenProvider;
            _untrustedTokenConsumer = untrustedTokenConsumer;
            _siteStatusProvider = siteStatusProvider;
            _remedyConsumer = remedyConsumer;
            _certificateProvider = certificateProvider;
        }

        public IGatewayLogic CreateGatewayLogic(string siteName, string gatewayName, ClientAppSource clientAppSource)
        {
            // List.Find returns null when no entry matches, and the null-conditional operators
            // carry a missing AuthorizationData through as null instead of throwing.
            var siteInfo = _tokenProvider.AuthorizationData?.Tokens.Find(token => token.SiteInfo.Name == siteName);
            var gatewayInfo = siteInfo?.SiteInfo.Gateways.Find(gateway => gateway.Name == gatewayName);
            // A null gatewayInfo covers all three missing cases, and a non-null gatewayInfo
            // implies siteInfo is non-null, so the dereference below holds.
            if (gatewayInfo == null)
            {
                return null;
            }
            var controlChannelFactory = new ControlChannelFactory(siteInfo.SiteInfo.ApiVersion, siteName, gatewayName, _vpnCommunicationFactory,
                _remedyConsumer,
                _siteStatusProvider,
                _tokenProvider,
                gatewayInfo.ControlChannelUrl);
            // A new timeout on each call keeps the reconnect backoff of one gateway logic separate
            // from every other.
            Timeout increasingTimeout = TimeoutSettings.CreateBackoffTimeout();
            return new GatewayLogic(siteName, gatewayName, controlChannelFactory, _tokenProvider,
                _untrustedTokenConsumer, clientAppSource, increasingTimeout);
        }
    }
}
