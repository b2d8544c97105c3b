using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.UserAction
{
    public class UserActionLogicFactory
    {
        private readonly ActionCenter _actionCenter;

        public UserActionLogicFactory(ActionCenter actionCenter)
        {
            _actionCenter = actionCenter;
        }

        public UserActionLifeCycleLogic Create(LoginData loginData)
        {
            return new UserActionLifeCycleLogic(_actionCenter);
        }
    }
}
