using System;
using System.ComponentModel;
using System.Diagnostics;
using Shared.Client.App.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// Opens URLs with the machine's opener, xdg-open.
    /// </summary>
    public class ShortcutHandler : IShortcutHandler {
        public bool HandleUrl(string url) {
            try {
                Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false })?.Dispose();
                return true;
            }
            catch (Win32Exception e) {
                Log.Warn($"Cannot open '{url}': {e.Message}");
                return false;
            }
        }
    }
}
