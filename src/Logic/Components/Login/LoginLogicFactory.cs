/*
 * Builds a LoginLogic for each sign-in from that sign-in's login data and auto-login choice. It
 * reuses the action center, controller login api, shortcut handler, user certificates and SAML
 * callback URL given at construction, so every LoginLogic shares those instances.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.App.Platform;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.Login
{
    public class LoginLogicFactory
    {
        private readonly ActionCenter _actionCenter;
        private readonly ControllerLoginApi _controllerLoginApi;
        private readonly IShortcutHandler _shortcutHandler;
        private readonly UserCertificates _userCertificates;
        private readonly string _samlCallbackUrl;

        public LoginLogicFactory(ActionCenter actionCenter, ControllerLoginApi controllerLoginApi, IShortcutHandler shortcutHandler,
            UserCertificates userCertificates, string samlCallbackUrl)
        {
            _actionCenter = actionCenter;
            _controllerLoginApi = controllerLoginApi;
            _shortcutHandler = shortcutHandler;
            _userCertificates = userCertificates;
            _samlCallbackUrl = samlCallbackUrl;
        }

        /// <summary>
        /// Returns a new LoginLogic on each call; loginData and shouldAutoLogin are the only values
        /// that differ between calls.
        /// </summary>
        public LoginLogic Create(LoginData loginData, bool shouldAutoLogin, bool isPlap)
        {
            return new LoginLogic(loginData, _actionCenter, _controllerLoginApi, shouldAutoLogin, _shortcutHandler, _userCertificates, _samlCallbackUrl);
        }
    }
}
