using System;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Components.Controller.Exceptions
{
    /// <summary>
    /// A RADIUS challenge failed or expired and has to start over.
    /// </summary>
    public class RadiusReinitializeException : Exception
    {
        public string ServerMessage { get; }

        public RadiusReinitializeException(HttpException innerException, string serverMessage) : base(serverMessage ?? innerException.Message, innerException)
        {
            ServerMessage = serverMessage;
        }
    }
}
