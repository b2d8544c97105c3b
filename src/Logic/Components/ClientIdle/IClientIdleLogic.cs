using Shared.Base.Types;

namespace Shared.Client.Logic.Components.ClientIdle
{
    public delegate void ClientIdleTriggerDelegate();

    /// <summary>
    /// Raises OnTrigger when the user has been idle for too long.
    /// </summary>
    public interface IClientIdleLogic
    {
        event ClientIdleTriggerDelegate OnTrigger;
        void Process(Time currentTime);
    }
}
