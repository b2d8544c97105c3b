using System;
using System.Collections.Generic;

namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// The shortcuts the UI shows.
    /// </summary>
    public class AppShortcutStore
    {
        public void Clear()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<AppShortcut> GetShortcuts()
        {
            throw new NotImplementedException();
        }
    }
}
