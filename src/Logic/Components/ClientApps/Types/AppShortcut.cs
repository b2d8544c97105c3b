using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// An app, as a gateway or an entitlement announced it and the UI shows it; appTriggered(Id)
    /// launches it.
    /// </summary>
    [DataContract]
    public class AppShortcut
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }
    }
}
