/*
 * Getter-only record of one site. The lists are stored as the references passed in, so later
 * changes a caller makes to them show through here.
 */
using System.Collections.Generic;
using Shared.Client.Spa;

namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// One site as the tunnel is set up for it.
    /// </summary>
    public class Site
    {
        public string Name { get; }
        public string ShortName { get; }
        public string AllocatedIpv4 { get; }
        public string AllocatedIpv6 { get; }
        public List<Gateway.Types.Gateway> Gateways { get; }
        public bool EntitlementBasedRouting { get; }
        public List<string> Routes { get; }
        public List<string> ExcludedRoutes { get; }
        public SpaConfigWithMode SpaConfigWithMode { get; }

        /// <summary>
        /// No argument is checked. A null Gateways makes ToDeployment's Select throw, and each
        /// gateway address must have the "host:port" form that ToDeployment splits.
        /// </summary>
        public Site(string name, string shortName, string allocatedIpv4, string allocatedIpv6, List<Gateway.Types.Gateway> gateways,
            bool entitlementBasedRouting, List<string> routes, List<string> excludedRoutes, SpaConfigWithMode spaConfigWithMode)
        {
            Name = name;
            ShortName = shortName;
            AllocatedIpv4 = allocatedIpv4;
            AllocatedIpv6 = allocatedIpv6;
            Gateways = gateways;
            EntitlementBasedRouting = entitlementBasedRouting;
            Routes = routes;
            ExcludedRoutes = excludedRoutes;
            SpaConfigWithMode = spaConfigWithMode;
        }
    }
}
