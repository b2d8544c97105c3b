/*
 * Checks TokenProvider's revocation bookkeeping for one claims token and one entitlement token,
 * which it matches by their jti values.
 */
using System.Collections.Generic;
using Shared.Client.Logic.Provider;
using Shared.Client.Tokens;
using Xunit;

namespace Security.Tests
{
    public class TokenProviderTests
    {
        /// <summary>
        /// Claims token jti claims-1 and one entitlement token ent-1 for Site A, both built with
        /// Jwt.Create.
        /// </summary>
        private static TokenProvider SignedIn()
        {
            var provider = new TokenProvider
            {
                ClaimsToken = new ClaimsToken(Jwt.Create(new { jti = "claims-1", dn = "CN=dev,CN=alice,OU=local" })),
                AuthorizationData = new AuthorizationData
                {
                    Tokens = new List<EntitlementToken>
                    {
                        new EntitlementToken(Jwt.Create(new { jti = "ent-1", site = new { name = "Site A" } }))
                    }
                }
            };
            return provider;
        }

        [Fact]
        public void RevokingClaimsTokenKeepsFirstDeadlineAndReadsItOnce()
        {
            var provider = SignedIn();

            provider.UpdateTokenId("claims-1", 60);
            // The second, later deadline for the same id is ignored.
            provider.UpdateTokenId("claims-1", 600);

            Assert.Equal(TokenValidity.Revoking, provider.ClaimsTokenValidity);
            Assert.Equal(TokenValidity.Revoking, provider.EntitlementTokensValidity);
            // Reads about 60 seconds left, allowing for time passed since the update; the second
            // read returns 0, so the time is handed out only once.
            Assert.InRange(provider.GetRevocationTime("claims-1"), 55, 60);
            Assert.Equal(0, provider.GetRevocationTime("claims-1"));
        }

        [Fact]
        public void RevokedEntitlementTokenLeavesClaimsTokenValid()
        {
            var provider = SignedIn();

            // A time of 0 marks the entitlement token Revoked at once rather than Revoking.
            provider.UpdateTokenId("ent-1", 0);

            Assert.Equal(TokenValidity.Valid, provider.ClaimsTokenValidity);
            Assert.Equal(TokenValidity.Revoked, provider.EntitlementTokensValidity);
            Assert.Equal(0, provider.GetRevocationTime("ent-1"));
        }

        [Fact]
        public void UnknownTokenIdChangesNothing()
        {
            var provider = SignedIn();

            // An id that matches neither jti leaves both tokens Valid.
            provider.UpdateTokenId("other", 30);

            Assert.Equal(TokenValidity.Valid, provider.ClaimsTokenValidity);
            Assert.Equal(TokenValidity.Valid, provider.EntitlementTokensValidity);
        }

        [Fact]
        public void CleanUpRevokesAndNotifiesWithNull()
        {
            var provider = SignedIn();
            var notified = new List<object>();
            provider.OnClaimsTokenUpdated += token => notified.Add(token);
            provider.OnEntitlementTokensUpdated += data => notified.Add(data);

            provider.CleanUp();

            // CleanUp raises both update events once each, each with null.
            Assert.Equal(new object[] { null, null }, notified);
            Assert.Equal(TokenValidity.Revoked, provider.ClaimsTokenValidity);
        }
    }
}
