/*
 * Data contract that serializes a site and gateway pair under the keys site-id and gw-id, with the
 * id member set to the same fixed value for every instance by the constructor.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Gateway.Types
{
    [DataContract]
    public class DisconnectedGateway
    {
        [DataMember(Name = "id")]
        public readonly string ConfigId;

        [DataMember(Name = "site-id")]
        public readonly string SiteId;

        [DataMember(Name = "gw-id")]
        public readonly string GatewayId;

        public DisconnectedGateway(string siteId, string gatewayId)
        {
            ConfigId = "staticid";
            SiteId = siteId;
            GatewayId = gatewayId;
        }
    }
}
