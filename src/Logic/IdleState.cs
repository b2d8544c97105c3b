using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Waits for a UI to become ready; then comes the setup.
    /// </summary>
    public class IdleState : InternalState
    {
        public IdleState(BusinessLogic logic) : base(logic)
        {
        }

        public override ConnectionStatus ConnectionStatus => ConnectionStatus.Idle;

        public override void Process(Time currentTime)
        {
        }

        protected override bool Allows(IInternalState newState)
        {
            return newState is SetupState;
        }
    }
}
