using System;
using System.Collections.Generic;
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
        public event UntrustedClaimsTokenUpdated OnUntrustedClaimsTokenUpdated;

        public UntrustedClaimsToken UntrustedClaimsToken { get; private set; }

        public void CleanUp()
        {
            UntrustedClaimsToken = null;
        }

        public void StartScheduledDeviceClaimUpdate()
        {
            throw new NotImplementedException();
        }

        public void RunDeviceClaimsUpdate(List<OnDemandClaimContract> onDemandClaims, List<string> deviceScriptChecksums, Func<List<string>, object> downloadScripts)
        {
            throw new NotImplementedException();
        }
    }
}
