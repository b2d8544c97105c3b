using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Debug;
using Shared.Openssl;
using System.Text.RegularExpressions;
using Shared.Utility.Json;
using Shared.Vpn;

namespace Shared.Proxy
{
    public class ProxyVpnDevice : Vpn.IVpnDevice
    {
        private VpnDeployment _vpnDeployment;
        private bool _redeploying = false;

        private readonly Sites _sites = new Sites();
        private readonly object _redeployLock = new object();

        private readonly IntPtr _proxyPtr = IntPtr.Zero;
        private Thread _sdpProxyThread;
        private bool _keepConnecting = true;
        private int _connectingSites;
        private static IProxyAutoConfig _proxyAutoConfig;
        private static OsProxyConfig _currentOsProxyConfig;

        private readonly Dictionary<string, VpnProxySite> _vpnProxySites =
            new Dictionary<string, VpnProxySite>();

        private string _jsonDeployment;
        private string _p12;
        private string _ca;

        private string _ip4;
        private string _ip6;

        public event OnProxySiteStatusChangedDelegate OnSiteStatusChanged;
        public event OnProxyControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;
        public event OnProxyControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;

        private bool _proxyRunning;

        public string Ip6 => _ip6;

        public string Ip4 => _ip4;

        public bool IsRedeploying => _redeploying;

        /// <summary>
        /// Static readonly fields keep these delegates reachable for the object's whole lifetime,
        /// so the native proxy never calls through a collected delegate after they are handed over
        /// as function pointers.
        /// </summary>
        private static readonly SdpProxyWrapper.VpnCtrlCallback vpnCtrlCallback = VpnProxySiteHandlerControlPacket;
        private static readonly SdpProxyWrapper.VpnCloseCallback vpnCloseCallback = VpnProxySiteClose;
        private static readonly SdpProxyWrapper.ProxyLogCallback proxyLogCallback = ProxyLog;
        private static readonly SdpProxyWrapper.ProxyErrorCallback proxyErrorCallback = ProxyError;
        private static readonly SdpProxyWrapper.ProxyPacCallback proxyPacCallback = ProxyPacUpdated;


        public ProxyVpnDevice(IProxyAutoConfig proxyAutoConfig = null, string listenHost = "localhost", ushort listenPort = 3128, ushort listenPacScriptPort = 3198, sbyte maxListenPorts = 10)
        {
            // This handle is never freed, so the native error callback can always resolve it back
            // to this instance; the same pinning keeps the object from being collected while the
            // proxy runs.
            GCHandle gcSelf = GCHandle.Alloc(this);
            _proxyPtr = SdpProxyWrapper.sdp_proxy_new();
            SdpProxyWrapper.sdp_proxy_set_listen_host(_proxyPtr, listenHost);
            SdpProxyWrapper.sdp_proxy_set_pac_listen_host(_proxyPtr, listenHost);
            SdpProxyWrapper.sdp_proxy_set_listen_port_range(_proxyPtr, listenPort, maxListenPorts);
            SdpProxyWrapper.sdp_proxy_set_pac_listen_port_range(_proxyPtr, listenPacScriptPort, maxListenPorts);

            SdpProxyWrapper.sdp_proxy_set_logcallback(_proxyPtr, proxyLogCallback, (int)Log.Level);
            SdpProxyWrapper.sdp_proxy_set_errorcallback(_proxyPtr, proxyErrorCallback, GCHandle.ToIntPtr(gcSelf));
            SdpProxyWrapper.sdp_proxy_set_paccallback(_proxyPtr, proxyPacCallback);
            _proxyRunning = false;

            _proxyAutoConfig = proxyAutoConfig ?? new NullProxyAutoConfig();
            _currentOsProxyConfig = _proxyAutoConfig.GetOsProxyConfig();
            // A leftover auto-config URL pointing at our own PAC port is cleared first, so a stale
            // setting from an earlier run is neither saved as the original config nor restored on
            // logout.
            if (_currentOsProxyConfig.AutoConfigUrl.StartsWith($"http://{listenHost}:{listenPacScriptPort}/"))
            {
                _currentOsProxyConfig.AutoConfigUrl = "";
                _proxyAutoConfig.SetOsProxyConfig(_currentOsProxyConfig);
            }
            // The native proxy receives the pre-existing PAC script so traffic that does not match
            // a site can still follow the user's original proxy rules.
            SdpProxyWrapper.sdp_proxy_set_current_pac_script(_proxyPtr, _currentOsProxyConfig.GetProxyAutoConfigScript());
            // A default upstream proxy is set only when exactly one proxy is configured and it is
            // the HTTP one; other combinations leave no default upstream.
            if (_currentOsProxyConfig.HttpProxy.IsEnabled && _currentOsProxyConfig.TotalProxies == 1)
            {
                //We have no support for https sites in sdpproxy, so we must ignore the https proxy server settings
                SdpProxyWrapper.sdp_proxy_set_default_proxy(_proxyPtr, _currentOsProxyConfig.HttpProxy.Server + ":" + _currentOsProxyConfig.HttpProxy.Port);
            }

            Log.Info("Running EvsaTix Sdp Proxy");
            // Background thread, so a blocked sdp_proxy_run never keeps the process alive at exit.
            _sdpProxyThread = new Thread(SdpProxyLoop) {IsBackground = true};
            _sdpProxyThread.Start();
        }

