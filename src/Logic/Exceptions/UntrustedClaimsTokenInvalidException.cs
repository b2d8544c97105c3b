/*
 * Exception carrying only a message and adding nothing to Exception.
 */
using System;

namespace Shared.Client.Logic.Exceptions
{
    public class UntrustedClaimsTokenInvalidException : Exception
    {
        public UntrustedClaimsTokenInvalidException(string message) : base(message)
        {
        }
    }
}
