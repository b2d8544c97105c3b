/*
 * Holds a token's id (JSON "jti") and its allocated IPv4 and IPv6 addresses; the setters are
 * private, so outside code only reads them.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Tokens
{
    [DataContract]
    public class EntitlementTokenInfo
    {
        [DataMember(Name = "jti")]
        public string TokenId { get; private set; }

        [DataMember(Name = "allocatedIpv4")]
        public string AllocatedIpv4 { get; private set; }

        [DataMember(Name = "allocatedIpv6")]
        public string AllocatedIpv6 { get; private set; }
    }
}