        ~ProxyVpnDevice()
        {
            // Teardown runs only while the loop thread reports it is running; if the loop has
            // already returned, the native proxy object is not freed here.
            if (_proxyRunning && _proxyPtr != IntPtr.Zero)
            {
                Log.Info("Stopping SdpProxy Loop Thread.");
                SdpProxyWrapper.sdp_proxy_stop(_proxyPtr);
                Log.Info("Waiting for SdpProxy loop thread to stop.");
                _sdpProxyThread.Join();
                SdpProxyWrapper.sdp_proxy_free(_proxyPtr);
                Log.Info("SdpProxy loop thread stopped.");
            }

        }

        /// <summary>
        /// Called from native code; param is the per-site GCHandle allocated in ConnectSite, so its
        /// target is a VpnProxySite rather than this device.
        /// </summary>
        protected static void VpnProxySiteHandlerControlPacket(Int64 id, IntPtr buf, Int32 len, IntPtr param)
        {
            GCHandle gcSite = GCHandle.FromIntPtr(param);
            VpnProxySite site = (VpnProxySite)gcSite.Target;
            Log.Debug($"Vpn Control Packet Received on site: '{site.Name}' ControlPacketLen: {len}");
            var data = new byte[len];
            // The native buffer is copied into managed memory before use, because buf is only
            // valid for the duration of the callback.
            Marshal.Copy(buf, data, 0, len);
            site.HandleControlPacket(data, len);
        }

        /// <summary>
        /// Called from native code with the device GCHandle from ConnectSite; a zero param means no
        /// device was registered and the close is ignored.
        /// </summary>
        protected static void VpnProxySiteClose(Int64 id, IntPtr param)
        {
            if (param != IntPtr.Zero)
            {
                GCHandle gcSelf = GCHandle.FromIntPtr(param);
                ProxyVpnDevice device = (ProxyVpnDevice)gcSelf.Target;
                VpnProxySite site = device.GetProxySiteByVpnId(id);
                // Closes raised while a redeploy is tearing sites down are ignored, so the reset
                // does not race with reconnect threads for the same site.
                if (!device.IsRedeploying && site != null)
                {
                    Log.Info($"Vpn Site '{site.Name}' closed. Reconnecting.");
                    device.ReconnectSite(site);
                }
            }
        }

        protected static void ProxyError(string message, IntPtr param)
        {
            Log.Error($"[SDP_PROXY] - Error in proxy: {message}");
        }

        protected static void ProxyLog(string message, int level)
        {
            switch ((LogLevel) level)
            {
                case LogLevel.Debug:
                    Log.Debug($"[SDP_PROXY] - {message}");
                    break;
                case LogLevel.Dump:
                    Log.Dump($"[SDP_PROXY] - {message}");
                    break;
                case LogLevel.Error:
                    Log.Error($"[SDP_PROXY] - {message}");
                    break;
                case LogLevel.Fatal:
                    Log.Fatal($"[SDP_PROXY] - {message}");
                    break;
                case LogLevel.Info:
                    Log.Info($"[SDP_PROXY] - {message}");
                    break;
                case LogLevel.Trace:
                    Log.Trace($"[SDP_PROXY] - {message}");
                    break;
                case LogLevel.Warn:
                    Log.Warn($"[SDP_PROXY] - {message}");
                    break;
                default:
                    Log.Warn($"[SDP_PROXY] - Invalid Log Level. Message: {message}");
                    break;
            }
        }

