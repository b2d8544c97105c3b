/*
 * Thrown from ControlChannelRequestHandler.GetResult for JSON-RPC error code -32002.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class NewClaimsTokenRequiredException : Exception
    {
        public NewClaimsTokenRequiredException(string message) : base(message)
        {
        }
    }
}
