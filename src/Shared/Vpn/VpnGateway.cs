using System;
using System.Runtime.Serialization;

namespace Shared.Vpn
{
    /// <summary>
    /// A gateway of a deployed site, with the health the tunnel has seen of it.
    /// </summary>
    [DataContract]
    public class VpnGateway
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "hostname")]
        public string Hostname { get; set; }

        [DataMember(Name = "port")]
        public int Port { get; set; }

        [DataMember(Name = "protocol")]
        public string Protocol { get; set; }

        [DataMember(Name = "weight")]
        public int Weight { get; set; }

        public uint AppsTotal { get; set; }
        public uint AppsUnhealthy { get; set; }
        public DateTime AppsHealthTime { get; set; }
        public DateTime DeadAt { get; set; }
    }
}
