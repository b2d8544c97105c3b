/*
 * Builds the SiteConfig that describes sites, certificates, DNS and firewall rules, and
 * republishes it whenever the controller API, the token provider or the certificate provider
 * reports a change. It also receives per-site status snapshots and reports sites going down or
 * coming back. Certain VPN driver error codes are turned into actions: forcing a VPN or next-CA
 * certificate update, marking entitlement tokens as expiring, or starting a device-claim update. A
 * waiting flag, set when the CA certificate changes and cleared when the VPN certificate changes,
 * withholds site entries and error handling in between. One lock guards the shared state and is
 * held while the events fire.
 */
using System;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Contracts;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Spa;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Provider
{
    public class SiteStatusProvider : ISiteStatusProvider, IDisposable
    {
        private readonly ICertificateProvider _certificateProvider;
        private readonly ControllerUrl _controllerUrl;
        private readonly IdentityProvider _identityProvider;
        private readonly ITokenProvider _tokenProvider;
        private readonly ControllerApi _controllerApi;
        private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;
        private readonly bool _isAlwaysOnClient;

        /// <summary>
        /// Filled under the lock and handed off as a whole by PopDisconnectedSites.
        /// </summary>
        private List<DisconnectedGateway> _disconnectedSites = new List<DisconnectedGateway>();
        private readonly object _internalLock = new object();
        /// <summary>
        /// True from a CA certificate change until the next VPN certificate assignment. While it is
        /// set, sites are left out of the config and status errors are not acted on.
        /// </summary>
        private bool _waitingForVpnCertificate;
        private SiteConfig _siteConfig;
        private Sites _sites = new Sites();

        public bool FipsEnabled => _controllerApi.FipsEnabled;

        public event SiteConfigUpdated OnSiteConfigUpdated;
        public event VpndDisconnectedDelegate OnVpndDisconnected;
        public event VpndConnectedDelegate OnVpndConnected;

        public event FipsEnabledUpdated OnFipsEnabledUpdated;

        public SiteStatusProvider(ControllerUrl controllerUrl, IdentityProvider identityProvider,
            ITokenProvider tokenProvider, ICertificateProvider certificateProvider, ControllerApi controllerApi,
            IUntrustedClaimsHandler untrustedClaimsHandler, bool isAlwaysOnClient)
        {
            _controllerUrl = controllerUrl;
            _identityProvider = identityProvider;
            _tokenProvider = tokenProvider;
            _controllerApi = controllerApi;
            _certificateProvider = certificateProvider;
            _untrustedClaimsHandler = untrustedClaimsHandler;
            _isAlwaysOnClient = isAlwaysOnClient;

            // Every change source funnels into UpdateSiteConfig. Dispose detaches the same
            // handlers; otherwise the publishers keep this instance referenced and keep calling
            // it.
            _controllerApi.OnDnsSettingsChanged += UpdateSiteConfig;
            _controllerApi.OnFipsEnabledChanged += HandleOnFipsEnabledUpdated;
            _tokenProvider.OnClaimsTokenUpdated += UpdateSiteConfig;
            _tokenProvider.OnEntitlementTokensUpdated += UpdateSiteConfig;
            _certificateProvider.OnVpnCertificateUpdated += HandleOnVpnCertificateUpdated;
            _certificateProvider.OnCaCertificateUpdated += HandleOnCaCertificateUpdated;
        }

        private void HandleOnCaCertificateUpdated()
        {
            // Site entries are withheld until the certificate provider next assigns a VPN
            // certificate.
            _waitingForVpnCertificate = true;
        }

        private void HandleOnVpnCertificateUpdated()
        {
            _waitingForVpnCertificate = false;
            // The flag is cleared before rebuilding so that UpdateSiteConfig includes the sites
            // again.
            UpdateSiteConfig();
        }

        public void Dispose()
        {
            lock (_internalLock)
            {
                _controllerApi.OnDnsSettingsChanged -= UpdateSiteConfig;
                _controllerApi.OnFipsEnabledChanged -= HandleOnFipsEnabledUpdated;
                _tokenProvider.OnClaimsTokenUpdated -= UpdateSiteConfig;
                _tokenProvider.OnEntitlementTokensUpdated -= UpdateSiteConfig;
                _certificateProvider.OnVpnCertificateUpdated -= HandleOnVpnCertificateUpdated;
                _certificateProvider.OnCaCertificateUpdated -= HandleOnCaCertificateUpdated;
            }
        }

        public SiteConfig SiteConfig
        {
            get => _siteConfig;
            set
            {
                // Every assignment notifies subscribers, even if the value is unchanged.
                _siteConfig = value;
                NotifyOnSiteConfigUpdated(value);
            }
        }

        public Sites Sites
        {
            get
            {
                lock (_internalLock)
                {
                    return _sites;
                }
            }
            set
            {
                lock (_internalLock)
                {
                    // Only sites present in both the old and the new snapshot are compared; sites
                    // that appear or vanish raise no event.
                    foreach (var previousSite in _sites.Statuses)
                    {
                        if (!value.Statuses.ContainsKey(previousSite.Key))
                        {
                            continue;
                        }

                        var currentSite = value.Statuses[previousSite.Key];
                        if (previousSite.Value.SiteState == currentSite.SiteState)
                        {
                            continue;
                        }

                        // A change into Down raises OnVpndDisconnected and a change out of Down
                        // raises OnVpndConnected. Changes between other states raise nothing.
                        if (previousSite.Value.SiteState != SiteState.Down && currentSite.SiteState == SiteState.Down)
                        {
                            Log.Info($"VPN failure on site '{previousSite.Key}'. {currentSite.Error}");
                            OnVpndDisconnected?.Invoke(previousSite.Key);
                        }
                        else if (previousSite.Value.SiteState == SiteState.Down && currentSite.SiteState != SiteState.Down)
                        {
                            Log.Info($"VPN connected on site '{previousSite.Key}'. {currentSite.Error}");
                            OnVpndConnected?.Invoke(previousSite.Key);
                        }
                    }

                    _sites = value;

                    // While waiting, the new snapshot is still stored, but no error-driven action
                    // is taken.
                    if (WaitForPrerequisites())
                    {
                        return;
                    }

                    var certErrorsCount = _sites.Statuses.Count(status => NeedsVpnCertificateRenewal(status.Value));

                    if (certErrorsCount > 0)
                    {
                        Log.Info($"{certErrorsCount} sites require VPN certificate renewal.");

                        // Integer division sets the threshold. With 3 sites, 3 / 2 is 1, so a
                        // single failing site triggers renewal; with 4 sites, two are needed.
                        if (certErrorsCount >= _sites.Statuses.Count / 2)
                        {
                            Log.Info("VPN certificate is not compatible with at least half of the sites. Will renew the VPN certificate.");
                            Log.Info("Note to administrator: Check time synchronization (NTP) among your appliances.");
                            _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
                        }
                    }

                    // This is checked after the renewal count, so when both conditions apply the
                    // flag ends as NextCaCert.
                    if (_sites.Statuses.Any(status => status.Value.ErrorCode == (int)VpnDriverError.BadCaCertificate))
                    {
                        Log.Info("VPN driver rejected the gateway certificate. Will check for the next CA certificate.");
                        _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
                    }

                    if (_sites.Statuses.All(status => status.Value.SiteState == SiteState.Up))
                    {
                        Log.Info("Connected and logged into all sites.");
                    }

                    ParseSiteErrors(_sites.Statuses.Values);
                }
            }
        }

        private void ParseSiteErrors(IEnumerable<SiteStatus> siteStatuses)
        {
            // Each distinct code is handled once, so many sites reporting an IP change cause a
            // single token update.
            foreach (var errorCode in siteStatuses.Select(status => status.ErrorCode).Distinct())
            {
                ParseSiteError(errorCode);
            }
        }

        private void ParseSiteError(int errorCode)
        {
            Log.Trace($"errorCode '{errorCode}'");
            switch (errorCode)
            {
                case (int)VpnDriverError.IpAddressChanged:
                    Log.Info("Device IP address has changed. Will update entitlement tokens.");
                    // A changed device IP marks the tokens as expiring and schedules a
                    // device-claim update. Codes other than the two listed cases are ignored here.
                    _tokenProvider.EntitlementTokensValidity = TokenValidity.Expiring;
                    _untrustedClaimsHandler.StartScheduledDeviceClaimUpdate();
                    break;

                case (int)VpnDriverError.IntegrityCheckFailed:
                    Log.Info("Integrity check failed. Client will reconnect.");
                    break;
            }
        }

        private void HandleOnFipsEnabledUpdated(bool fipsEnabled)
        {
            Log.Debug(fipsEnabled.ToString());

            // Only a switch to enabled is forwarded to subscribers; a switch to disabled is only
            // logged.
            if (!fipsEnabled)
            {
                return;
            }

            OnFipsEnabledUpdated?.Invoke();
        }

        private bool NeedsVpnCertificateRenewal(SiteStatus status)
        {
            // Expired, bad or revoked client certificates count toward the renewal threshold in
            // the Sites setter.
            return ((VpnDriverError)status.ErrorCode) == VpnDriverError.CertificateExpired
                   || ((VpnDriverError)status.ErrorCode) == VpnDriverError.BadCertificate
                   || ((VpnDriverError)status.ErrorCode) == VpnDriverError.CertificateRevoked;
        }

        public void AddDisconnectedSites(DisconnectedGateway disconnectedGateway)
        {
            lock (_internalLock)
            {
                _disconnectedSites.Add(disconnectedGateway);
            }
        }

        public List<DisconnectedGateway> PopDisconnectedSites()
        {
            lock (_internalLock)
            {
                // Swapping the list instead of copying it hands the old list to the caller, while
                // later additions go into the new one.
                var toReturn = _disconnectedSites;
                _disconnectedSites = new List<DisconnectedGateway>();

                return toReturn;
            }
        }

        public bool WaitForPrerequisites()
        {
            // True when the claims token has expired and the identity provider needs user
            // interaction, or while a VPN certificate is awaited.
            return (_tokenProvider.ClaimsTokenValidity == TokenValidity.Expired && _identityProvider != null &&
                    _identityProvider.RequireUiAction)
                   || _waitingForVpnCertificate;
        }

        /// <summary>
        /// Gives UpdateSiteConfig the single-argument shape used by the controller API and token
        /// events; the argument is ignored.
        /// </summary>
        private void UpdateSiteConfig(object obj)
        {
            UpdateSiteConfig();
        }

        public void UpdateSiteConfig()
        {
            lock (_internalLock)
            {
                // No config is published until a claims token and authorization data both exist.
                if (_tokenProvider.ClaimsToken == null ||
                    _tokenProvider.AuthorizationData == null ||
                    _controllerApi == null)
                {
                    return;
                }

                var sitesConfigs = new List<Site>();

                // While waiting, an empty site list is published, but the controller, DNS and
                // firewall data still go out.
                if (!WaitForPrerequisites())
                {
                    foreach (var entitlementToken in _tokenProvider.AuthorizationData.Tokens)
                    {
                        var spaConfigWithMode = _certificateProvider.GetSpa(entitlementToken).ToSpaConfig();

                        var site = SiteParser.CreateSite(entitlementToken, spaConfigWithMode);

                        sitesConfigs.Add(site);
                    }
                }

                var controllers = new List<string>();
                if (_controllerUrl != null)
                {
                    var hostname = _controllerUrl.Url.Host;
                    // An IPv6 host without brackets is wrapped before the port is added: host
                    // fe80::1 with port 8443 becomes [fe80::1]:8443. An IPv4 or DNS host only gets
                    // the port suffix.
                    if (hostname.Contains(":") && !hostname.Contains("["))
                    {
                        hostname = "[" + hostname + "]";
                    }
                    hostname = hostname + ":" + _controllerUrl.Url.Port;
                    controllers.Add(hostname);
                }

                var ringfenceRules = new List<RingfenceContract>();
                // One contract is produced per action, each carrying its rule's name. When an
                // action has no Ports, its Types fill that field.
                foreach (var rule in _tokenProvider.AuthorizationData.RingfenceRules)
                {
                    foreach (var action in rule.Actions)
                    {
                        ringfenceRules.Add(new RingfenceContract()
                        {
                            Name = rule.Name,
                            Action = action.Action,
                            Direction = action.Direction,
                            Protocol = action.Protocol,
                            Hosts = action.Hosts,
                            Ports = action.Ports ?? action.Types,
                        });
                    }
                }

                // Assigning through the property raises OnSiteConfigUpdated while the lock is
                // still held.
                SiteConfig = _siteConfig = new SiteConfig(sitesConfigs)
                {
                    CaCert = _certificateProvider.CaCertificate,
                    ClientCertificateP12 = _certificateProvider.VpnCertificate,
                    DnsServers = _controllerApi.DnsSettings.DnsServers,
                    DnsSearchDomains = _controllerApi.DnsSettings.DnsSearchDomains,
                    BlockLocalDnsRequests = _controllerApi.DnsSettings.BlockLocalDnsRequests,
                    RingfenceRules = ringfenceRules,
                    VerifyFirewall = _tokenProvider.AuthorizationData.TamperProofing,
                    VerifyRoutes = _tokenProvider.AuthorizationData.TamperProofing,
                    Controllers = controllers,
                    Background = _isAlwaysOnClient,
                };
            }
        }

        private void NotifyOnSiteConfigUpdated(SiteConfig siteConfig)
        {
            Log.Debug(siteConfig?.ToString());
            OnSiteConfigUpdated?.Invoke(siteConfig);
        }
    }
}
