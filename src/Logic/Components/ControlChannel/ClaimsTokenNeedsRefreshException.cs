/*
 * Thrown from ControlChannelRequestHandler.GetResult for JSON-RPC error code -32001.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ClaimsTokenNeedsRefreshException : Exception
    {
        public ClaimsTokenNeedsRefreshException(string message) : base(message)
        {
        }
    }
}
