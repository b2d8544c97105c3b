using System;
using System.Runtime.Serialization;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// One gateway of a site: where its tunnel listens (host:port) and how to reach its control
    /// channel.
    /// </summary>
    [DataContract]
    public class GatewayInfo
    {
        [DataMember(Name = "name")]
        public string Name { get; private set; }

        [DataMember(Name = "vpndUrl")]
        public string VpndUrl { get; private set; }

        [DataMember(Name = "vpnProtocol")]
        public string VpnProtocol { get; private set; }

        [DataMember(Name = "weight")]
        public int Weight { get; private set; }

        [DataMember(Name = "controlChannelUrl")]
        public Uri ControlChannelUrl { get; private set; }
    }
}
