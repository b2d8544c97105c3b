using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class Entitlement
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