        /// <summary>
        /// A null or empty URL leaves the OS settings untouched. The new settings replace any
        /// manual proxy entries with only the auto-config URL.
        /// </summary>
        protected static void ProxyPacUpdated(string pacurl)
        {
            if (!string.IsNullOrEmpty(pacurl))
            {
                var osProxySettings = new OsProxyConfig
                {
                    AutoConfigUrl = pacurl,
                    IsAutoConfigUrlEnabled = true
                };
                _proxyAutoConfig.SetOsProxyConfig(osProxySettings);
            }
        }


        public VpnProxySite GetProxySiteByVpnId(long id)
        {
            // Linear scan, because the dictionary is keyed by site name while native callbacks
            // only know the numeric id; an unknown id returns null.
            lock (_vpnProxySites)
            {
                foreach (KeyValuePair<string, VpnProxySite> pair in _vpnProxySites)
                {
                    if (pair.Value.ProxySiteId == id)
                    {
                        return pair.Value;
                    }
                }
            }

            return null;
        }

        public bool WritePacket(byte[] pkt, int len)
        {
            Log.Info($"WritePacket: Do Nothing");
            return true;
        }

        public void SetSiteStatus(string site, string gwid, string gwhost, string gwip, VpnSiteStatus status, SslErrorCode error, int protocolVersion)
        {
            // Status updates that arrive before any deployment, or after logout, are dropped, so
            // no stale site entries come back.
            if (_vpnDeployment == null)
            {
                return;
            }

            Log.Info($"Update Site Status '{site}' - Status: {status}");

            lock (_sites)
            {

                foreach (KeyValuePair<string, SiteStatus> pair in SiteConfigToDeploy.ConvertToSiteStatus(site, gwid, gwhost,
                    gwip, status, error, protocolVersion))
                {
                    // Entries are overwritten by key, so repeated updates for the same site
                    // replace its status instead of adding to it.
                    _sites.Statuses[pair.Key] = pair.Value;
                }

                // Raised while holding the _sites lock, so handlers see a consistent snapshot but
                // must not block on this device.
                OnSiteStatusChanged?.Invoke(_sites, _ip4, _ip6);
            }
        }

        /// <summary>
        /// Called when a new deployment is available.
        /// </summary>
        public void Deploy(string deploymentJson, string p12, string ca)
        {
            if (deploymentJson == null || p12 == null || ca == null)
            {
                Log.Warn($"Got bad deployment {deploymentJson} {(p12 == null ? "null" : "***")} {ca}");
                return;
            }

            // Identical inputs are a no-op, so repeated pushes of the same deployment do not tear
            // down live tunnels.
            if (_vpnDeployment != null &&
                deploymentJson == _jsonDeployment &&
                p12 == _p12 &&
                ca == _ca)
                return;

            VpnDeployment newDeployment = Serializer.ToObject<VpnDeployment>(deploymentJson);

            // A second check runs after parsing, so JSON that differs only in formatting but
            // yields an equal deployment is also skipped; renewed credentials are kept for the
            // next connects.
            if (newDeployment.Equals(_vpnDeployment))
            {
                _p12 = p12;
                _ca = ca;
                return;
            }

            lock (_redeployLock)
            {
                // Set before fields are swapped, so close callbacks from the old sites stop
                // triggering reconnects during the redeploy.
                _redeploying = true;
            }

            try
            {
                _p12 = p12;
                _ca = ca;
                _jsonDeployment = deploymentJson;
                _vpnDeployment = newDeployment;

                Redeploy();
            }
            finally
            {
                lock (_redeployLock)
                {
                    _redeploying = false;
                }
            }
        }

