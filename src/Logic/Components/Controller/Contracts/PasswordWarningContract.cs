/*
 * Password warning from the controller. Expires stays the raw JSON text, and no date parsing
 * happens here.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class PasswordWarningContract
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "expires")]
        public string Expires { get; set; }
    }
}
