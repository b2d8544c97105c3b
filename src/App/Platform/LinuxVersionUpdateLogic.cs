using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// The client update of this machine: the package is an installer script, downloaded into a
    /// temporary folder. It is verified by the SHA-256 that the update URL names in its fragment
    /// ("#sha256=HEX"); once the user confirms, it runs with /bin/sh and the client ends.
    /// </summary>
    public class LinuxVersionUpdateLogic : VersionUpdateLogic {
        private readonly ActionCenter _actionCenter;
        private string _expectedSha256;
        private string _installer;

        public LinuxVersionUpdateLogic(ISettingsManager settingsManager, ActionCenter actionCenter)
            : base(settingsManager, actionCenter, Path.Combine(Path.GetTempPath(), $"security-update-{Guid.NewGuid()}") + Path.DirectorySeparatorChar) {
            _actionCenter = actionCenter;
        }

        protected override bool OnTriggerUpdate(string url) {
            _expectedSha256 = HttpUtility.ParseQueryString(new Uri(url).Fragment.TrimStart('#'))["sha256"];
            return true;
        }

        protected override bool VerifyInstaller(string filePath) {
            using (var file = File.OpenRead(filePath)) {
                return string.Equals(Convert.ToHexString(SHA256.HashData(file)), _expectedSha256, StringComparison.OrdinalIgnoreCase);
            }
        }

        protected override void OnDownloadComplete(string filePath) {
            _installer = filePath;
        }

        /// <summary>
        /// An installer that cannot run or fails shows its error on the prompt.
        /// </summary>
        public override bool StartUpdating() {
            var start = new ProcessStartInfo("/bin/sh") { UseShellExecute = false };
            start.ArgumentList.Add(_installer ?? "");
            try {
                using (var installer = Process.Start(start)) {
                    installer.WaitForExit();
                    if (installer.ExitCode != 0) {
                        ShowError(new ErrorMessage($"The update could not be installed (exit code {installer.ExitCode})."));
                        return false;
                    }
                }
            }
            catch (Win32Exception e) {
                ShowError(new ErrorMessage($"The update could not be installed: {e.Message}"));
                return false;
            }

            SettingsManager.HasPendingVersionUpdate = false;
            _actionCenter.Shutdown();
            return true;
        }
    }
}
