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

        /// <summary>
        /// The token with this id is being revoked in timeLeft seconds (0: revoked now).
        /// </summary>
        void UpdateTokenId(string tokenId, int timeLeft);
    }
}
