/*
 * A profile entry in the profiles list of a setModel message. The DataMember names fix the JSON
 * keys as id, name, server and identityProvider, whatever the C# names are.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts {
    [DataContract]
    public class ProfileOutgoingContract {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "server")]
        public string Server { get; set; }

        [DataMember(Name = "identityProvider")]
        public string IdentityProvider { get; set; }
    }
}
