using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The token that entitles the user to one site; its payload holds the token info at the top,
    /// the site under "site" and the entitlements under "siteEntitlements".
    /// </summary>
    public class EntitlementToken : JsonWebToken
    {
        public SiteInfo SiteInfo { get; }
        public EntitlementTokenInfo TokenInfo { get; }
        public SiteEntitlements SiteEntitlements { get; }

        public EntitlementToken(string token) : base(token)
        {
            TokenInfo = Payload.ToObject<EntitlementTokenInfo>();
            SiteInfo = Payload["site"]?.ToObject<SiteInfo>() ?? new SiteInfo();
            SiteEntitlements = Payload["siteEntitlements"]?.ToObject<SiteEntitlements>() ?? new SiteEntitlements();
        }
    }
}
