using System;

namespace Shared.Client.Logic.Exceptions
{
    /// <summary>
    /// An error whose message is shown to the user. Retry tells whether the user can try again;
    /// ServerMessage is the controller's own text, when it sent one.
    /// </summary>
    public class ErrorMessageException : Exception
    {
        public string ServerMessage { get; }
        public bool Retry { get; }

        public ErrorMessageException(string message) : this(message, null, false)
        {
        }

        public ErrorMessageException(string message, bool retry) : this(message, null, retry)
        {
        }

        public ErrorMessageException(string message, string serverMessage, bool retry) : base(message)
        {
            ServerMessage = serverMessage;
            Retry = retry;
        }
    }
}
