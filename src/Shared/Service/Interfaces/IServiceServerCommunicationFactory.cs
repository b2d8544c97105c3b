using Shared.Base.Stream.Interfaces;

namespace Shared.Service.Interfaces
{
    /// <summary>
    /// The local server that UI programs connect to.
    /// </summary>
    public interface IServiceServerCommunicationFactory
    {
        void Start();

        /// <summary>
        /// Blocks until the next connection arrives; null once the server is stopped.
        /// </summary>
        ITextMessageCommunication Accept();

        void Stop();
    }
}
