/*
 * Holds the services that every user-action logic shares and builds one UserActionLifeCycleLogic
 * per sign-in, using the identity provider from that sign-in's login data.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.UserAction
{
    public class UserActionLogicFactory
    {
        private readonly ActionCenter _actionCenter;
        private readonly IRemedyActionHandler _remedyActionHandler;
        private readonly UntrustedClaimsHandler _untrustedClaimsHandler;
        private readonly IShortcutHandler _shortcutHandler;

        public UserActionLogicFactory(ActionCenter actionCenter, IRemedyActionHandler remedyActionHandler, UntrustedClaimsHandler untrustedClaimsHandler,
            IShortcutHandler shortcutHandler)
        {
            _actionCenter = actionCenter;
            _remedyActionHandler = remedyActionHandler;
            _untrustedClaimsHandler = untrustedClaimsHandler;
            _shortcutHandler = shortcutHandler;
        }

        /// <summary>
        /// Each call gives a new instance with an empty queue and no shown prompt, so nothing
        /// carries over from an earlier sign-in.
        /// </summary>
        public UserActionLifeCycleLogic Create(LoginData loginData)
        {
            return new UserActionLifeCycleLogic(_actionCenter, _remedyActionHandler, _untrustedClaimsHandler, _shortcutHandler, loginData.IdentityProvider);
        }
    }
}
