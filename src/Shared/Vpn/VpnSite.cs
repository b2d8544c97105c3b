/*
 * Describes one VPN site as a data contract whose JSON names are the camel-case keys in each
 * DataMember. A new instance starts with empty route, gateway and excluded-route lists, so code
 * may add to them at once. Its name, addresses and SPA settings stay null until set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.Spa;

namespace Shared.Vpn
{
    /// <summary>
    /// A site of the deployment: its addresses, routes and gateways.
    /// </summary>
    [DataContract]
    public class VpnSite
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "ip4")]
        public string Ip4 { get; set; }

        [DataMember(Name = "ip6")]
        public string Ip6 { get; set; }

        [DataMember(Name = "routes")]
        public List<string> Routes { get; set; } = new List<string>();

        [DataMember(Name = "gateways")]
        public List<VpnGateway> Gateways { get; set; } = new List<VpnGateway>();

        [DataMember(Name = "excludedRoutes")]
        public List<string> ExcludedRoutes { get; set; } = new List<string>();

        [DataMember(Name = "spa")]
        public SpaConfigWithMode SpaConfigWithMode { get; set; }

        [DataMember(Name = "entitlementBasedRouting")]
        public bool EntitlementBasedRouting { get; set; }
    }
}
