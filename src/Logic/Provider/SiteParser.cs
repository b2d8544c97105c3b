/*
 * Builds a Site from one entitlement token by copying site and token fields and converting each
 * gateway description into a Gateway.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Spa;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider
{
    public static class SiteParser
    {
        public static Site CreateSite(EntitlementToken entitlementToken, SpaConfigWithMode spaConfigWithMode)
        {
            var siteName = entitlementToken.SiteInfo.Name;
            var siteShortName = entitlementToken.SiteInfo.ShortName;
            // Missing route lists become empty lists, so Site receives no null route lists from
            // here.
            var routes = entitlementToken.SiteInfo.Routes ?? new List<string>();
            var excludedRoutes = entitlementToken.SiteInfo.ExcludedRoutes ?? new List<string>();
            var allocatedIpv4 = entitlementToken.TokenInfo.AllocatedIpv4;
            var allocatedIpv6 = entitlementToken.TokenInfo.AllocatedIpv6;

            // Gateways keep the token's order. The VPN protocol is passed as its enum name in
            // lower case, together with the gateway's name, URL and weight.
            var gateways = entitlementToken.SiteInfo.Gateways
                .Select(gatewayInfo =>
                    new Gateway(gatewayInfo.Name, gatewayInfo.VpndUrl,
                        gatewayInfo.VpnProtocol.ToString().ToLower(), gatewayInfo.Weight)).ToList();

            return new Site(siteName, siteShortName, allocatedIpv4, allocatedIpv6, gateways, entitlementToken.SiteInfo.EntitlementBasedRouting, routes, excludedRoutes, spaConfigWithMode);
        }
    }
}
