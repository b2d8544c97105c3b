namespace Shared.Base.Stream.Interfaces
{
    /// <summary>
    /// One connection that carries whole text messages.
    /// </summary>
    public interface ITextMessageCommunication
    {
    }
}
