/*
 * Keeps the current shortcut list behind a lock on the list itself. Set swaps the whole content in
 * one locked step, and GetShortcuts hands out a copy. Readers therefore never see a half-replaced
 * list, or one that changes while they iterate it.
 */
using System.Collections.Generic;

namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// The shortcuts the UI shows.
    /// </summary>
    public class AppShortcutStore
    {
        private readonly List<AppShortcut> _shortcuts = new List<AppShortcut>();

        public void Clear()
        {
            Set(new List<AppShortcut>());
        }

        public void Set(IEnumerable<AppShortcut> shortcuts)
        {
            lock (_shortcuts)
            {
                _shortcuts.Clear();
                _shortcuts.AddRange(shortcuts);
            }
        }

        public IEnumerable<AppShortcut> GetShortcuts()
        {
            lock (_shortcuts)
            {
                return new List<AppShortcut>(_shortcuts);
            }
        }
    }
}
