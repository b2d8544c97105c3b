using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Signs out and tears the session down; then comes the setup again.
    /// </summary>
    public class DisconnectingState : InternalState
    {
        public DisconnectingState(BusinessLogic logic) : base(logic)
        {
        }

        public override ConnectionStatus ConnectionStatus => ConnectionStatus.Disconnecting;

        public override void Process(Time currentTime)
        {
            Logic.ProcessDisconnecting();
        }

        protected override bool Allows(IInternalState newState)
        {
            return newState is SetupState;
        }
    }
}
