using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Runs the setup changes until a profile is ready; then comes the sign-in.
    /// </summary>
    public class SetupState : InternalState
    {
        public SetupState(BusinessLogic logic) : base(logic)
        {
        }

        public override ConnectionStatus ConnectionStatus => ConnectionStatus.Idle;

        public override void Process(Time currentTime)
        {
            Logic.ProcessSetup(currentTime);
        }

        protected override bool Allows(IInternalState newState)
        {
            return newState is LoggingInState;
        }
    }
}
