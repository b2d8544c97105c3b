// Stand-in for the native local SDP proxy that the client calls through P/Invoke. The native
// library is not on this machine; this plain replacement keeps the gateways, routes and DNS
// settings it is given, reads each registered tunnel on a thread of its own and hands its control
// packets and its close to the callbacks, and sdp_proxy_run blocks until sdp_proxy_stop. It
// forwards no traffic and serves no PAC script.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Shared.Openssl;

namespace Shared.Proxy
{
    public static class SdpProxyWrapper
    {
        public delegate void ProxyErrorCallback(string message, IntPtr param);

        public delegate void ProxyLogCallback(string message, int level);

        public delegate void ProxyPacCallback(string pacUrl);

        public delegate void VpnCloseCallback(long id, IntPtr param);

        public delegate void VpnCtrlCallback(long id, IntPtr buf, int len, IntPtr param);

        private class Gateway
        {
            public long Id;
            public Tunnel Tunnel;
            public VpnCtrlCallback CtrlCallback;
            public IntPtr CtrlParam;
            public VpnCloseCallback CloseCallback;
            public IntPtr CloseParam;
        }

        private class Route
        {
            public string Address;
            public string Prefix;
            public long GatewayId;
            public bool Excluded;
        }

        private class Proxy
        {
            public readonly object Lock = new object();
            public readonly ManualResetEventSlim Stopped = new ManualResetEventSlim(false);
            public readonly Dictionary<long, Gateway> Gateways = new Dictionary<long, Gateway>();
            public readonly List<Route> Routes = new List<Route>();
            public readonly List<string> DnsServers = new List<string>();
            public readonly List<string> DnsSearchDomains = new List<string>();
            public long LastGatewayId;
            public ProxyErrorCallback ErrorCallback;
            public IntPtr ErrorParam;
        }

        private static Proxy Get(IntPtr proxy)
        {
            return (Proxy)GCHandle.FromIntPtr(proxy).Target;
        }

