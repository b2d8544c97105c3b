/*
 * Checks SiteConfigToDeploy's two conversions: a SiteConfig into a VpnDeployment, read back
 * through Serializer, and a VPN site status into the site state shown for a site.
 */
using System.Collections.Generic;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Spa;
using Shared.Openssl;
using Shared.Utility.Json;
using Shared.Vpn;
using Xunit;

namespace Security.Tests
{
    public class SiteConfigToDeployTests
    {
        [Fact]
        public void DeploymentCarriesSitesGatewaysAndDns()
        {
            // One site with one gateway whose address is a single host:port string.
            var site = new Site("Site A", "A", "10.200.0.1", null, new List<Gateway> { new Gateway("gw-a", "127.0.0.1:4443", "tls", 100) },
                true, new List<string> { "10.98.0.0/16" }, new List<string>(), new SpaConfig().ToSpaConfig());
            var config = new SiteConfig(new List<Site> { site }) { DnsServers = new List<string> { "10.98.0.53" }, DnsSearchDomains = new List<string> { "corp" } };

            var deployment = Serializer.ToObject<VpnDeployment>(SiteConfigToDeploy.ToDeployment(config));

            var vpnSite = Assert.Single(deployment.Sites);
            Assert.Equal("10.200.0.1", vpnSite.Ip4);
            Assert.Equal(new[] { "10.98.0.0/16" }, vpnSite.Routes);
            Assert.True(vpnSite.EntitlementBasedRouting);
            var gateway = Assert.Single(vpnSite.Gateways);
            Assert.Equal(("gw-a", "127.0.0.1", 4443, "tls"), (gateway.Id, gateway.Hostname, gateway.Port, gateway.Protocol));
            Assert.Equal(new[] { "corp" }, deployment.SearchDomains);
        }

        [Fact]
        public void SiteStateIsUpOnlyWhenReadyAndCertificateErrorsAreNamed()
        {
            // Each call returns a map keyed by site name; the test reads its own site.
            var up = SiteConfigToDeploy.ConvertToSiteStatus("Site A", "gw-a", "", "127.0.0.1", VpnSiteStatus.Up, SslErrorCode.NONE, 1)["Site A"];
            var connected = SiteConfigToDeploy.ConvertToSiteStatus("Site A", "gw-a", "", "127.0.0.1", VpnSiteStatus.Connected, SslErrorCode.NONE, 1)["Site A"];
            var badCa = SiteConfigToDeploy.ConvertToSiteStatus("Site A", null, null, null, VpnSiteStatus.Down, SslErrorCode.ERR_CONNECT_CA_CERT_ERROR, 0)["Site A"];

            Assert.Equal((SiteState.Up, "gw-a", 0), (up.SiteState, up.Gateway, up.ErrorCode));
            // Connected still maps to Down; only Up gives SiteState.Up, with the gateway kept and
            // error code 0.
            Assert.Equal(SiteState.Down, connected.SiteState);
            // The CA certificate SSL error is reported as the BadCaCertificate driver error code.
            Assert.Equal((int) VpnDriverError.BadCaCertificate, badCa.ErrorCode);
        }
    }
}
