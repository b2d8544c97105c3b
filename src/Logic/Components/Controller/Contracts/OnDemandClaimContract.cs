using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// A question about the device that the controller asks at sign-in; the answer is sent back
    /// as the claim ClaimName.
    /// </summary>
    [DataContract]
    public class OnDemandClaimContract
    {
        [DataMember(Name = "command")]
        public string Command { get; set; }

        [DataMember(Name = "parameters")]
        public Dictionary<string, string> Parameters { get; set; }

        [DataMember(Name = "claimName")]
        public string ClaimName { get; set; }

        public override string ToString()
        {
            return $"{ClaimName}: {Command}";
        }
    }
}
