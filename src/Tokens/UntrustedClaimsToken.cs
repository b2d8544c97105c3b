using System.Collections.Generic;
using Shared.Base.Types;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The claims the device states about itself, in plain form.
    /// </summary>
    public class UntrustedClaimsToken
    {
        public Dictionary<string, object> Plain { get; } = new Dictionary<string, object>();

        public void AddClaims(ComparableDictionary claims)
        {
            foreach (var claim in claims)
            {
                AddClaim(claim.Key, claim.Value);
            }
        }

        public void AddClaim(string key, object value)
        {
            Plain[key] = value;
        }
    }
}
