using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
    /// <summary>
    /// Keeps the control channel to one gateway.
    /// </summary>
    public interface IGatewayLogic
    {
        LogicStatus Status { get; }
        void Process(Time currentTime);
        void Dispose();
    }
}
