using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.Login
{
    public class LoginLogicFactory
    {
        private readonly ActionCenter _actionCenter;
        private readonly ControllerLoginApi _controllerLoginApi;

        public LoginLogicFactory(ActionCenter actionCenter, ControllerLoginApi controllerLoginApi)
        {
            _actionCenter = actionCenter;
            _controllerLoginApi = controllerLoginApi;
        }

        public LoginLogic Create(LoginData loginData, bool shouldAutoLogin, bool isPlap)
        {
            return new LoginLogic(loginData, _actionCenter, _controllerLoginApi, shouldAutoLogin);
        }
    }
}
