using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    /// <summary>
    /// A state of the business logic loop. A transition it allows discards this state and
    /// prepares the new one in the business logic.
    /// </summary>
    public abstract class InternalState : IInternalState
    {
        protected readonly BusinessLogic Logic;

        protected InternalState(BusinessLogic logic)
        {
            Logic = logic;
        }

        public abstract ConnectionStatus ConnectionStatus { get; }

        public abstract void Process(Time currentTime);

        protected abstract bool Allows(IInternalState newState);

        public bool DoTransition(IInternalState newState)
        {
            if (!Allows(newState))
            {
                return false;
            }

            Logic.DiscardState(this);
            Logic.PrepareState(newState);
            return true;
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
