using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Shared.Client.App.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// Opens URLs with the machine's opener: the "urlOpener" setting, a command to which the URL is
    /// added as the last argument, xdg-open by default. A URL it cannot open is not handled.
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
                // The opener tells by its exit code whether it could open the URL; one that is
                // still busy after a while is taken to have opened it.
                using (var opener = Process.Start(start)) {
                    return !opener.WaitForExit(10000) || opener.ExitCode == 0;
                }
            }
            catch (Win32Exception e) {
                Log.Warn($"Cannot open '{url}': {e.Message}");
                return false;
            }
        }
    }
}
