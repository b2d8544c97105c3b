/*
 * Keeps the current claims token and the authorization data with its entitlement tokens, and
 * tracks whether each is valid, revoking or revoked. An event is raised whenever either value is
 * assigned. UpdateTokenId applies a revocation notice by matching its id first against the claims
 * token and then against the entitlement tokens. A claims-token match also records when the
 * revocation ends, and GetRevocationTime reads that record once.
 */
using System;
using System.Collections.Generic;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Provider
{
    public class TokenProvider : ITokenProvider
    {
        public event EntitlementTokensUpdated OnEntitlementTokensUpdated;
        public event ClaimsTokenUpdated OnClaimsTokenUpdated;
        public TokenValidity EntitlementTokensValidity { get; set; }

        public TokenValidity ClaimsTokenValidity { get; set; }
        
        private Dictionary<string, DateTime> RevocationTime { get; }
        private ClaimsToken _claimsToken;

        public ClaimsToken ClaimsToken
        {
            get => _claimsToken;
            set
            {
                // Assigning null marks the claims token revoked, and any other value marks it
                // valid. The event fires in both cases.
                ClaimsTokenValidity = value == null ? TokenValidity.Revoked : TokenValidity.Valid;
                _claimsToken = value;
                NotifyOnClaimsTokenUpdated(value);
            }
        }

        private AuthorizationData _authorizationData;

        public AuthorizationData AuthorizationData
        {
            get => _authorizationData;
            set
            {
                // Any assignment, including null, marks the entitlements valid.
                EntitlementTokensValidity = TokenValidity.Valid;
                
                _authorizationData = value;
                NotifyOnEntitlementTokensUpdated(value);
            }
        }

        public TokenProvider()
        {
            RevocationTime = new Dictionary<string, DateTime>();
        }

        /// <summary>
        /// Clears the revocation times and both tokens. Assigning null raises both update events
        /// with null.
        /// </summary>
        public void CleanUp()
        {
            lock (RevocationTime)
            {
                RevocationTime.Clear();
            }
            ClaimsToken = null;
            AuthorizationData = null;
        }

        public void UpdateTokenId(string tokenId, int timeLeft)
        {
            Log.Debug($"[UpdateTokenId: tokenId '{tokenId}']");

            // Zero seconds left means revoked now. Any other value means the revocation is under
            // way.
            var validity = timeLeft == 0 ? TokenValidity.Revoked : TokenValidity.Revoking;

            // A claims-token match sets both validities and records the end time. An entitlement
            // match sets only the entitlement validity. Both checks read the current tokens.
            if (CheckIfTokenIdMatchClaimsToken(tokenId))
            {
                StoreRevocationTime(tokenId, timeLeft);
                ClaimsTokenValidity = validity;
                EntitlementTokensValidity = validity;
            }
            else if (CheckIfTokenIdMatchEntitlementToken(tokenId))
            {
                EntitlementTokensValidity = validity;
            }
            else
            {
                Log.Warn($"[Supply: Got tokenid that didn't match ClaimsToken or EntitlementToken '{tokenId}']");
            }
        }

        public EntitlementToken GetEntitlementToken(string site)
        {
            // Returns the first entitlement token whose site name equals site, or null.
            return AuthorizationData.Tokens.Find(token => token.SiteInfo.Name == site);
        }

        private void StoreRevocationTime(string tokenId, int time)
        {
            lock (RevocationTime)
            {
                // The first end time recorded for an id is kept. Later notices for that id are
                // ignored until the time is read.
                if (!RevocationTime.ContainsKey(tokenId))
                {
                    DateTime end = DateTime.Now + TimeSpan.FromSeconds(time);
                    RevocationTime.Add(tokenId, end);
                }
            }
        }

        public int GetRevocationTime(string tokenId)
        {
            lock (RevocationTime)
            {
                if (!RevocationTime.TryGetValue(tokenId, out DateTime stop))
                {
                    return 0;
                }

                // Reading removes the entry, so a second call returns 0. An end 90 seconds ahead
                // returns about 90, and an end already past returns a negative number.
                RevocationTime.Remove(tokenId);
                return (int) (stop - DateTime.Now).TotalSeconds;
            }
        }

        #region Private methods

        private bool CheckIfTokenIdMatchClaimsToken(string tokenId)
        {
            Log.Debug(
                $"[CheckIfTokenIdMatchClaimsToken: incoming tokenId '{tokenId}', current claimsTokenId {ClaimsToken.Info.TokenId}]");

            if (ClaimsToken.Info.TokenId == tokenId)
            {
                return true;
            }

            return false;
        }

        private bool CheckIfTokenIdMatchEntitlementToken(string tokenId)
        {
            foreach (var entitlementToken in AuthorizationData.Tokens)
            {
                Log.Debug(
                    $"[CheckIfTokenIdMatchEntitlementToken: incoming tokenId '{tokenId}', current entitlementTokenId {entitlementToken.TokenInfo.TokenId}]");

                if (entitlementToken.TokenInfo.TokenId == tokenId)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Notify methods

        private void NotifyOnClaimsTokenUpdated(ClaimsToken claimsToken)
        {
            OnClaimsTokenUpdated?.Invoke(claimsToken);
        }

        private void NotifyOnEntitlementTokensUpdated(AuthorizationData authorizationData)
        {
            OnEntitlementTokensUpdated?.Invoke(authorizationData);
        }

        #endregion
    }
}
