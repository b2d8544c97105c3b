/*
 * Value type for DNS settings. The constructor turns null lists into empty ones, so Equals and
 * GetHashCode never meet a null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// DNS settings the controller hands out; equal when every value is equal.
    /// </summary>
    public class DnsSettings
    {
        public List<string> DnsServers { get; }
        public List<string> DnsSearchDomains { get; }
        public bool BlockLocalDnsRequests { get; }

        public DnsSettings() : this(new List<string>(), new List<string>(), false)
        {
        }

        public DnsSettings(List<string> dnsServers, List<string> dnsSearchDomains, bool blockLocalDnsRequests)
        {
            DnsServers = dnsServers ?? new List<string>();
            DnsSearchDomains = dnsSearchDomains ?? new List<string>();
            BlockLocalDnsRequests = blockLocalDnsRequests;
        }

        public override bool Equals(object obj)
        {
            // The lists must match in order as well as content: servers [a, b] and [b, a] are not
            // equal.
            return obj is DnsSettings other &&
                   DnsServers.SequenceEqual(other.DnsServers) &&
                   DnsSearchDomains.SequenceEqual(other.DnsSearchDomains) &&
                   BlockLocalDnsRequests == other.BlockLocalDnsRequests;
        }

        public override int GetHashCode()
        {
            // Uses only the counts and the flag, so equal objects always hash alike; e.g. 2
            // servers, 1 domain and blocking give 2 ^ 256 ^ 65536 = 65794.
            return DnsServers.Count ^ (DnsSearchDomains.Count << 8) ^ (BlockLocalDnsRequests ? 1 << 16 : 0);
        }
    }
}
