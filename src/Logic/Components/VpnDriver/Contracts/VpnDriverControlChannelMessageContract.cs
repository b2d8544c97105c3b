using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.VpnDriver.Contracts
{
    /// <summary>
    /// A control channel message for the gateway of one site.
    /// </summary>
    [DataContract]
    public class VpnDriverControlChannelMessageContract
    {
        [DataMember(Name = "siteId")]
        public string SiteId { get; set; }

        [DataMember(Name = "message")]
        public object Message { get; set; }
    }
}
