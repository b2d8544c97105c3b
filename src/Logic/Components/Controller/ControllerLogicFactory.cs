/*
 * Builds one ControllerLogic per sign-in. It joins the services held here, which are shared by
 * every ControllerLogic it makes, with the controller URL, identity provider and device info read
 * from that sign-in's LoginData.
 */
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider.Interfaces;

namespace Shared.Client.Logic.Components.Controller
{
    public class ControllerLogicFactory
    {
        private readonly bool _isService;
        private readonly ControllerApi _controllerApi;
        private readonly ActionCenter _actionCenter;
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;

        public ControllerLogicFactory(bool isService, ControllerApi controllerApi, ActionCenter actionCenter, ProviderHandlerFactory providerHandlerFactory,
            ITokenProvider tokenProvider, ICertificateProvider certificateProvider)
        {
            _isService = isService;
            _controllerApi = controllerApi;
            _actionCenter = actionCenter;
            _providerHandlerFactory = providerHandlerFactory;
            _tokenProvider = tokenProvider;
            _certificateProvider = certificateProvider;
        }

        /// <summary>
        /// Reads loginData's properties at call time, so a null loginData throws here; each call
        /// returns a new ControllerLogic.
        /// </summary>
        public ControllerLogic Create(LoginData loginData)
        {
            return new ControllerLogic(_isService, loginData.ControllerUrl, loginData.IdentityProvider, _controllerApi, loginData.DeviceInfo,
                _actionCenter, _providerHandlerFactory, _tokenProvider, _certificateProvider);
        }
    }
}