        public void SendToServer(VpnDriverControlChannelMessageContract contract)
        {
            // Token values are masked before logging; the message that is actually sent is
            // serialized again from the untouched contract. For example, "claimsToken":"abc" is
            // logged as "claimsToken":"*".
            string maskedContract = Regex.Replace(Serializer.ToJson(contract),
                pattern: "\"(claimsToken|entitlementToken|untrustedClaimsToken)\"[^\"]*\"[^\"]*\"",
                replacement: "\"$1\":\"*\"");

            bool fFail = false;
            lock (_vpnProxySites)
            {
                // The indexer throws if the site has not registered yet, or if it was removed by
                // logout.
                var site = _vpnProxySites[contract.SiteId];
                Log.Debug($"SendToServer / {site.Name} : {maskedContract}");
                fFail = !site.SendTo(Serializer.ToJson(contract.Message));
            }

            // The error event is raised outside the lock, so handlers can call back into this
            // device.
            if (fFail)
            {
                OnControlChannelErrorReceived?.Invoke(contract.SiteId);
            }
        }

        /// <summary>
        /// called when a message is returned
        /// </summary>
        /// <param name="site"></param>
        /// <param name="msg"></param>
        public void SendTo(string site, string msg)
        {
            Log.Debug($@"SendTo reply {msg}");
            var deserializeObject = JsonConvert.DeserializeObject(msg);
            OnControlChannelMessageReceived?.Invoke(site, deserializeObject);
        }

        public void Restart()
        {
            Log.Info("Restarting connection with all sites");

            // Check-and-set under one lock, so concurrent Restart calls start at most one restart
            // thread.
            lock (_redeployLock)
            {
                if (_redeploying)
                {
                    return;
                }

                _redeploying = true;
            }

            Thread redeployThread = new Thread(() =>
            {
                try
                {
                    // Logout(false) does not tear anything down; Redeploy(false) keeps the
                    // existing status entries and resets the native proxy if sites are registered.
                    Logout(false);
                    Thread.Sleep(1000);
                    Redeploy(false);
                }
                finally
                {
                    lock (_redeployLock)
                    {
                        _redeploying = false;
                    }
                }
            });
            redeployThread.Start();
        }

        public void Logout(bool undeploy = true)
        {
            Log.Info($"Logout undeploy={undeploy}");

            if (undeploy && _vpnDeployment != null)
            {
                //Restore original OS Proxy Settings
                Log.Info($"Restoring OS Proxy Settings: Proxy Auto Config Url: '{_currentOsProxyConfig.AutoConfigUrl}'");
                _proxyAutoConfig.SetOsProxyConfig(_currentOsProxyConfig);

                // Backup the deployment (steal the object from the instance)
                VpnDeployment vpnDeployment = _vpnDeployment;

                _vpnDeployment = null;
                _p12 = null;
                _ca = null;
                _jsonDeployment = null;
                _ip4 = null;
                _ip6 = null;
                // Cleared before sites are closed, so the close callbacks raised by del_gateway
                // and CloseTunnel do not start reconnect loops.
                _keepConnecting = false;

                lock (_vpnProxySites)
                {
                    Log.Debug("Sites Logout");
                    foreach (var vpnSite in vpnDeployment?.Sites ?? new List<VpnSite>())
                    {
                        if (_vpnProxySites.ContainsKey(vpnSite.Name))
                        {
                            VpnProxySite site = _vpnProxySites[vpnSite.Name];
                            if (site != null)
                            {
                                Log.Info($"Unregistering site '{vpnSite.Name}' from SdpProxy");
                                SdpProxyWrapper.sdp_proxy_del_gateway(_proxyPtr, site.ProxySiteId);
                                // give it time to be removed
                                Thread.Sleep(500);
                                site.Logout();
                                site.CloseTunnel();
                            }
                        }
                    }
                    _vpnProxySites.Clear();
                }

                // Statuses are reported as disconnected and published before they are cleared, so
                // listeners see a final down state for every site.
                MarkAllSitesDown();

                lock (_sites)
                {
                    _sites.Statuses.Clear();
                }
            }

            Log.Info($"Logout finished");
        }

        private void MarkAllSitesDown()
        {
            lock (_sites)
            {
                foreach (var pair in _sites.Statuses)
                {
                    pair.Value.Host = null;
                    pair.Value.Ip = null;
                    pair.Value.Status = "disconnected";
                    pair.Value.ErrorCode = 0;
                }

                OnSiteStatusChanged?.Invoke(_sites, _ip4, _ip6);
            }
        }

