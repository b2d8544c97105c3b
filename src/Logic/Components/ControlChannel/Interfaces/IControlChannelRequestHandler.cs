namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// A request in flight; its result can be read once ResultCollected is true.
    /// </summary>
    public interface IControlChannelRequestHandler<T>
    {
        bool ResultCollected();
        T GetResult();
    }
}
