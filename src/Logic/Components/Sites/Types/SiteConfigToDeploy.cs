/*
 * Translates between the client's site types and the VPN layer's. ToDeployment serializes sites,
 * gateways, DNS servers and search domains into VpnDeployment JSON. ConvertToSiteStatus wraps one
 * tunnel's status and SSL error into a one-entry map keyed by site name.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Openssl;
using Shared.Utility.Json;
using Shared.Vpn;

namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// Converts between the site configuration and the VPN device's deployment and site states.
    /// </summary>
    public static class SiteConfigToDeploy
    {
        /// <summary>
        /// The deployment JSON of a site configuration. A gateway's address is "host:port".
        /// </summary>
        public static string ToDeployment(SiteConfig siteConfig)
        {
            // The address is split at its last colon so bracketed IPv6 works: "[a::b]:443" gives
            // hostname a::b and port 443, and "host:8443" gives host and 8443. An address with no
            // colon makes Substring throw on -1, and a non-numeric port makes int.Parse throw.
            // Certificates, ringfence rules, verification flags and BlockLocalDnsRequests are not
            // carried into the deployment.
            return Serializer.ToJson(new VpnDeployment
            {
                Sites = siteConfig.Sites.Select(site => new VpnSite
                {
                    Name = site.Name,
                    Ip4 = site.AllocatedIpv4,
                    Ip6 = site.AllocatedIpv6,
                    Routes = site.Routes,
                    ExcludedRoutes = site.ExcludedRoutes,
                    EntitlementBasedRouting = site.EntitlementBasedRouting,
                    SpaConfigWithMode = site.SpaConfigWithMode,
                    Gateways = site.Gateways.Select(gateway => new VpnGateway
                    {
                        Id = gateway.Id,
                        Hostname = gateway.Address.Substring(0, gateway.Address.LastIndexOf(':')).Trim('[', ']'),
                        Port = int.Parse(gateway.Address.Substring(gateway.Address.LastIndexOf(':') + 1)),
                        Protocol = gateway.Protocol,
                        Weight = gateway.Weight
                    }).ToList()
                }).ToList(),
                DnsServers = siteConfig.DnsServers,
                SearchDomains = siteConfig.DnsSearchDomains
            });
        }

        /// <summary>
        /// The state of a site's tunnel: up once the gateway is ready. A refused client
        /// certificate or CA becomes the matching VpnDriverError.
        /// </summary>
        public static Dictionary<string, SiteStatus> ConvertToSiteStatus(string site, string gatewayId, string gatewayHost, string gatewayIp,
            VpnSiteStatus status, SslErrorCode error, int protocolVersion)
        {
            // Only the client-certificate and CA-certificate SSL errors map to a driver code. Any
            // other error, and NONE, leaves ErrorCode at 0, though Error still gets the enum name
            // unless the error is NONE.
            var errorCode = error == SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR ? (int) VpnDriverError.BadCertificate
                : error == SslErrorCode.ERR_CONNECT_CA_CERT_ERROR ? (int) VpnDriverError.BadCaCertificate
                : 0;
            // Status is the lowercased enum name, e.g. VpnSiteStatus.Up gives "up"; every status
            // other than Up becomes SiteState.Down.
            return new Dictionary<string, SiteStatus>
            {
                {
                    site, new SiteStatus
                    {
                        SiteState = status == VpnSiteStatus.Up ? SiteState.Up : SiteState.Down,
                        Gateway = gatewayId,
                        Host = gatewayHost,
                        Ip = gatewayIp,
                        Status = status.ToString().ToLower(),
                        ErrorCode = errorCode,
                        Error = error == SslErrorCode.NONE ? null : error.ToString()
                    }
                }
            };
        }
    }
}
