using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;

namespace Shared.Client.DeviceClaims.Interfaces
{
    /// <summary>
    /// Keeps the device claims that go with every sign-in up to date.
    /// </summary>
    public interface IUntrustedClaimsHandler
    {
        UntrustedClaimsToken UntrustedClaimsToken { get; }
        void CleanUp();
        void StartScheduledDeviceClaimUpdate();
        void RunDeviceClaimsUpdate(List<OnDemandClaimContract> onDemandClaims, List<string> deviceScriptChecksums, Func<List<string>, object> downloadScripts);
    }
}
