/*
 * Token states; default(TokenValidity) is Valid, the value 0.
 */
namespace Shared.Client.Tokens
{
    public enum TokenValidity
    {
        Valid,
        Expiring,
        NeedsRefresh,
        Expired,
        Revoking,
        Revoked
    }
}
