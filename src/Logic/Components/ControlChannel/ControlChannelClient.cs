using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel
{
    /// <summary>
    /// The control channel to one gateway: JSON-RPC over the site's tunnel. The client sends
    /// "login" and "update-tokens"; the gateway's own requests call the public methods here.
    /// </summary>
    public class ControlChannelClient : IControlChannelClient, IJsonRpcService
    {
        private readonly JsonRpcWorker _worker;
        private readonly ITokenProvider _tokenProvider;
        private readonly IRemedyConsumer _remedyConsumer;

        public event AppUpdateDelegate OnAppUpdate;

        public Connection Connection => _worker.Connected ? Connection.Connected : Connection.Disconnected;

        public ControlChannelClient(JsonRpcWorker worker, ITokenProvider tokenProvider, IRemedyConsumer remedyConsumer)
        {
            _worker = worker;
            _tokenProvider = tokenProvider;
            _remedyConsumer = remedyConsumer;
            _worker.UpgradeService(this);
        }

        /// <summary>
        /// The gateway asks for a remedy: kind "otp" (a second factor of the provider named),
        /// "reason", "password" or "message".
        /// </summary>
        public bool remedy(string id, string kind, string message, string displayName, string claimSuffix, string providerId)
        {
            _remedyConsumer.Consume(new RemedyConsumable
            {
                Id = id,
                Kind = kind,
                Message = message,
                RemedyProperties = new RemedyProperties { DisplayName = displayName, ClaimSuffix = claimSuffix },
                ProviderId = Guid.TryParse(providerId, out var provider) ? provider : Guid.Empty
            });
            return true;
        }

        /// <summary>
        /// The gateway announces the apps the user is entitled to.
        /// </summary>
        public bool setApps(List<AppShortcut> apps)
        {
            OnAppUpdate?.Invoke(new AppsContract { Apps = apps });
            return true;
        }

        /// <summary>
        /// The gateway's notice that a token is being revoked in timeLeft seconds.
        /// </summary>
        public bool revokeToken(string tokenId, int timeLeft)
        {
            _tokenProvider.UpdateTokenId(tokenId, timeLeft);
            return true;
        }

        public IControlChannelRequestHandler<bool> BeginLogin(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
        {
            return Begin("login", claimsToken, untrustedClaimsToken, entitlementToken);
        }

        public IControlChannelRequestHandler<bool> BeginUpdateTokens(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
        {
            return Begin("update-tokens", claimsToken, untrustedClaimsToken, entitlementToken);
        }

        public void Dispose()
        {
            _worker.Dispose();
        }

        /// <summary>
        /// Tokens that are not there are left out.
        /// </summary>
        private IControlChannelRequestHandler<bool> Begin(string method, ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
        {
            var parameters = new JObject();
            if (claimsToken != null)
            {
                parameters["claimsToken"] = claimsToken.Token;
            }
            if (entitlementToken != null)
            {
                parameters["entitlementToken"] = entitlementToken.Token;
            }
            if (untrustedClaimsToken != null)
            {
                parameters["untrustedClaimsToken"] = untrustedClaimsToken.Token;
            }
            return new ControlChannelRequestHandler<bool>(Task.Run(() => _worker.RequestWithObject<bool>(method, parameters)));
        }
    }
}
