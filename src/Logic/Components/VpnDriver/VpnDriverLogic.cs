/*
 * The device's events and the Process call meet under one lock. A config update only records the
 * newest config. A status change rebuilds the session details when they differ. Process reports
 * changed details, raises a failed deployment once, and starts the waiting config once the
 * previous deployment is done. Configs that arrive during a deployment replace each other, so only
 * the newest is deployed.
 */
using System.Linq;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider;
using Shared.Proxy;

namespace Shared.Client.Logic.Components.VpnDriver
{
    public delegate void VpnDriverSettingsChangedDelegate(SessionDetailsContract sessionDetails);

    /// <summary>
    /// Deploys each new site configuration to the VPN device, off the logic thread, because a
    /// deployment waits until a site registers; feeds the device's site states to the site status
    /// provider and reports the session details on the logic thread.
    /// </summary>
    public class VpnDriverLogic
    {
        private readonly ProxyVpnDevice _device;
        private readonly SiteStatusProvider _siteStatusProvider;
        /// <summary>
        /// Guards _pendingConfig, SessionDetails and _reportedDetails, which the event handlers and
        /// Process touch from different calls.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Starts completed so that the first config can deploy at once.
        /// </summary>
        private Task _deployment = Task.CompletedTask;
        /// <summary>
        /// Holds only the newest config not yet deployed; a newer one replaces it.
        /// </summary>
        private SiteConfig _pendingConfig;
        /// <summary>
        /// HandleSiteStatusChanged replaces SessionDetails only when a value changed, so a new
        /// object here means something new to report.
        /// </summary>
        private SessionDetailsContract _reportedDetails;

        public event VpnDriverSettingsChangedDelegate OnVpnDriverSettingsChanged;

        public SessionDetailsContract SessionDetails { get; private set; } = new SessionDetailsContract();

        /// <summary>
        /// Working while a deployment runs or a config is waiting.
        /// </summary>
        public LogicStatus Status => _deployment.IsCompleted && _pendingConfig == null ? LogicStatus.Idle : LogicStatus.Working;

        public VpnDriverLogic(ProxyVpnDevice device, SiteStatusProvider siteStatusProvider)
        {
            _device = device;
            _siteStatusProvider = siteStatusProvider;
            _siteStatusProvider.OnSiteConfigUpdated += HandleSiteConfigUpdated;
            _device.OnSiteStatusChanged += HandleSiteStatusChanged;
        }

        /// <summary>
        /// Throws VpnDriverMalfunctionException when a deployment failed.
        /// </summary>
        public void Process(Time currentTime)
        {
            // Reset before throwing, so the failure is raised once and a waiting config can still
            // deploy on a later call.
            if (_deployment.IsFaulted)
            {
                // A task's failure is wrapped in an AggregateException, so the real cause is its
                // inner exception.
                var failure = _deployment.Exception.InnerException;
                _deployment = Task.CompletedTask;
                throw new VpnDriverMalfunctionException(failure.Message);
            }

            SiteConfig config;
            lock (_lock)
            {
                // The handlers run while the lock is held.
                if (SessionDetails != _reportedDetails)
                {
                    _reportedDetails = SessionDetails;
                    OnVpnDriverSettingsChanged?.Invoke(_reportedDetails);
                }
                // A config that arrives meanwhile stays waiting, or replaces the one waiting.
                if (!_deployment.IsCompleted || _pendingConfig == null)
                {
                    return;
                }
                config = _pendingConfig;
                _pendingConfig = null;
            }

            // A configuration without sites (waiting for a certificate) keeps the tunnels there are.
            if (config.Sites.Count > 0)
            {
                // The config was already taken from the waiting slot, including an empty one, so
                // nothing is retried. Deploy gets the certificate and CA from the same config.
                var deployment = SiteConfigToDeploy.ToDeployment(config);
                _deployment = Task.Run(() => _device.Deploy(deployment, config.ClientCertificateP12, config.CaCert));
            }
        }

        /// <summary>
        /// The events are unhooked first, so no handler runs during or after the logout.
        /// </summary>
        public void Dispose()
        {
            _siteStatusProvider.OnSiteConfigUpdated -= HandleSiteConfigUpdated;
            _device.OnSiteStatusChanged -= HandleSiteStatusChanged;
            _device.Logout();
        }

        private void HandleSiteConfigUpdated(SiteConfig siteConfig)
        {
            lock (_lock)
            {
                _pendingConfig = siteConfig;
            }
        }

        /// <summary>
        /// The device raises this while it holds its sites, so the provider gets a copy.
        /// </summary>
        private void HandleSiteStatusChanged(Sites.Types.Sites sites, string ip4, string ip6)
        {
            var copy = new Sites.Types.Sites();
            foreach (var pair in sites.Statuses)
            {
                copy.Statuses[pair.Key] = new SiteStatus
                {
                    SiteState = pair.Value.SiteState,
                    Gateway = pair.Value.Gateway,
                    Error = pair.Value.Error,
                    ErrorCode = pair.Value.ErrorCode,
                    Host = pair.Value.Host,
                    Ip = pair.Value.Ip,
                    Status = pair.Value.Status
                };
            }
            _siteStatusProvider.Sites = copy;

            // Connected when at least one site is Up; with no sites it is false.
            var connected = copy.Statuses.Values.Any(status => status.SiteState == SiteState.Up);
            lock (_lock)
            {
                // For example, if the only Up site goes down and the addresses stay the same,
                // connected turns false, the details are replaced, and the next Process reports
                // them.
                if (connected != SessionDetails.Connected || ip4 != SessionDetails.Ip4 || ip6 != SessionDetails.Ip6)
                {
                    SessionDetails = new SessionDetailsContract { Connected = connected, Ip4 = ip4, Ip6 = ip6 };
                }
            }
        }
    }
}
