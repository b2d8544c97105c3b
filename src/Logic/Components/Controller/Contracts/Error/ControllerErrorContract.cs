/*
 * Controller error body: a JSON object whose message member becomes Message.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    [DataContract]
    public class ControllerErrorContract
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
