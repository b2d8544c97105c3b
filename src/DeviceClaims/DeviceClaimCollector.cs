/*
 * Builds the device claims a client reports: a fixed set of system facts, values fetched on demand
 * by command name, and free-form claims from a managed app config JSON string. GetSystemClaims
 * merges provider data with network addresses and the client type into a ComparableDictionary.
 * RenewAndMigrateClaims wraps those claims in a fresh UntrustedClaimsToken and carries selected
 * keys over from the previous token. ProcessManagedAppConfig stores a provisioned config and
 * applies its reserved controller URL, and ManagedAppConfigDeviceClaims later reads the stored
 * string back and exposes its non-reserved keys as claims. Network failures are logged and yield
 * empty or partial lists rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.DeviceClaims
{
    public static class DeviceClaimCollector
    {
        /// <summary>
        /// Claim names written into the system claims dictionary; they are the keys a receiver
        /// sees, so renaming one changes the claim's name on the wire.
        /// </summary>
        private const string NameAdminClaim = "isUserAdmin";
        private const string NameClientVersion = "clientVersion";
        private const string NameOs = "os";
        private const string NameLocale = "language";
        private const string NameFirewallEnabled = "isFirewallEnabled";
        private const string NameMacAddresses = "macAddresses";
        private const string NameClientIps = "clientIPs";
        private const string NameService = "isService";
        private const string NameClientType = "clientType";

        /// <summary>
        /// Reserved managed app config keys. ManagedAppConfigControllerUrl is the key
        /// ProcessManagedAppConfig reads for the controller address, and both keys share the "ag_"
        /// prefix that ManagedAppConfigDeviceClaims skips.
        /// </summary>
        public static string ManagedAppConfigMainKey = "ag_config";
        public static string ManagedAppConfigControllerUrl = "ag_url";
        /// <summary>
        /// Only these keys are copied from an old token into a renewed one; everything else in the
        /// old token is dropped and rebuilt from current system data.
        /// </summary>
        private static readonly List<string> MigrateKeys = new List<string> { "reason" };

        /// <summary>
        /// True only for Headless, Sso and Iot; every other client type counts as non-service. The
        /// set is built again on each call.
        /// </summary>
        public static bool IsService(this ClientType clientType)
        {
            var ServiceClientTypes = new HashSet<ClientType>
            {
                ClientType.Headless,
                ClientType.Sso,
                ClientType.Iot
            };
            return ServiceClientTypes.Contains(clientType);
        }

        public static ComparableDictionary GetSystemClaims(
            this ISystemInformationProvider systemInformationProvider, ClientType clientType)
        {
            // Claims are added into the dictionary the provider returns, or into a new one when it
            // returns null. Dictionary.Add throws ArgumentException if that dictionary already
            // holds one of the claim names below, so custom information must not use them.
            var systemData = systemInformationProvider.GetCustomSystemInformation() ?? new Dictionary<string, object>();
            systemData.Add(NameAdminClaim, systemInformationProvider.IsAdmin());

            systemData.Add(NameClientVersion, systemInformationProvider.GetClientVersion());

            systemData.Add(NameOs, systemInformationProvider.OsInformation);

            systemData.Add(NameLocale, systemInformationProvider.GetLocale());

            systemData.Add(NameFirewallEnabled, systemInformationProvider.IsFirewallEnabled());

            systemData.Add(NameMacAddresses, systemInformationProvider.MacAddresses);

            // IP addresses are read live from the network interfaces here, while MAC addresses
            // come from the provider property above.
            systemData.Add(NameClientIps, GetClientIps());

            // The enum name is lower-cased, so ClientType.Headless is sent as "headless"; the
            // isService flag beside it comes from IsService.
            systemData.Add(NameClientType, clientType.ToString().ToLower());

            systemData.Add(NameService, clientType.IsService());

            return new ComparableDictionary(systemData);
        }

        /// <summary>
        /// Maps a command name to one provider query, passing the "path" or "name" parameter where
        /// the command needs one. An unknown command falls through the switch and returns null. Any
        /// exception thrown while reading a parameter or querying the provider also returns null,
        /// after a warning that names the claim.
        /// </summary>
        public static object GetOnDemandClaimValue(this IOnDemandClaimProvider onDemandClaimProvider,
            OnDemandClaimContract onDemandClaim)
        {
            try
            {
                // String switch matching is ordinal and case-sensitive, so "FileExists" is treated
                // as an unknown command.
                switch (onDemandClaim.Command)
                {
                    case "fileExists":
                        return onDemandClaimProvider.FileExists(onDemandClaim.Parameters["path"]);
                    case "fileSize":
                        return onDemandClaimProvider.FileSize(onDemandClaim.Parameters["path"]);
                    case "fileCreated":
                        return onDemandClaimProvider.FileCreated(onDemandClaim.Parameters["path"]);
                    case "fileUpdated":
                        return onDemandClaimProvider.FileUpdated(onDemandClaim.Parameters["path"]);
                    case "fileVersion":
                        return onDemandClaimProvider.FileVersion(onDemandClaim.Parameters["path"]);
                    case "fileSha512":
                        return onDemandClaimProvider.FileSHA512(onDemandClaim.Parameters["path"]);
                    case "processRunning":
                        return onDemandClaimProvider.ProcessRunning(onDemandClaim.Parameters["name"]);
                    case "processList":
                        return onDemandClaimProvider.ProcessList();
                    case "serviceRunning":
                        return onDemandClaimProvider.ServiceRunning(onDemandClaim.Parameters["name"]);
                    case "serviceList":
                        return onDemandClaimProvider.ServiceList();
                    case "regExists":
                        return onDemandClaimProvider.RegExists(onDemandClaim.Parameters["path"]);
                    case "regQuery":
                        return onDemandClaimProvider.RegQuery(onDemandClaim.Parameters["path"]);
                }
            }
            catch (Exception exception)
            {
                Log.Warn(
                    $"On-demand claim '{onDemandClaim.ClaimName}' retrieval failed with error. Reason: {exception.Message}");
            }

            return null;
        }

        /// <summary>
        /// Builds a new token from current system claims, then copies each MigrateKeys entry
        /// present in oldToken.Plain; oldToken must not be null. For example, an old token holding
        /// "reason" and "os" yields a new token with a freshly collected "os" and the old "reason".
        /// </summary>
        public static UntrustedClaimsToken RenewAndMigrateClaims(this ISystemInformationProvider systemInformationProvider,
            UntrustedClaimsToken oldToken, ClientType clientType)
        {
            var newToken = new UntrustedClaimsToken();
            var systemClaims = GetSystemClaims(systemInformationProvider, clientType);
            newToken.AddClaims(systemClaims);

            foreach (var key in MigrateKeys)
            {
                if (oldToken.Plain.ContainsKey(key))
                {
                    newToken.AddClaim(key, oldToken.Plain[key]);
                }
            }

            return newToken;
        }

        private static ComparableList GetClientIps()
        {
            var clientIps = new List<string>();
            try
            {
                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        clientIps.AddRange(
                            from ipInfo in networkInterface.GetIPProperties().UnicastAddresses
                            where !ipInfo.Address.IsIPv6LinkLocal &&
                                  !IPAddress.IsLoopback(ipInfo.Address) &&
                                  !ipInfo.Address.ToString().StartsWith("169.254.")
                            select ipInfo.Address.ToString());
                    }
                }
            }
            catch (NetworkInformationException exception)
            {
                // If enumeration throws partway, the addresses gathered before the failure are
                // still returned.
                Log.Error($"Unable to get client IPs for device claims: {exception.InnerException?.Message ?? exception.Message}");
            }

            // Distinct removes an address reported by more than one interface.
            return new ComparableList(clientIps.Distinct().ToList());
        }

        /// <summary>
        /// Returns each non-loopback interface's hardware address as PhysicalAddress.ToString gives
        /// it (hex digits, no separators), dropping interfaces with no address as well as
        /// duplicates. On NetworkInformationException it logs and returns an empty list. Unlike the
        /// IP collection, interfaces that are down are included.
        /// </summary>
        public static ComparableList GetMacAddresses()
        {
            try
            {
                return new ComparableList(NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => !string.IsNullOrEmpty(nic.GetPhysicalAddress().ToString()) &&
                                  nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .Distinct()
                    .ToList());
            }
            catch (NetworkInformationException exception)
            {
                Log.Error($"Unable to collect Mac address for device claims: {exception.InnerException?.Message ?? exception.Message}");
            }

            return new ComparableList();
        }

        public static Dictionary<string, object> ManagedAppConfigDeviceClaims(this ISettingsManager settingsManager)
        {
            var claims = new Dictionary<string, object>();
            var managedAppConfig = settingsManager.ManagedAppConfig;
            if (!string.IsNullOrEmpty(managedAppConfig))
            {
                try
                {
                    var config = Serializer.ToObject<Dictionary<string, string>>(managedAppConfig);

                    // The prefix check below is case-sensitive, so a key such as "AG_x" is kept as
                    // a claim.
                    foreach (var configKey in config.Keys)
                    {
                        // Values with the prefix of "ag_" are reserved for agent specific configurations that are not device claims.
                        if (!configKey.StartsWith("ag_", StringComparison.InvariantCulture))
                        {
                            claims.Add(configKey, config[configKey]);
                        }
                    }
                }
                catch (FormatException exception)
                {
                    Log.Error($"Error while loading managed app config: {exception}");
                }
            }

            return claims;
        }

        /// <summary>
        /// Applies a provisioned config string; enforced forces processing even when the string
        /// equals the stored config. Empty input leaves stored settings untouched. Any exception,
        /// such as malformed JSON or a URL that new Uri rejects, is logged and ends processing
        /// before the config is stored, so the same string is processed again on the next call.
        /// </summary>
        public static void ProcessManagedAppConfig(this ISettingsManager settingsManager, string provisionedConfig,
            bool enforced)
        {
            try
            {
                if (string.IsNullOrEmpty(provisionedConfig))
                {
                    Log.Info("No managed app config found.");
                    return;
                }

                Log.Info($"Loading managed app config: {provisionedConfig}");

                // Skipping an unchanged config avoids reparsing it and rewriting settings on every
                // call; enforced callers bypass this.
                if (!enforced && provisionedConfig == settingsManager.ManagedAppConfig)
                {
                    return;
                }

                var config = Serializer.ToObject<Dictionary<string, string>>(provisionedConfig);

                // A missing or empty "ag_url" leaves the current controller URL unchanged.
                var controllerUrlConfig = config.TryGetValue(ManagedAppConfigControllerUrl, out var urlValue)
                    ? urlValue
                    : null;
                if (!string.IsNullOrEmpty(controllerUrlConfig))
                {
                    Log.Info($"Loading managed controller url: {controllerUrlConfig}");
                    var controllerUrl = new Uri(controllerUrlConfig);
                    // A URL that constructs but is not well formed is logged and ignored, while
                    // the config itself is still stored below.
                    if (controllerUrl.IsWellFormedOriginalString())
                    {
                        // Uri equality compares values, so the setting is written only when the
                        // address actually changes.
                        if (settingsManager.ControllerUrl != controllerUrl)
                        {
                            settingsManager.ControllerUrl = controllerUrl;
                        }
                    }
                    else
                    {
                        Log.Error($"Invalid controller url in app config: {controllerUrlConfig}");
                    }
                }

                // The config is stored last, after the URL step has succeeded;
                // ManagedAppConfigDeviceClaims later reads this stored string.
                if (settingsManager.ManagedAppConfig != provisionedConfig)
                {
                    settingsManager.ManagedAppConfig = provisionedConfig;
                }
            }
            catch (Exception exception)
            {
                Log.Error($"Invalid managed app config: {exception}");
            }
        }
    }
}
