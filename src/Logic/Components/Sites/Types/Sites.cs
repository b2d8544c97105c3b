using System.Collections.Generic;

namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// The tunnel state of every site, by site name.
    /// </summary>
    public class Sites
    {
        public Dictionary<string, SiteStatus> Statuses { get; } = new Dictionary<string, SiteStatus>();
    }
}
