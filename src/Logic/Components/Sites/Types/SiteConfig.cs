/*
 * Holds the site list, fixed at construction, plus certificate, DNS, ringfence, verification,
 * controller and background settings that are set afterwards.
 */
using System.Collections.Generic;
using Shared.Client.Logic.Provider.Contracts;

namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// Everything the tunnel needs: the sites, the certificates and the network settings.
    /// </summary>
    public class SiteConfig
    {
        public List<Site> Sites { get; }
        public string CaCert { get; set; }
        public string ClientCertificateP12 { get; set; }
        public List<string> DnsServers { get; set; }
        public List<string> DnsSearchDomains { get; set; }
        public bool BlockLocalDnsRequests { get; set; }
        public List<RingfenceContract> RingfenceRules { get; set; }
        public bool VerifyFirewall { get; set; }
        public bool VerifyRoutes { get; set; }
        public List<string> Controllers { get; set; }
        public bool Background { get; set; }

        public SiteConfig(List<Site> sites)
        {
            Sites = sites;
        }

        /// <summary>
        /// Sites must not be null, while a null Controllers prints as empty; e.g. 2 sites and
        /// controllers a, b give "Sites: 2, Controllers: a, b".
        /// </summary>
        public override string ToString()
        {
            return $"Sites: {Sites.Count}, Controllers: {string.Join(", ", Controllers ?? new List<string>())}";
        }
    }
}
