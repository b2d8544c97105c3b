using System;
using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    public class LoggedInState : IInternalState
    {
        private readonly BusinessLogic _logic;
        private readonly int _connectingStatusTimeout;

        public LoggedInState(BusinessLogic logic, int connectingStatusTimeout)
        {
            _logic = logic;
            _connectingStatusTimeout = connectingStatusTimeout;
        }

        public ConnectionStatus ConnectionStatus => throw new NotImplementedException();

        public void Process(Time currentTime)
        {
            throw new NotImplementedException();
        }

        public bool DoTransition(IInternalState newState)
        {
            throw new NotImplementedException();
        }
    }
}
