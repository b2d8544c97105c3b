using System;
using Shared.Client.Logic.Components.Login;

namespace Shared.Client.Logic.Components.UserAction
{
    public class UserActionLogicFactory
    {
        public UserActionLifeCycleLogic Create(LoginData loginData)
        {
            throw new NotImplementedException();
        }
    }
}
