using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ITokenProvider
    {
        event EntitlementTokensUpdated OnEntitlementTokensUpdated;
        event ClaimsTokenUpdated OnClaimsTokenUpdated;
        TokenValidity EntitlementTokensValidity { get; set; }
        TokenValidity ClaimsTokenValidity { get; set; }
        ClaimsToken ClaimsToken { get; set; }
        AuthorizationData AuthorizationData { get; set; }
        void CleanUp();
        EntitlementToken GetEntitlementToken(string site);
        int GetRevocationTime(string tokenId);
    }
}
