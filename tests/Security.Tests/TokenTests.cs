/*
 * Checks that EntitlementToken reads its JWT claims into typed fields and that ClaimsToken refuses
 * malformed input with FormatException.
 */
using System;
using Shared.Client.Tokens;
using Xunit;

namespace Security.Tests
{
    public class TokenTests
    {
        [Fact]
        public void EntitlementTokenReadsSiteGatewaysAndAddresses()
        {
            // The claims carry the token id, an allocated address, a site with gateways, and site
            // entitlements; each assertion reads one of them back.
            var token = new EntitlementToken(Jwt.Create(new
            {
                jti = "ent-1",
                allocatedIpv4 = "10.0.0.5",
                site = new
                {
                    id = "s1",
                    name = "Site A",
                    routes = new[] { "10.1.0.0/16" },
                    gateways = new[] { new { name = "gw1", vpndUrl = "127.0.0.1:4443", vpnProtocol = "tls", weight = 100 } }
                },
                siteEntitlements = new { name = "Site A", entitlements = new[] { new { name = "web" } } }
            }));

            Assert.Equal("ent-1", token.TokenInfo.TokenId);
            Assert.Equal("10.0.0.5", token.TokenInfo.AllocatedIpv4);
            Assert.Equal("Site A", token.SiteInfo.Name);
            Assert.Equal("127.0.0.1:4443", token.SiteInfo.Gateways[0].VpndUrl);
            Assert.Single(token.SiteEntitlements.Entitlements);
        }

        [Theory]
        [InlineData("not-a-token")]
        [InlineData("a.bm90IGpzb24.c")]
        public void MalformedTokenIsAFormatError(string raw)
        {
            Assert.Throws<FormatException>(() => new ClaimsToken(raw));
        }
    }
}
