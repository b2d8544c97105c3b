using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The controller's answer to an authorization: the entitlement tokens and what comes with
    /// them.
    /// </summary>
    public class AuthorizationData : EntitlementTokenResponse
    {
        public List<SiteEntitlements> SiteEntitlements { get; set; } = new List<SiteEntitlements>();
        public List<RingfenceRuleContract> RingfenceRules { get; set; } = new List<RingfenceRuleContract>();
        public string MessageOfTheDay { get; set; }
        public string ClientUpdateUrl { get; set; }
        public bool TamperProofing { get; set; }
    }
}
