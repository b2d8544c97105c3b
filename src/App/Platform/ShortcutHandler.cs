using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Shared.Client.App.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// Opens URLs with the machine's opener: the "urlOpener" setting, a command to which the URL is
    /// added as the last argument, xdg-open by default.
    /// </summary>
    public class ShortcutHandler : IShortcutHandler {
        private readonly string[] _opener;

        public ShortcutHandler(string opener) {
            _opener = opener.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        public bool HandleUrl(string url) {
            var start = new ProcessStartInfo(_opener[0]) { UseShellExecute = false };
            foreach (var argument in _opener.Skip(1).Append(url)) {
                start.ArgumentList.Add(argument);
            }
            try {
                Process.Start(start)?.Dispose();
                return true;
            }
            catch (Win32Exception e) {
                Log.Warn($"Cannot open '{url}': {e.Message}");
                return false;
            }
        }
    }
}
