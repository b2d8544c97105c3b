/*
 * Thrown from ControlChannelRequestHandler.GetResult for JSON-RPC error code -32004.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class SessionNotFoundException : Exception
    {
        public SessionNotFoundException(string message) : base(message)
        {
        }
    }
}