        private void Redeploy(bool newSites = true)
        {
            if (_vpnDeployment == null)
            {
                Log.Warn("Deploy nothing");
                return;
            }

            // The connect threads of the old sites end before the new sites are set up
            _keepConnecting = false;
            while (_connectingSites > 0)
            {
                Thread.Sleep(100);
            }

            lock (_sites)
            {
                // The status table is rebuilt only for a new deployment; a restart keeps existing
                // entries so listeners keep seeing every site.
                if (newSites)
                {
                    _sites.Statuses.Clear();
                    foreach (VpnSite vpnSite in _vpnDeployment.Sites)
                    {
                        _sites.Statuses[vpnSite.Name] = new SiteStatus();
                    }
                }
            }
            Log.Info($"Deploying {_vpnDeployment.Sites.Count} sites");

            string ip4 = null;
            string ip6 = null;

            //Will keep trying to reconnect until Logout or the next deployment
            _keepConnecting = true;

            if (_vpnProxySites.Count > 0)
            {
                // Gateways, routes and DNS entries from the previous deployment are dropped before
                // the new sites are added; the old sites are logged out and their tunnels closed.
                SdpProxyWrapper.sdp_proxy_reset(_proxyPtr);
                lock (_vpnProxySites)
                {
                    foreach (VpnProxySite site in _vpnProxySites.Values)
                    {
                        site.Logout();
                        site.CloseTunnel(false);
                    }
                    _vpnProxySites.Clear();
                }
            }

            foreach (VpnSite vpnSite in _vpnDeployment.Sites)
            {
                if (ip4 == null)
                {
                    ip4 = vpnSite.Ip4;
                }
                if (ip6 == null)
                {
                    ip6 = vpnSite.Ip6;
                }
                Log.Info($"Site '{vpnSite.Name}' Dynamic routes: {vpnSite.EntitlementBasedRouting}");

                //reconnect with a site
                var proxySite = new VpnProxySite(vpnSite, this);
                // Connection happens on a background thread; this loop does not wait for the site
                // to come up.
                ReconnectSite(proxySite);

                _ip4 = ip4;
                _ip6 = ip6;
            }

            Log.Info($"Allocated IPv4: " + _ip4 + @" IPv6: " + _ip6);

            bool siteCountEmptySoWait;
            // Wait until at least one site is registered, or no site is still connecting, before
            // moving on with the deploy
            do
            {
                lock (_vpnProxySites)
                {
                    siteCountEmptySoWait = _vpnProxySites.Count == 0 && _connectingSites > 0;
                }
                Thread.Sleep(500);
            } while (siteCountEmptySoWait);

            bool setupDnsRewriter = false;

            foreach (string dnsServer in _vpnDeployment?.DnsServers ?? new List<string>())
            {
                // Only IPv4 DNS servers are added, and only when an IPv4 address was allocated;
                // entries containing ':' are treated as IPv6 and skipped.
                if (dnsServer.IndexOf(':') == -1 && _ip4 != null)
                {
                    SdpProxyWrapper.sdp_proxy_add_dns_server(_proxyPtr, dnsServer);
                    Log.Info(@"DNS Server: " + dnsServer);
                    setupDnsRewriter = true;
                }
            }

            if (setupDnsRewriter)
            {
                //Check if we have any dns server search domain
                bool useDnsServer = false;
                foreach (string dnsSearchDomain in _vpnDeployment.SearchDomains ?? new List<string>())
                {
                    string trueDnsSearchDomain = dnsSearchDomain;

                    // A search domain of the form "dns.server.<server>.<domain>" binds a domain to
                    // one server. The server part is stripped, so only <domain> is registered as a
                    // search domain.
                    if (dnsSearchDomain.StartsWith("dns.server."))
                    {
                        useDnsServer = true;
                        var offset = "dns.server.".Length;

                        if (dnsSearchDomain.IndexOf(':', offset) == -1)
                        {
                            int i = 0;
                            int j = offset;
                            while (i < 4 && (j = dnsSearchDomain.IndexOf('.', j + 1)) != -1)
                            {
                                i++;
                            }

                            trueDnsSearchDomain = dnsSearchDomain.Substring(j + 1);
                            Log.Info($"DNS Server: {dnsSearchDomain.Substring(offset, j - offset)} will be used for DNS Search Domain: {trueDnsSearchDomain}");

                        }
                        else
                        {
                            // For an IPv6 server, the first dot after the prefix ends the address.
                            // For example, "dns.server.fd00::1.corp" gives server fd00::1 and
                            // domain "corp".
                            var k = dnsSearchDomain.IndexOf('.', offset);
                            if (k != -1)
                            {
                                trueDnsSearchDomain = dnsSearchDomain.Substring(k + 1);
                                Log.Info($"DNS Server: {dnsSearchDomain.Substring(offset, k - offset)} will be used for DNS Search Domain: {trueDnsSearchDomain}");
                            }
                            else
                            {
                                trueDnsSearchDomain = string.Empty;
                                Log.Warn($"Invalid DNS Search Domain: {dnsSearchDomain}");
                            }
                        }
                    }

                    if (trueDnsSearchDomain != string.Empty)
                    {
                        SdpProxyWrapper.sdp_proxy_add_dns_search_domain(_proxyPtr, trueDnsSearchDomain);
                        Log.Info(@"DNS domain: " + trueDnsSearchDomain);
                    }
                }

                if (useDnsServer)
                {
                    String dnsServerListConcat = string.Join(",", _vpnDeployment.DnsServers ?? new List<string>());
                    String searchDomainListConcat = string.Join(",", _vpnDeployment.SearchDomains ?? new List<string>());
                    // The rewriter receives the raw lists, including the "dns.server." prefixes
                    // and IPv6 servers, so it can map each domain to its server.
                    SdpProxyWrapper.sdp_proxy_setup_dns_rewriter(_proxyPtr, dnsServerListConcat, searchDomainListConcat);
                }
            }
        }

