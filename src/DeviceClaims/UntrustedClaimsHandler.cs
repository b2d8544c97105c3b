using System;
using System.Collections.Generic;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.DeviceClaims
{
    /// <summary>
    /// Collects the device claims into the untrusted claims token and hands the new token on.
    /// </summary>
    public class UntrustedClaimsHandler : IUntrustedClaimsHandler, IUntrustedClaimsTokenConsumer
    {
        private readonly ISystemInformationProvider _systemInformationProvider;
        private const string ReasonClaim = "reason";
        private readonly ClientType _clientType;

        public event UntrustedClaimsTokenUpdated OnUntrustedClaimsTokenUpdated;

        public UntrustedClaimsToken UntrustedClaimsToken { get; private set; }

        public UntrustedClaimsHandler(ISystemInformationProvider systemInformationProvider, ClientType clientType)
        {
            _systemInformationProvider = systemInformationProvider;
            _clientType = clientType;
        }

        public void CleanUp()
        {
            UntrustedClaimsToken = null;
        }

        /// <summary>
        /// The reason the user gave for a remedy, kept under "reason" by its claim suffix.
        /// </summary>
        public void AddReason(string claimSuffix, string reason)
        {
            var token = UntrustedClaimsToken ?? new UntrustedClaimsToken();
            var reasons = token.Plain.TryGetValue(ReasonClaim, out var claim) ? (ComparableDictionary) claim : new ComparableDictionary();
            reasons[claimSuffix] = reason;
            token.AddClaim(ReasonClaim, reasons);
            UntrustedClaimsToken = token;
            OnUntrustedClaimsTokenUpdated?.Invoke(token);
        }

        public void StartScheduledDeviceClaimUpdate()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Collects the system claims anew, keeping the claims that carry over.
        /// </summary>
        public void RunDeviceClaimsUpdate(List<OnDemandClaimContract> onDemandClaims, List<string> deviceScriptChecksums, Func<List<string>, object> downloadScripts)
        {
            UntrustedClaimsToken = _systemInformationProvider.RenewAndMigrateClaims(UntrustedClaimsToken ?? new UntrustedClaimsToken(), _clientType);
            OnUntrustedClaimsTokenUpdated?.Invoke(UntrustedClaimsToken);
        }
    }
}
