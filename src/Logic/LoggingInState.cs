using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Shows the login view until the user is signed in. A change of the setup goes back to the
    /// setup.
    /// </summary>
    public class LoggingInState : InternalState
    {
        public LoggingInState(BusinessLogic logic) : base(logic)
        {
        }

        public override ConnectionStatus ConnectionStatus => ConnectionStatus.Idle;

        public override void Process(Time currentTime)
        {
            Logic.ProcessLoggingIn(currentTime);
        }

        protected override bool Allows(IInternalState newState)
        {
            return newState is LoggedInState || newState is SetupState;
        }
    }
}
