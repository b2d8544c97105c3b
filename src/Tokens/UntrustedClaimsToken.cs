using System;
using System.Collections.Generic;
using System.Text;
using Shared.Base.Types;
using Shared.Utility.Json;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The claims the device states about itself, in plain form.
    /// </summary>
    public class UntrustedClaimsToken
    {
        public Dictionary<string, object> Plain { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The claims as the gateways take them: a token header.payload.signature in base64url
        /// whose payload is the claims, unsigned.
        /// </summary>
        public string Token => Base64Url("{\"alg\":\"none\"}") + "." + Base64Url(Serializer.ToJson(Plain)) + ".";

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

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
