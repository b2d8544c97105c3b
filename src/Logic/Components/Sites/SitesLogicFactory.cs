/*
 * Builds SitesLogic objects. It keeps the long-lived VPN communication factory, timeout settings,
 * token provider, claims-token consumer and certificate provider. Create joins these with a
 * per-call site status provider and user action lifecycle inside a fresh GatewayLogicFactory.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Base.Types;
using Shared.Client.Logic.Components.Gateway.Factory;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;

namespace Shared.Client.Logic.Components.Sites
{
    public class SitesLogicFactory
    {
        private readonly ITextMessageCommunicationFactory _vpnCommunicationFactory;
        private readonly TimeoutSettings _timeoutSettings;
        private readonly ITokenProvider _tokenProvider;
        private readonly IUntrustedClaimsTokenConsumer _untrustedClaimsTokenConsumer;
        private readonly ICertificateProvider _certificateProvider;

        public SitesLogicFactory(ITextMessageCommunicationFactory vpnCommunicationFactory, TimeoutSettings timeoutSettings, ITokenProvider tokenProvider,
            IUntrustedClaimsTokenConsumer untrustedClaimsTokenConsumer, ICertificateProvider certificateProvider)
        {
            _vpnCommunicationFactory = vpnCommunicationFactory;
            _timeoutSettings = timeoutSettings;
            _tokenProvider = tokenProvider;
            _untrustedClaimsTokenConsumer = untrustedClaimsTokenConsumer;
            _certificateProvider = certificateProvider;
        }

        /// <summary>
        /// Each call makes its own GatewayLogicFactory, so two SitesLogic objects never share a
        /// gateway factory, status provider or lifecycle logic.
        /// </summary>
        public SitesLogic Create(SiteStatusProvider siteStatusProvider, UserActionLifeCycleLogic userActionLifeCycleLogic)
        {
            return new SitesLogic(new GatewayLogicFactory(_vpnCommunicationFactory, _timeoutSettings, _tokenProvider, _untrustedClaimsTokenConsumer,
                _certificateProvider, siteStatusProvider, userActionLifeCycleLogic));
        }
    }
}
