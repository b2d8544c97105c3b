using Shared.Base.Types;

namespace Shared.Client.Logic.Components.ClientIdle
{
    /// <summary>
    /// Signs the user out after staying idle too long.
    /// </summary>
    public class ClientIdleLogic : IClientIdleLogic
    {
        public event ClientIdleTriggerDelegate OnTrigger;

        public void Process(Time currentTime)
        {
        }
    }
}
