/*
 * Builds the complete client logic graph from the app configuration and the platform services
 * handed to the constructor. The constructor only stores its arguments, and nothing is built until
 * CreateBusinessLogic runs. That method creates one TokenProvider, CertificateProvider,
 * UntrustedClaimsHandler and ControllerApi. It hands these same instances to the sub-logic
 * factories, so all sub-logics see one token and certificate state.
 */
using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Platform;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ClientIdle;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Profile;
using Shared.Client.Logic.Provider;
using Shared.Proxy;

namespace Shared.Client.Logic
{
    /// <summary>
    /// The one place that creates the logic classes and wires them together. The VPN device is
    /// made here, once.
    /// </summary>
    public class LogicFactory
    {
        /// <summary>
        /// Handed unchanged to every ControllerApi this factory builds.
        /// </summary>
        private const int ControllerConnectionTimeout = 30;

        private readonly AppConfiguration _appConfiguration;
        private readonly ActionCenter _actionCenter;
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly IOnDemandClaimProvider _onDemandClaimProvider;
        private readonly IShortcutHandler _shortcutHandler;
        private readonly UserCertificates _userCertificates;
        private readonly string _samlCallbackUrl;

        /// <summary>
        /// samlCallbackUrl is where an identity provider sends the user back with a SAML token.
        /// </summary>
        public LogicFactory(AppConfiguration appConfiguration, ActionCenter actionCenter, ISystemInformationProvider systemInformationProvider,
            IOnDemandClaimProvider onDemandClaimProvider, IShortcutHandler shortcutHandler, UserCertificates userCertificates, string samlCallbackUrl)
        {
            _appConfiguration = appConfiguration;
            _actionCenter = actionCenter;
            _systemInformationProvider = systemInformationProvider;
            _onDemandClaimProvider = onDemandClaimProvider;
            _shortcutHandler = shortcutHandler;
            _userCertificates = userCertificates;
            _samlCallbackUrl = samlCallbackUrl;
        }

        /// <summary>
        /// Each call builds a new, independent graph, including its own ProxyVpnDevice, so two
        /// calls never share tokens, certificates or the VPN device. The statements run in
        /// dependency order: the token provider comes before the certificate provider, both come
        /// before the controller API, and that comes before the login API and the setup logic.
        /// waitForReady and isPlap are passed to BusinessLogic unchanged.
        /// </summary>
        public BusinessLogic CreateBusinessLogic(bool waitForReady, bool isPlap)
        {
            var settingsManager = _appConfiguration.SettingsManager;
            var secureStorage = _appConfiguration.SecureStorage;
            var tokenProvider = new TokenProvider();
            var certificateProvider = new CertificateProvider(secureStorage, tokenProvider);
            var untrustedClaimsHandler = new UntrustedClaimsHandler(_systemInformationProvider, _onDemandClaimProvider, settingsManager, _actionCenter.ClientType);
            var controllerApi = new ControllerApi(secureStorage, certificateProvider, tokenProvider, untrustedClaimsHandler, ControllerConnectionTimeout);
            var controllerLoginApi = new ControllerLoginApi(controllerApi, certificateProvider, secureStorage, tokenProvider);
            var setupLogic = new SetupLogic(settingsManager, secureStorage, controllerLoginApi);
            // The one device is shared by the VPN driver logic and, through
            // VpnCommunicationFactory, by the sites logic, so both act on the same device.
            var vpnDevice = new ProxyVpnDevice();

            // The sub-logic factories that need them all receive the tokenProvider,
            // certificateProvider, controllerApi and untrustedClaimsHandler built above. Creating
            // a separate instance for one of them here would split that shared state between
            // sub-logics. Version updates always use LinuxVersionUpdateLogic.
            return new BusinessLogic(new LoginLogicFactory(_actionCenter, controllerLoginApi, _shortcutHandler, _userCertificates, _samlCallbackUrl),
                                     new VpnDriverLogicFactory(vpnDevice),
                                     new UserActionLogicFactory(_actionCenter, controllerApi, untrustedClaimsHandler, _shortcutHandler),
                                     new ControllerLogicFactory(settingsManager.IsService, controllerApi, _actionCenter, new ProviderHandlerFactory(_shortcutHandler),
                                                                tokenProvider, certificateProvider),
                                     new SitesLogicFactory(new VpnCommunicationFactory(vpnDevice), settingsManager.TimeoutSettings, tokenProvider,
                                                           untrustedClaimsHandler, certificateProvider),
                                     new SiteStatusProviderFactory(tokenProvider, certificateProvider, controllerApi, untrustedClaimsHandler),
                                     new ClientIdleLogicFactory(controllerApi),
                                     new ClientAppsFactory(_actionCenter),
                                     setupLogic,
                                     _appConfiguration,
                                     new LinuxVersionUpdateLogic(settingsManager, _actionCenter),
                                     tokenProvider,
                                     _actionCenter,
                                     certificateProvider,
                                     _systemInformationProvider,
                                     waitForReady,
                                     isPlap);
        }
    }
}
