using System.Collections.Generic;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// The entitlement tokens the controller granted, one per site.
    /// </summary>
    public class EntitlementTokenResponse
    {
        public List<EntitlementToken> Tokens { get; set; } = new List<EntitlementToken>();
    }
}
