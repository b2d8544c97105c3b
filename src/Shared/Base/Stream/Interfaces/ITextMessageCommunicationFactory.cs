namespace Shared.Base.Stream.Interfaces
{
    /// <summary>
    /// Opens a text message connection to the gateway of a site.
    /// </summary>
    public interface ITextMessageCommunicationFactory
    {
        ITextMessageCommunication CreateCommunication(string siteName);
    }
}
