using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Utility.Json;

namespace Shared.Vpn
{
    /// <summary>
    /// What the VPN device is told to set up. Two deployments are equal when they serialize
    /// alike.
    /// </summary>
    [DataContract]
    public class VpnDeployment
    {
        [DataMember(Name = "sites")]
        public List<VpnSite> Sites { get; set; } = new List<VpnSite>();

        [DataMember(Name = "dnsServers")]
        public List<string> DnsServers { get; set; }

        [DataMember(Name = "searchDomains")]
        public List<string> SearchDomains { get; set; }

        public override bool Equals(object obj)
        {
            return obj is VpnDeployment other && Serializer.ToJson(this) == Serializer.ToJson(other);
        }

        public override int GetHashCode()
        {
            return Serializer.ToJson(this).GetHashCode();
        }
    }
}
