/*
 * Site data carried in an entitlement token, read through private setters from the camel-case JSON
 * keys in each DataMember. Gateways starts as an empty list on construction. Routes and
 * ExcludedRoutes have no initializer and are null unless set, so readers must check them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The site an entitlement token is for.
    /// </summary>
    [DataContract]
    public class SiteInfo
    {
        [DataMember(Name = "id")]
        public string Id { get; private set; }

        [DataMember(Name = "name")]
        public string Name { get; private set; }

        [DataMember(Name = "shortName")]
        public string ShortName { get; private set; }

        [DataMember(Name = "spaKey")]
        public string SpaKey { get; private set; }

        [DataMember(Name = "routes")]
        public List<string> Routes { get; private set; }

        [DataMember(Name = "excludedRoutes")]
        public List<string> ExcludedRoutes { get; private set; }

        [DataMember(Name = "gateways")]
        public List<GatewayInfo> Gateways { get; private set; } = new List<GatewayInfo>();

        [DataMember(Name = "entitlementBasedRouting")]
        public bool EntitlementBasedRouting { get; private set; }

        [DataMember(Name = "apiVersion")]
        public int ApiVersion { get; private set; }
    }
}
