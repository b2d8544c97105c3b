/*
 * Exposes the current untrusted claims token and an event raised when it is updated.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface IUntrustedClaimsTokenConsumer
    {
        event UntrustedClaimsTokenUpdated OnUntrustedClaimsTokenUpdated;
        UntrustedClaimsToken UntrustedClaimsToken { get; }
    }
}
