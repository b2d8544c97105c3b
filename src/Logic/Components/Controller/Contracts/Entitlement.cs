using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class Entitlement
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The address of the entitled app, if it is one.
        /// </summary>
        [DataMember(Name = "url")]
        public string Url { get; set; }
    }
}
