using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    /// <summary>
    /// The list of apps that a gateway sends over the control channel.
    /// </summary>
    [DataContract]
    public class AppsContract
    {
        [DataMember(Name = "apps")]
        public List<AppShortcut> Apps { get; set; }
    }
}
