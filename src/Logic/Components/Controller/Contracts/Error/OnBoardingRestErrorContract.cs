/*
 * On-boarding error body: the message, whether a one-time password is required, and the message to
 * show for it.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    [DataContract]
    public class OnBoardingRestErrorContract
    {
        [DataMember(Name = "otpRequired")]
        public bool OtpRequired { get; set; }

        [DataMember(Name = "otpMessage")]
        public string OtpMessage { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
