using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// What the user is entitled to on one site.
    /// </summary>
    [DataContract]
    public class SiteEntitlements
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "entitlements")]
        public List<Entitlement> Entitlements { get; set; } = new List<Entitlement>();
    }
}
