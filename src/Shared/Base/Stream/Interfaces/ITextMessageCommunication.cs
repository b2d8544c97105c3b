using System;

namespace Shared.Base.Stream.Interfaces
{
    /// <summary>
    /// One connection that carries whole text messages. Both calls throw an IOException once the
    /// connection is closed.
    /// </summary>
    public interface ITextMessageCommunication : IDisposable
    {
        void Send(string message);

        /// <summary>
        /// Blocks until the next message arrives.
        /// </summary>
        string Receive();
    }
}
