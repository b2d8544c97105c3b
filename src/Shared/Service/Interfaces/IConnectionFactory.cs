using System;
using Shared.Base.Stream.Interfaces;

namespace Shared.Service.Interfaces
{
    /// <summary>
    /// Serves one new connection; returns null when the connection was dropped.
    /// </summary>
    public interface IConnectionFactory
    {
        IDisposable CreateLiveApp(ITextMessageCommunication communication);
    }
}
