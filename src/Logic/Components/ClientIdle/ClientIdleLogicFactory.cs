namespace Shared.Client.Logic.Components.ClientIdle
{
    public class ClientIdleLogicFactory
    {
        public IClientIdleLogic Create()
        {
            return new ClientIdleLogic();
        }
    }
}
