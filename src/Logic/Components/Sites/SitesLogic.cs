using System.Collections.Generic;
using System.Linq;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Components.Sites
{
    /// <summary>
    /// Keeps one gateway logic for each site whose tunnel is up, and tells the UI the sites.
    /// </summary>
    public class SitesLogic
    {
        private readonly IGatewayLogicFactory _gatewayLogicFactory;
        private readonly Dictionary<string, IGatewayLogic> _gatewayLogics = new Dictionary<string, IGatewayLogic>();
        private readonly Dictionary<string, string> _gateways = new Dictionary<string, string>();
        private readonly Dictionary<string, ClientAppSource> _clientAppSources = new Dictionary<string, ClientAppSource>();
        private Types.Sites _sites = new Types.Sites();

        public SitesLogic(IGatewayLogicFactory gatewayLogicFactory)
        {
            _gatewayLogicFactory = gatewayLogicFactory;
        }

        /// <summary>
        /// The apps each connected gateway announced.
        /// </summary>
        public List<ClientAppSource> ClientAppSources => _clientAppSources.Values.ToList();

        public LogicStatus Status => _gatewayLogics.Values.All(logic => logic.Status == LogicStatus.Idle) ? LogicStatus.Idle : LogicStatus.Working;

        /// <summary>
        /// A site that went down, or to another gateway, loses its gateway logic; a site that is up
        /// gets one. Then every gateway logic runs.
        /// </summary>
        public void SynchronizeSites(Types.Sites sites, Time currentTime)
        {
            _sites = sites;
            foreach (var site in _gatewayLogics.Keys.ToList())
            {
                if (!sites.Statuses.TryGetValue(site, out var status) || status.SiteState != SiteState.Up || status.Gateway != _gateways[site])
                {
                    _gatewayLogics[site].Dispose();
                    _gatewayLogics.Remove(site);
                    _clientAppSources.Remove(site);
                }
            }

            foreach (var site in sites.Statuses.Where(pair => pair.Value.SiteState == SiteState.Up && !_gatewayLogics.ContainsKey(pair.Key)))
            {
                var clientAppSource = new ClientAppSource();
                var gatewayLogic = _gatewayLogicFactory.CreateGatewayLogic(site.Key, site.Value.Gateway, clientAppSource);
                if (gatewayLogic != null)
                {
                    _gatewayLogics[site.Key] = gatewayLogic;
                    _gateways[site.Key] = site.Value.Gateway;
                    _clientAppSources[site.Key] = clientAppSource;
                }
            }

            foreach (var gatewayLogic in _gatewayLogics.Values)
            {
                gatewayLogic.Process(currentTime);
            }
        }

        /// <summary>
        /// The sites by name; a site is connected when the VPN is and its tunnel is up.
        /// </summary>
        public List<Vpn.Site> GetSites(bool vpnConnected)
        {
            return _sites.Statuses.OrderBy(pair => pair.Key)
                .Select(pair => new Vpn.Site(pair.Key, vpnConnected && pair.Value.SiteState == SiteState.Up))
                .ToList();
        }

        public void Dispose()
        {
            foreach (var gatewayLogic in _gatewayLogics.Values)
            {
                gatewayLogic.Dispose();
            }
            _gatewayLogics.Clear();
            _clientAppSources.Clear();
        }
    }
}
