using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// The apps one gateway announced; each update replaces the whole list.
    /// </summary>
    public class ClientAppSource
    {
        public List<AppShortcut> ClientApps { get; set; }
    }
}