        public void ReconnectSite(VpnProxySite site)
        {
            //if Logout didn't abort connectSite function, some thread may still be running
            //in this case we don't want to stop reconnecting attempts with this site
            if (!_keepConnecting)
            {
                return;
            }

            //we're reconnecting (most probably called because vpn close callback with an existing site e.proxy_site_id != -1)
            //so we have to remove old site
            if (site.ProxySiteId != -1)
            {
                SdpProxyWrapper.sdp_proxy_del_gateway(_proxyPtr, site.ProxySiteId);

                // give it a bit of time for sdp_proxy_del_gateway to take effect 
                Thread.Sleep(500);
                //sdpproxy should alert site closed in del_gateway, but we set this anyway just in case
                site.ProxySiteId = -1;
                site.CloseTunnel();
                Log.Info($"Reconnecting to Site: '{site.Name}'");
            }
            Interlocked.Increment(ref _connectingSites);
            Thread siteReconnectThread = new Thread(() => ConnectSite(site)) { IsBackground = true };
            siteReconnectThread.Start();

            // A short pause staggers the connect threads started by Redeploy's loop.
            Thread.Sleep(50);
        }


        private void ConnectSite(VpnProxySite site)
        {
            if (_vpnDeployment == null)
            {
                Log.Info($"Deployment had been aborted. Aborting connection to site {site.Name}");
                Interlocked.Decrement(ref _connectingSites);
                return;
            }

            // Failed connects are retried every two seconds until logout or the next deployment;
            // only certificate, CA and name errors stop the retries.
            while (_keepConnecting)
            {

                SslErrorCode connectResult = site.Connect(_p12, _ca);
                if (connectResult == SslErrorCode.NONE)
                {
                    Log.Info($"Site '{site.Name}' connected. Registering in SdpProxy");

                    //sdpproxy uses this handle to talk back to us
                    GCHandle gcSite = GCHandle.Alloc(site);
                    GCHandle gcSelf = GCHandle.Alloc(this);

                    site.ProxySiteId = SdpProxyWrapper.sdp_proxy_add_gateway(
                        _proxyPtr,
                        site.Name ?? @"",
                        site.Ip4 ?? @"",
                        site.Ip6 ?? @"",
                        site.TunnelContext,
                        vpnCtrlCallback, GCHandle.ToIntPtr(gcSite),
                        vpnCloseCallback, GCHandle.ToIntPtr(gcSelf)
                    );

                    Log.Info($"Site '{site.Name}' registered in SdpProxy");

                    // Save site to dictionary for later retrieval
                    lock (_vpnProxySites)
                    {
                        // Registration happens only after the gateway id is assigned, so
                        // GetProxySiteByVpnId can match close callbacks from this point on.
                        _vpnProxySites[site.Name] = site;
                    }

                    Log.Info($"Registering routes for '{site.Name}'");


                    // add routes for the site
                    foreach (string siteRoute in site.Routes)
                    {
                        string[] toks = siteRoute.Split('/');
                        // A route is added only when the site has an address of the same family;
                        // an address containing ':' counts as IPv6. For example, "fd00::/8" is
                        // skipped on an IPv4-only site.
                        if ((toks[0].IndexOf(':') == -1 && site.Ip4 != null) ||
                            (toks[0].IndexOf(':') > -1 && site.Ip6 != null))
                        {
                            AddSiteRoute(site.ProxySiteId, siteRoute);
                            Log.Debug($"Site '{site.Name}' Static route: {siteRoute}");
                        }
                    }

                    foreach (string siteRouteEx in site.ExcludedRoutes)
                    {
                        string[] toks = siteRouteEx.Split('/');
                        if ((toks[0].IndexOf(':') == -1 && site.Ip4 != null) ||
                            (toks[0].IndexOf(':') > -1 && site.Ip6 != null))
                        {
                            AddSiteExcludedRoute(site.ProxySiteId, siteRouteEx);
                            Log.Debug($"Site '{site.Name}' Excluded route: {siteRouteEx}");
                        }
                    }

                    foreach (string siteRouteDyn in site.DynamicRoutes)
                    {
                        string[] toks = siteRouteDyn.Split('/');
                        if ((toks[0].IndexOf(':') == -1 && site.Ip4 != null) ||
                            (toks[0].IndexOf(':') > -1 && site.Ip6 != null))
                        {
                            AddSiteRoute(site.ProxySiteId, siteRouteDyn);
                            Log.Debug($"Site '{site.Name}' Dynamic route: {siteRouteDyn}");
                        }
                    }

                    break;
                }
                else if (connectResult == SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR ||
                         connectResult == SslErrorCode.ERR_CONNECT_CA_CERT_ERROR ||
                         connectResult == SslErrorCode.ERR_CONNECT_NAME_ERROR)
                {
                    Log.Warn($"Unrecoverable SSL Error while connecting with site. Aborting site connection");
                    break;
                }

                Thread.Sleep(2000);
            }
            Interlocked.Decrement(ref _connectingSites);
        }

