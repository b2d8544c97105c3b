using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Utility.Json;

namespace Shared.Client.DeviceClaims
{
    /// <summary>
    /// Collects the device claims into the untrusted claims token and hands the new token on: the
    /// system claims, the claims of the managed app configuration, the answers to the on-demand
    /// claims of the last sign-in, and the claims its device scripts print as a JSON object.
    /// </summary>
    public class UntrustedClaimsHandler : IUntrustedClaimsHandler, IUntrustedClaimsTokenConsumer
    {
        private const int ScriptTimeoutMilliseconds = 30000;
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly IOnDemandClaimProvider _onDemandClaimProvider;
        private readonly ISettingsManager _settingsManager;
        private const string ReasonClaim = "reason";
        private readonly ClientType _clientType;
        private readonly object _updateLock = new object();
        // The scripts downloaded so far, by checksum.
        private readonly Dictionary<string, string> _scripts = new Dictionary<string, string>();
        private List<OnDemandClaimContract> _onDemandClaims = new List<OnDemandClaimContract>();
        private List<string> _deviceScriptChecksums = new List<string>();
        private Func<List<string>, object> _downloadScripts;

        public event UntrustedClaimsTokenUpdated OnUntrustedClaimsTokenUpdated;

        public UntrustedClaimsToken UntrustedClaimsToken { get; private set; }

        public UntrustedClaimsHandler(ISystemInformationProvider systemInformationProvider, IOnDemandClaimProvider onDemandClaimProvider,
            ISettingsManager settingsManager, ClientType clientType)
        {
            _systemInformationProvider = systemInformationProvider;
            _onDemandClaimProvider = onDemandClaimProvider;
            _settingsManager = settingsManager;
            _clientType = clientType;
        }

        public void CleanUp()
        {
            UntrustedClaimsToken = null;
        }

        /// <summary>
        /// The reason the user gave for a remedy, kept under "reason" by its claim suffix.
        /// </summary>
        public void AddReason(string claimSuffix, string reason)
        {
            UntrustedClaimsToken token;
            lock (_updateLock)
            {
                token = UntrustedClaimsToken ?? new UntrustedClaimsToken();
                var reasons = token.Plain.TryGetValue(ReasonClaim, out var claim) ? (ComparableDictionary) claim : new ComparableDictionary();
                reasons[claimSuffix] = reason;
                token.AddClaim(ReasonClaim, reasons);
                UntrustedClaimsToken = token;
            }
            OnUntrustedClaimsTokenUpdated?.Invoke(token);
        }

        /// <summary>
        /// The device changed, such as its address: the claims are collected again in the
        /// background, with what the last sign-in asked for.
        /// </summary>
        public void StartScheduledDeviceClaimUpdate()
        {
            Task.Run(Update);
        }

        public void RunDeviceClaimsUpdate(List<OnDemandClaimContract> onDemandClaims, List<string> deviceScriptChecksums, Func<List<string>, object> downloadScripts)
        {
            lock (_updateLock)
            {
                _onDemandClaims = onDemandClaims;
                _deviceScriptChecksums = deviceScriptChecksums;
                _downloadScripts = downloadScripts;
            }
            Update();
        }

        /// <summary>
        /// Collects the claims anew, keeping those that carry over.
        /// </summary>
        private void Update()
        {
            UntrustedClaimsToken token;
            lock (_updateLock)
            {
                token = _systemInformationProvider.RenewAndMigrateClaims(UntrustedClaimsToken ?? new UntrustedClaimsToken(), _clientType);
                foreach (var claim in _settingsManager.ManagedAppConfigDeviceClaims().Concat(DeviceScriptClaims()))
                {
                    token.AddClaim(claim.Key, claim.Value);
                }
                foreach (var onDemandClaim in _onDemandClaims)
                {
                    token.AddClaim(onDemandClaim.ClaimName, _onDemandClaimProvider.GetOnDemandClaimValue(onDemandClaim));
                }
                UntrustedClaimsToken = token;
            }
            OnUntrustedClaimsTokenUpdated?.Invoke(token);
        }

        /// <summary>
        /// Downloads the scripts not yet here; a script that cannot be had or run adds no claims.
        /// </summary>
        private Dictionary<string, object> DeviceScriptClaims()
        {
            var missing = _deviceScriptChecksums.Where(checksum => !_scripts.ContainsKey(checksum)).ToList();
            if (missing.Count > 0 && _downloadScripts != null)
            {
                try
                {
                    foreach (var script in (Dictionary<string, string>) _downloadScripts(missing))
                    {
                        _scripts[script.Key] = script.Value;
                    }
                }
                catch (Exception exception)
                {
                    Log.Warn($"Device scripts could not be downloaded. Reason: {exception.Message}");
                }
            }

            var claims = new Dictionary<string, object>();
            foreach (var checksum in _deviceScriptChecksums.Where(_scripts.ContainsKey))
            {
                foreach (var claim in RunScript(checksum, _scripts[checksum]))
                {
                    claims[claim.Key] = claim.Value;
                }
            }
            return claims;
        }

        private static Dictionary<string, object> RunScript(string checksum, string script)
        {
            try
            {
                var start = new ProcessStartInfo("/bin/sh") { ArgumentList = { "-c", script }, RedirectStandardOutput = true, UseShellExecute = false };
                using (var process = Process.Start(start))
                {
                    var output = process.StandardOutput.ReadToEndAsync();
                    if (!process.WaitForExit(ScriptTimeoutMilliseconds))
                    {
                        process.Kill();
                        throw new TimeoutException($"It ran longer than {ScriptTimeoutMilliseconds / 1000} seconds.");
                    }
                    return Serializer.ToObject<Dictionary<string, object>>(output.Result) ?? new Dictionary<string, object>();
                }
            }
            catch (Exception exception)
            {
                Log.Warn($"Device script '{checksum}' gave no claims. Reason: {exception.Message}");
                return new Dictionary<string, object>();
            }
        }
    }
}
