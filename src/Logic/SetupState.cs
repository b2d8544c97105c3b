using System;
using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    public class SetupState : IInternalState
    {
        private readonly BusinessLogic _logic;

        public SetupState(BusinessLogic logic)
        {
            _logic = logic;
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
