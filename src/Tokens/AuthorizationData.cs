using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The controller's answer to an authorization: the entitlement tokens and what comes with
    /// them. Lists the answer leaves out (or sends as null) are empty.
    /// </summary>
    [DataContract]
    public class AuthorizationData : EntitlementTokenResponse
    {
        // An array, so that reading JSON sets it rather than filling the copy the getter made.
        [DataMember(Name = "entitlementTokens")]
        private string[] EntitlementTokens
        {
            get => Tokens?.Select(token => token.Token).ToArray();
            set => Tokens = value?.Select(token => new EntitlementToken(token)).ToList() ?? new List<EntitlementToken>();
        }

        [DataMember(Name = "siteEntitlements")]
        public List<SiteEntitlements> SiteEntitlements { get; set; } = new List<SiteEntitlements>();

        [DataMember(Name = "ringfenceRules")]
        public List<RingfenceRuleContract> RingfenceRules { get; set; } = new List<RingfenceRuleContract>();

        [DataMember(Name = "messageOfTheDay")]
        public string MessageOfTheDay { get; set; }

        [DataMember(Name = "clientUpdateUrl")]
        public string ClientUpdateUrl { get; set; }

        [DataMember(Name = "tamperProofing")]
        public bool TamperProofing { get; set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            SiteEntitlements ??= new List<SiteEntitlements>();
            RingfenceRules ??= new List<RingfenceRuleContract>();
        }
    }
}
