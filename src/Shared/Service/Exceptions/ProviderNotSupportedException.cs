/*
 * Signals an unsupported provider with only a message; it is the base of the onboarding variant.
 */
using System;

namespace Shared.Service.Exceptions
{
    public class ProviderNotSupportedException : Exception
    {
        public ProviderNotSupportedException(string message) : base(message)
        {
        }
    }
}
