/*
 * Maps the controller's sign-in JSON onto properties by data contract names. The claims token
 * travels as a plain string and is wrapped in a ClaimsToken when read and unwrapped when written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// The controller's answer to a sign-in: the claims token and the settings that come with it.
    /// Lists the answer leaves out (or sends as null) are empty.
    /// </summary>
    [DataContract]
    public class AuthenticationResponse
    {
        [DataMember(Name = "onBoardingCookie")]
        public string OnBoardingCookie { get; set; }

        [DataMember(Name = "passwordWarning")]
        public PasswordWarningContract PasswordWarning { get; set; }

        /// <summary>
        /// Not a data member itself; it is set and read only through ClaimsTokenText, so an absent
        /// or null claimsToken field leaves it null.
        /// </summary>
        public ClaimsToken ClaimsToken { get; set; }

        /// <summary>
        /// A null ClaimsToken is written as a null token string rather than throwing.
        /// </summary>
        [DataMember(Name = "claimsToken")]
        private string ClaimsTokenText
        {
            get => ClaimsToken?.Token;
            set => ClaimsToken = value == null ? null : new ClaimsToken(value);
        }

        [DataMember(Name = "onDemandClaims")]
        public List<OnDemandClaimContract> OnDemandClaims { get; set; } = new List<OnDemandClaimContract>();

        [DataMember(Name = "deviceScriptChecksums")]
        public List<string> DeviceScriptChecksums { get; set; } = new List<string>();

        [DataMember(Name = "dnsServers")]
        public List<string> DnsServers { get; set; } = new List<string>();

        [DataMember(Name = "dnsSearchDomains")]
        public List<string> DnsSearchDomains { get; set; } = new List<string>();

        [DataMember(Name = "blockLocalDnsRequests")]
        public bool BlockLocalDnsRequests { get; set; }

        [DataMember(Name = "fipsEnabled")]
        public bool FipsEnabled { get; set; }

        /// <summary>
        /// Stays 0 when the field is absent, just as the two flags above stay false.
        /// </summary>
        [DataMember(Name = "inactivityTimeoutMinutes")]
        public int InactivityTimeoutMinutes { get; set; }

        /// <summary>
        /// A field sent as null overwrites the initializer's empty list, and a serializer that
        /// skips constructors never runs the initializers at all, so this pass is what lets callers
        /// enumerate all four lists without null checks.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            OnDemandClaims ??= new List<OnDemandClaimContract>();
            DeviceScriptChecksums ??= new List<string>();
            DnsServers ??= new List<string>();
            DnsSearchDomains ??= new List<string>();
        }
    }
}
