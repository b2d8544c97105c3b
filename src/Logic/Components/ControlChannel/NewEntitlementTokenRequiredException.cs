/*
 * Thrown from ControlChannelRequestHandler.GetResult when the gateway answers with JSON-RPC error
 * -32003.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class NewEntitlementTokenRequiredException : Exception
    {
        public NewEntitlementTokenRequiredException(string message) : base(message)
        {
        }
    }
}
