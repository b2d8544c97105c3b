using System;

namespace Shared.Client.Logic.Components.ClientIdle
{
    public class ClientIdleLogicFactory
    {
        public IClientIdleLogic Create()
        {
            throw new NotImplementedException();
        }
    }
}
