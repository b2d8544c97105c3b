/*
 * Builds idle logic that asks ControllerApi for the timeout and UserActivity for the last activity
 * at every Process call, so later changes take effect.
 */
using Shared.Client.Logic.Components.Controller;

namespace Shared.Client.Logic.Components.ClientIdle
{
    public class ClientIdleLogicFactory
    {
        private readonly ControllerApi _controllerApi;

        public ClientIdleLogicFactory(ControllerApi controllerApi)
        {
            _controllerApi = controllerApi;
        }

        public IClientIdleLogic Create()
        {
            return new ClientIdleLogic(() => _controllerApi.InactivityTimeoutMinutes, () => UserActivity.Last);
        }
    }
}
