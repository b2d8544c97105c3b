using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// The controller's answer to a sign-in: the claims token and the settings that come with it.
    /// </summary>
    public class AuthenticationResponse
    {
        public string OnBoardingCookie { get; set; }
        public PasswordWarningContract PasswordWarning { get; set; }
        public ClaimsToken ClaimsToken { get; set; }
        public List<OnDemandClaimContract> OnDemandClaims { get; set; } = new List<OnDemandClaimContract>();
        public List<string> DeviceScriptChecksums { get; set; } = new List<string>();
        public List<string> DnsServers { get; set; } = new List<string>();
        public List<string> DnsSearchDomains { get; set; } = new List<string>();
        public bool BlockLocalDnsRequests { get; set; }
        public bool FipsEnabled { get; set; }
        public int InactivityTimeoutMinutes { get; set; }
    }
}
