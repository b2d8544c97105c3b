/*
 * Answers questions about this machine from the .NET runtime: OS description, architecture,
 * runtime identifier, machine name, privilege, client version and locale. The device id comes from
 * a device-id file that the constructor creates with a new GUID only when the file is absent. The
 * id therefore stays the same across runs until that file is removed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Shared.Base.Types;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Utility.Version;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// Facts about this machine. The device id is made once and kept in the config folder.
    /// </summary>
    public class SystemInformationProvider : ISystemInformationProvider {
        public DeviceInfo DeviceInfo { get; }

        public SystemInformationProvider(string configFolder) {
            var path = Path.Combine(configFolder, "device-id");
            if (!File.Exists(path)) {
                Directory.CreateDirectory(configFolder);
                File.WriteAllText(path, Guid.NewGuid().ToString());
            }
            // Trimmed, so a trailing newline added by hand editing does not change the id.
            DeviceInfo = new DeviceInfo(File.ReadAllText(path).Trim());
        }

        /// <summary>
        /// Built anew on every read, so it reflects the current machine name.
        /// </summary>
        public Os OsInformation => new Os(RuntimeInformation.OSDescription, Environment.OSVersion.Platform.ToString(),
            Environment.OSVersion.VersionString, RuntimeInformation.OSArchitecture.ToString(), RuntimeInformation.RuntimeIdentifier,
            Environment.MachineName);

        public ComparableList MacAddresses => DeviceClaimCollector.GetMacAddresses();

        public Dictionary<string, object> GetCustomSystemInformation() {
            return null;
        }

        public bool IsAdmin() {
            // True for a process running as root on Unix or elevated on Windows.
            return Environment.IsPrivilegedProcess;
        }

        public string GetClientVersion() {
            return ApplicationVersion.Current().Version;
        }

        public string GetLocale() {
            return CultureInfo.CurrentCulture.Name;
        }

        /// <summary>
        /// This machine offers no firewall state to ask for: not present.
        /// </summary>
        public bool IsFirewallEnabled() {
            return false;
        }
    }
}