        /// <summary>
        /// Adds an ipv4 or ipv6 route through a VPN site.
        /// </summary>
        /// <param name="siteId">the site id to use</param>
        /// <param name="route">the route in the format x.x.x.x/y</param>
        public void AddSiteRoute(Int64 siteId, string route)
        {
            if (_proxyPtr != IntPtr.Zero)
            {
                // The route must be in "address/prefix" form; without a '/' the toks[1] lookup
                // throws IndexOutOfRangeException.
                string[] toks = route.Split('/');
                Log.Debug($"Adding route {route} through site {siteId}");
                SdpProxyWrapper.sdp_proxy_add_route(_proxyPtr, toks[0], toks[1], siteId);
            }
        }

        public void AddSiteExcludedRoute(Int64 siteId, string route)
        {
            if (_proxyPtr != IntPtr.Zero)
            {
                string[] toks = route.Split('/');
                Log.Debug($"Adding Excluded route {route} through site {siteId}");
                SdpProxyWrapper.sdp_proxy_add_excluded_route(_proxyPtr, toks[0], toks[1], siteId);
            }
        }

        /// <summary>
        /// Removes an ipv4 or ipv6 route through a VPN site.
        /// </summary>
        /// <param name="siteId">the site id to use</param>
        /// <param name="route">the route in the format x.x.x.x/y</param>
        public void RemoveSiteRoute(Int64 siteId, string route)
        {
            if (_proxyPtr != IntPtr.Zero)
            {
                string[] toks = route.Split('/');
                Log.Debug($"Removing route {route} from site {siteId}");
                SdpProxyWrapper.sdp_proxy_del_route(_proxyPtr, toks[0], toks[1], siteId);
            }
        }

        private void SdpProxyLoop()
        {
            _proxyRunning = true;

            if (_proxyPtr != IntPtr.Zero)
            {
                // Blocks for as long as the proxy serves; it returns after sdp_proxy_stop. A
                // nonzero result throws on this background thread, which terminates the process.
                if (SdpProxyWrapper.sdp_proxy_run(_proxyPtr) != 0)
                {
                    throw new ApplicationException("SdpProxy Aborted!");
                }
            }

            _proxyRunning = false;
        }
    }

}