        public static IntPtr sdp_proxy_new()
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(new Proxy()));
        }

        public static void sdp_proxy_free(IntPtr proxy)
        {
            GCHandle.FromIntPtr(proxy).Free();
        }

        public static int sdp_proxy_run(IntPtr proxy)
        {
            Get(proxy).Stopped.Wait();
            return 0;
        }

        public static void sdp_proxy_stop(IntPtr proxy)
        {
            Get(proxy).Stopped.Set();
        }

        /// <summary>
        /// Drops every gateway, closing its tunnel without calling its close callback, and the
        /// routes and DNS settings.
        /// </summary>
        public static void sdp_proxy_reset(IntPtr proxy)
        {
            Proxy state = Get(proxy);
            lock (state.Lock)
            {
                foreach (var gateway in state.Gateways.Values)
                {
                    gateway.Tunnel.Close();
                }
                state.Gateways.Clear();
                state.Routes.Clear();
                state.DnsServers.Clear();
                state.DnsSearchDomains.Clear();
            }
        }

        // The proxy's own listening, logging, PAC and upstream settings do nothing here, as it
        // serves no traffic.
        public static void sdp_proxy_set_listen_host(IntPtr proxy, string host)
        {
        }

        public static void sdp_proxy_set_pac_listen_host(IntPtr proxy, string host)
        {
        }

        public static void sdp_proxy_set_listen_port_range(IntPtr proxy, ushort port, sbyte maxPorts)
        {
        }

        public static void sdp_proxy_set_pac_listen_port_range(IntPtr proxy, ushort port, sbyte maxPorts)
        {
        }

        public static void sdp_proxy_set_logcallback(IntPtr proxy, ProxyLogCallback callback, int level)
        {
        }

        public static void sdp_proxy_set_errorcallback(IntPtr proxy, ProxyErrorCallback callback, IntPtr param)
        {
            Proxy state = Get(proxy);
            state.ErrorCallback = callback;
            state.ErrorParam = param;
        }

        public static void sdp_proxy_set_paccallback(IntPtr proxy, ProxyPacCallback callback)
        {
        }

        public static void sdp_proxy_set_current_pac_script(IntPtr proxy, string script)
        {
        }

        public static void sdp_proxy_set_default_proxy(IntPtr proxy, string hostAndPort)
        {
        }

        /// <summary>
        /// Registers the gateway and starts reading its tunnel; returns its id (1, 2, ...).
        /// </summary>
        public static long sdp_proxy_add_gateway(IntPtr proxy, string name, string ip4, string ip6, IntPtr tunnel,
            VpnCtrlCallback ctrlCallback, IntPtr ctrlParam, VpnCloseCallback closeCallback, IntPtr closeParam)
        {
            Proxy state = Get(proxy);
            var gateway = new Gateway
            {
                Tunnel = Tunnel.Find(tunnel),
                CtrlCallback = ctrlCallback,
                CtrlParam = ctrlParam,
                CloseCallback = closeCallback,
                CloseParam = closeParam
            };
            lock (state.Lock)
            {
                gateway.Id = ++state.LastGatewayId;
                state.Gateways[gateway.Id] = gateway;
            }
            new Thread(() => ReadTunnel(state, gateway)) { IsBackground = true, Name = "sdp-proxy-gateway-" + gateway.Id }.Start();
            return gateway.Id;
        }

        /// <summary>
        /// Hands each control packet of the tunnel to the control callback while the gateway is
        /// registered; at the end of the tunnel, calls the close callback once if it still is.
        /// </summary>
        private static void ReadTunnel(Proxy state, Gateway gateway)
        {
            while (true)
            {
                byte[] packet = gateway.Tunnel?.ReadPacket();
                lock (state.Lock)
                {
                    if (!state.Gateways.TryGetValue(gateway.Id, out Gateway registered) || registered != gateway)
                    {
                        return;
                    }
                    if (packet == null)
                    {
                        state.Gateways.Remove(gateway.Id);
                    }
                }
                try
                {
                    if (packet == null)
                    {
                        gateway.CloseCallback(gateway.Id, gateway.CloseParam);
                        return;
                    }
                    IntPtr buf = Marshal.AllocHGlobal(packet.Length);
                    try
                    {
                        Marshal.Copy(packet, 0, buf, packet.Length);
                        gateway.CtrlCallback(gateway.Id, buf, packet.Length, gateway.CtrlParam);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buf);
                    }
                }
                catch (Exception e)
                {
                    // An exception must not end the process from this thread, as it cannot cross
                    // the native boundary either.
                    state.ErrorCallback?.Invoke($"gateway {gateway.Id}: {e}", state.ErrorParam);
                }
            }
        }

        /// <summary>
        /// Unregisters the gateway and drops its routes, without calling its close callback.
        /// </summary>
        public static void sdp_proxy_del_gateway(IntPtr proxy, long gatewayId)
        {
            Proxy state = Get(proxy);
            lock (state.Lock)
            {
                state.Gateways.Remove(gatewayId);
                state.Routes.RemoveAll(route => route.GatewayId == gatewayId);
            }
        }

        public static void sdp_proxy_add_route(IntPtr proxy, string address, string prefix, long gatewayId)
        {
            AddRoute(proxy, address, prefix, gatewayId, false);
        }

        public static void sdp_proxy_add_excluded_route(IntPtr proxy, string address, string prefix, long gatewayId)
        {
            AddRoute(proxy, address, prefix, gatewayId, true);
        }

        private static void AddRoute(IntPtr proxy, string address, string prefix, long gatewayId, bool excluded)
        {
            Proxy state = Get(proxy);
            lock (state.Lock)
            {
                state.Routes.Add(new Route { Address = address, Prefix = prefix, GatewayId = gatewayId, Excluded = excluded });
            }
        }

        public static void sdp_proxy_del_route(IntPtr proxy, string address, string prefix, long gatewayId)
        {
            Proxy state = Get(proxy);
            lock (state.Lock)
            {
                state.Routes.RemoveAll(route => !route.Excluded && route.Address == address && route.Prefix == prefix && route.GatewayId == gatewayId);
            }
        }

        public static void sdp_proxy_add_dns_server(IntPtr proxy, string server)
        {
            Proxy state = Get(proxy);
            lock (state.Lock)
            {
                state.DnsServers.Add(server);
            }
        }

        public static void sdp_proxy_add_dns_search_domain(IntPtr proxy, string domain)
        {
            Proxy state = Get(proxy);
            lock (state.Lock)
            {
                state.DnsSearchDomains.Add(domain);
            }
        }

        public static void sdp_proxy_setup_dns_rewriter(IntPtr proxy, string dnsServers, string searchDomains)
        {
        }
    }
}
