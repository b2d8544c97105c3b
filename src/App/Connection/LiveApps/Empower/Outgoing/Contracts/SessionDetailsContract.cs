/*
 * Session state sent to the UI under sessionDetails: the user name, a connected flag and both
 * addresses. The DataMember names fix the keys, for example ip4 and ip6.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts {
    [DataContract]
    public class SessionDetailsContract {
        [DataMember(Name = "username")]
        public string Username { get; set; }

        [DataMember(Name = "connected")]
        public bool Connected { get; set; }

        [DataMember(Name = "ip4")]
        public string Ip4 { get; set; }

        [DataMember(Name = "ip6")]
        public string Ip6 { get; set; }
    }
}
