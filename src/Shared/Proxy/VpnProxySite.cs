/*
 * Keeps one VPN site's tunnel: Connect picks a gateway by weight, recent failures and app health,
 * resolves its host and opens the tunnel through the native OpenSSL shim. Incoming control packets
 * go to HandleControlPacket, which dispatches on the subtype byte to report status, answer pings,
 * forward JSON-RPC text to the device, apply per-user routes, rebuild fragmented packets and track
 * gateway app health, which can trigger a reconnect. SendTo frames outgoing JSON-RPC text,
 * compressing it when worthwhile and splitting it when it exceeds the 16-bit length field. Login
 * tokens seen in outgoing messages are cached and replayed after each successful Connect until
 * Logout clears them. Fragment reassembly state lives in fields across calls, so fragments must
 * arrive in sequence on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Shared.Client.Spa;
using Shared.Debug;
using Shared.Openssl;
using Shared.Utility;
using Shared.Utility.Url;
using Shared.Vpn;

namespace Shared.Proxy
{
    [DataContract]
    public class VpnProxySite
    {
        /// <summary>
        /// Every control packet starts with a type byte, a subtype byte and a two-byte big-endian
        /// payload length.
        /// </summary>
        const int CTRL_MSG_HDR_SIZE = 4;
        /// <summary>
        /// JSON-RPC and ROUTES payloads begin with one compression byte, holding Uncompressed or
        /// ZlibCompression.
        /// </summary>
        const int CTRL_COMPRESSION_HDR_SIZE = 1;
        /// <summary>
        /// Six bytes: the carried subtype, its compression byte and a four-byte big-endian count of
        /// payload bytes still to come after this fragment.
        /// </summary>
        const int CTRL_FRAGMENT_HDR_SIZE = CTRL_MSG_HDR_SIZE + 2;

        /// <summary>
        /// Used only to reject oversized JSON-RPC sends when the gateway protocol is "dtls".
        /// </summary>
        const int TLS_RECORD_SIZE = 16384;
        /// <summary>
        /// 65529 plus the 6-byte fragment header fills the 65535 maximum of the length field.
        /// </summary>
        const int MAX_FRAGMENT_DATA_LEN = 65529;
        /// <summary>
        /// The 4-byte control header plus a maximal 65535-byte payload; sizes the outgoing fragment
        /// buffer.
        /// </summary>
        const int MAX_PACKET_SIZE = 65539;
        /// <summary>
        /// Written into byte 0 of every control packet built here, including rebuilt fragments.
        /// </summary>
        const byte VpnTypeCtrl = 250;
        const byte VpnSubTypeReady = 0;
	    const byte VpnSubTypeStatistics = 1;
	    const byte VpnSubTypePing = 2;
	    const byte VpnSubTypePong = 3;
	    const byte VpnSubTypeRulesInPlace = 4;
	    const byte VpnSubTypeRoutes = 5;
        const byte VpnSubTypeIpStates = 6;
	    const byte VpnSubTypeJsonRpc = 7;
	    const byte VpnSubTypeFragment = 8;
        const byte VpnSubTypeAppHealth = 9;

        /// <summary>
        /// Values of the compression byte; any other value makes the receive paths drop the packet.
        /// </summary>
        const byte Uncompressed = 0;
	    const byte ZlibCompression = 2;

	    /// <summary>
	    /// Address family byte that opens each entry of a ROUTES message.
	    /// </summary>
	    const byte IpRouteInet4 = 4;
	    const byte IpRouteInet6 = 6;

        /// <summary>
        /// Set by each Connect; the status reports, the app-health handling and the DTLS size check
        /// in SendTo read it.
        /// </summary>
        private VpnGateway _currentVpnGateway;

        private string _currentHost;
        private string _currentIP;

        /// <summary>
        /// Native tunnel handle; IntPtr.Zero means no open tunnel, and SendTo then reports failure
        /// instead of writing.
        /// </summary>
        private IntPtr _tunnelCtx = IntPtr.Zero;
        /// <summary>
        /// Set by a RULES message and cleared by CloseTunnel.
        /// </summary>
        private bool _tunnelRulesReady;
        /// <summary>
        /// Replaced as a whole by UpdateDynamicRoutes each time a ROUTES message is handled.
        /// </summary>
        private List<string> _dynamicRoutes = new List<string>();
        private int _protocolVersion;

        // The associated VPN
        private ProxyVpnDevice _vpn;

        // These are needed to reassemble fragmented packets
        private byte[] fragmentPacket;
        /// <summary>
        /// Payload bytes stored so far; zero means no reassembly is in progress, so the next
        /// fragment is taken as a first one.
        /// </summary>
        private uint fragmentPacketPos;
        /// <summary>
        /// Announced full payload size, fixed by the first fragment and checked against every later
        /// one.
        /// </summary>
        private uint fragmentTotalLength;
        /// <summary>
        /// Subtype and compression byte carried by the first fragment; every later fragment must
        /// repeat them.
        /// </summary>
        private byte fragmentSubtype;
        private byte fragmentCompression;

        // JSONRPC login token caching
        private string _entitlementToken;
        private string _claimsToken;
        private string _untrustedClaimsToken;
        /// <summary>
        /// Zero means no version was seen, and ResendCachedTokens then leaves "version" out.
        /// </summary>
        private int _tokenVersion;

        /// <summary>
        /// Returns the live list; each ROUTES message swaps in a new list, so a reference held by a
        /// caller is not updated.
        /// </summary>
        public List<string> DynamicRoutes => _dynamicRoutes;

        [DataMember]
        public string Name { get; }

        [DataMember(EmitDefaultValue = false)]
        public string Ip4 { get; }

        [DataMember(EmitDefaultValue = false)]
        public string Ip6 { get; }

        [DataMember]
        public List<string> Routes { get; }

        [DataMember]
        public List<VpnGateway> Gateways { get; }
        
        [DataMember]
        public List<string> ExcludedRoutes { get; }
        
        [DataMember]
        public SpaConfigWithMode SpaConfigWithMode { get; }

        [DataMember]
        public bool EntitlementBasedRouting { get; }

        /// <summary>
        /// Stays -1 until a caller assigns it; passed as the site id to AddSiteRoute and
        /// RemoveSiteRoute.
        /// </summary>
        [DataMember]
        public long ProxySiteId { get; set; }

        public IntPtr TunnelContext => _tunnelCtx;

        /// <summary>
        /// Copies the site settings; the list properties hold the same list objects as the site,
        /// since only references are assigned.
        /// </summary>
        public VpnProxySite(VpnSite site, ProxyVpnDevice vpn)
        {
            Name = site.Name;
            Ip4 = site.Ip4;
            Ip6 = site.Ip6;
            Routes = site.Routes;
            Gateways = site.Gateways;
            ExcludedRoutes = site.ExcludedRoutes;
            SpaConfigWithMode = site.SpaConfigWithMode;
            EntitlementBasedRouting = site.EntitlementBasedRouting;
            _tunnelRulesReady = false;
            ProxySiteId = -1;

            _vpn = vpn;
        }

        /// <summary>
        /// Returns the host unchanged when it parses as an IP address, otherwise one randomly
        /// chosen resolved address, or "" when resolving fails with a socket or IO error.
        /// </summary>
        private string Lookup(string host)
        {
            // Pass host if it is an IP address, to not accidentially resolve on Android
            if (IPAddress.TryParse(host, out _)) {
                return host;
            }

            // The DNS lookup needs to happen here, as the native code does not
            // know about the DNS proxying which allows us to reach the Internet host
            // unencrypted before the VPN tunnel was established.

            try {
                IPHostEntry hostEntry;
                // The 10 is passed straight to DNSLookup.Resolve.
                DNSLookup.Resolve(host, 10, out hostEntry);

                Random RNG = new Random();
                // Choosing a random entry spreads connections over every address the name resolves
                // to.
                return hostEntry.AddressList[RNG.Next(0, hostEntry.AddressList.Length)].ToString();
            } catch (SocketException e) {
                OpenSslWrapper.shim_log_device($"lookup of {host} failed: {e.Message}");
            } catch (AggregateException e) {
                // Handle marks socket errors as handled and rethrows the remaining inner
                // exceptions wrapped in a new AggregateException, so only socket failures fall
                // through to the empty result.
                e.Handle(x => {
                    if (x is SocketException) {
                        OpenSslWrapper.shim_log_device($"lookup of {host} failed: {x.Message}");
                        return true;
                    }
                    return false;
                });
            } catch (IOException e) {
                OpenSslWrapper.shim_log_device($"lookup of {host} failed: {e.Message}");
            }

            return "";
        }

        /// <summary>
        /// Reads the JSON-RPC method; only "login" and "update-tokens" change the cache, and a
        /// malformed message is logged and ignored.
        /// </summary>
        private void UpdateCachedTokens(string msg)
        {
            try {
                dynamic wholeMessage = Newtonsoft.Json.JsonConvert.DeserializeObject(msg);
                string method = wholeMessage["method"];
                Log.Debug($"UpdateCachedTokens: method: {method}");

                if (method != "login" && method != "update-tokens") {
                    return;
                }

                dynamic message = wholeMessage["params"];

                // A token missing from params keeps its cached value, so a partial update replaces
                // only the tokens it carries.
                _entitlementToken = message["entitlementToken"] ?? _entitlementToken;
                _claimsToken = message["claimsToken"] ?? _claimsToken;
                _untrustedClaimsToken = message["untrustedClaimsToken"] ?? _untrustedClaimsToken;

                if (message["version"] != null) {
                    _tokenVersion = message["version"];
                }

                Log.Debug($"UpdateCachedTokens: updated");
            } catch (Exception e) {
                Log.Debug($"UpdateCachedTokens, got exception: {e}");
            }
        }

        /// <summary>
        /// Builds a "login" call from whichever tokens are cached; with none cached nothing is
        /// sent.
        /// </summary>
        private void ResendCachedTokens()
        {
            Log.Debug($"ResendCachedTokens");

            JObject message = new JObject();
            if (_entitlementToken != null) {
                message.Add("entitlementToken", _entitlementToken);
            }
            if (_claimsToken != null) {
                message.Add("claimsToken", _claimsToken);
            }
            if (_untrustedClaimsToken != null) {
                message.Add("untrustedClaimsToken", _untrustedClaimsToken);
            }
            if (message.Count > 0) {
                // Assign a high message ID to not interfere with normal app messages
                if (_tokenVersion > 0) {
                    message.Add("version", _tokenVersion);
                }
                JObject jsonrpc = new JObject()
                {
                    { "jsonrpc", "2.0" },
                    { "method", "login" },
                    { "params", message },
                    { "id", 13377331 }
                };
                // cache: false stops this replay from being fed back into UpdateCachedTokens.
                SendTo(jsonrpc.ToString(), cache: false);
            }
        }

        private void ResetCachedTokens()
        {
            _entitlementToken = null;
            _claimsToken = null;
            _untrustedClaimsToken = null;
            _tokenVersion = 0;
        }

        /// <summary>
        /// Eligible gateways are those not marked dead within the last 30 seconds whose
        /// unhealthy-app count equals the lowest count among all gateways.
        /// </summary>
        private VpnGateway PickGateway()
        {
            // If all gateways are proven unhealthy, simply pick the a gw
            // having least unhealthy apps...
            uint leastUnhealthyApps = Gateways.Min(gw => gw.AppsUnhealthy);

            // Calc sum of weights
            int weightSum = 0;
            foreach (var gw in Gateways) {
                if (DateTime.Now.Subtract(gw.DeadAt).TotalSeconds < 30 ||
                    gw.AppsUnhealthy > leastUnhealthyApps) {
                    continue;
                }
                weightSum += gw.Weight;
            }

            // Weighted random selection intersection logic
            if (weightSum > 0) {
                // Picks the first eligible gateway whose running weight sum exceeds the random
                // value; with weights 3 and 1 the sum is 4, values 0 to 2 pick the first and 3
                // picks the second.
                int rng = new Random().Next(0, weightSum);
                weightSum = 0;
                foreach (var gw in Gateways) {
                    if (DateTime.Now.Subtract(gw.DeadAt).TotalSeconds < 30 ||
                        gw.AppsUnhealthy > leastUnhealthyApps) {
                        continue;
                    }
                    weightSum += gw.Weight;
                    if (weightSum > rng) {
                        return gw;
                    }
                }
            }

            // Round-robin fallback selection
            VpnGateway ret = null;
            // Reached when no eligible gateway has positive weight; with all gateways reporting
            // zero unhealthy apps, the one with the earliest DeadAt wins, so a never-failed
            // gateway (DeadAt MinValue) is preferred and ties keep the earlier list entry.
            if (leastUnhealthyApps == 0) {
                // If gw state proves healthy, just pick round-robin...
                ret = Gateways.Aggregate<VpnGateway, VpnGateway, VpnGateway>(ret, (best, next) =>
                {
                    // Check if next gw was longer dead than best
                    return best == null || best.DeadAt > next.DeadAt ? next : best;
                }, best => best);
            } else {
                // If gw state is unhealthy we should try to find the best available one
                ret = Gateways.Aggregate<VpnGateway, VpnGateway, VpnGateway>(ret, (best, next) =>
                {
                    // Check if next gw has less unhealthy apps than best
                    return best == null || best.AppsUnhealthy > next.AppsUnhealthy ? next : best;
                }, best => best);
            }

            return ret;
        }


        /// <summary>
        /// Returns the shim's error code; on failure the gateway gets DeadAt set to now, so
        /// PickGateway skips it for the next 30 seconds.
        /// </summary>
        public SslErrorCode Connect(string p12, string ca)
        {
            // Select the connection data
            _currentVpnGateway = PickGateway();
            // Reset the app health-state, on each new connection...
            _currentVpnGateway.AppsTotal = 0;
            // Clearing DeadAt and the app counts gives the chosen gateway a clean state; a failure
            // below sets DeadAt again.
            _currentVpnGateway.AppsUnhealthy = 0;
            _currentVpnGateway.AppsHealthTime = DateTime.MinValue;
            _currentVpnGateway.DeadAt = DateTime.MinValue;

            _currentIP = Lookup(_currentVpnGateway.Hostname);
            // _currentHost stays empty when the gateway hostname was already an IP, because Lookup
            // returned it unchanged; a failed lookup leaves _currentIP empty and keeps the
            // hostname.
            _currentHost = (_currentIP != _currentVpnGateway.Hostname) ? _currentVpnGateway.Hostname : "";

            Log.Info($"Connecting to Site '{Name}' using {_currentHost}:{_currentVpnGateway.Port} ({_currentIP}) with {_currentVpnGateway.Protocol}.");
            _tunnelCtx = OpenSslWrapper.shim_connect(
                _currentHost, _currentIP, _currentVpnGateway.Port,
                30, true, _currentVpnGateway.Protocol.Equals("dtls"), p12, ca,
                SpaConfigWithMode?.Mode.ToLower(), SpaConfigWithMode?.Name, SpaConfigWithMode?.Key,
                Shared.Utility.Version.ApplicationVersion.Current().Version, out OpenSslError e);

            if (_tunnelCtx == IntPtr.Zero) {
                _currentVpnGateway.DeadAt = DateTime.Now;
                _vpn.SetSiteStatus(Name, null, null, null, VpnSiteStatus.Down, e.error_code, 0);
                Log.Info($"Connection to {_currentHost} ({_currentIP}) failed with {e.error_code}.");
            } else {
                // The protocol version is read once per connection and reported with every later
                // status update.
                _protocolVersion = OpenSslWrapper.shim_get_protocol_version(_tunnelCtx);
                // Replays tokens from an earlier login so the new tunnel is authenticated without
                // a fresh call from the app.
                ResendCachedTokens();
                _vpn.SetSiteStatus(Name, _currentVpnGateway.Id, _currentHost, _currentIP, VpnSiteStatus.Connected, SslErrorCode.NO_ERROR, _protocolVersion);
                Log.Info($"Connection opened with {_currentHost} ({_currentIP})");
            }

            return e.error_code;
        }

        /// <summary>
        /// Clears the token cache even when no tunnel is open; the tunnel itself stays open.
        /// </summary>
        public void Logout()
        {
            if (_tunnelCtx != IntPtr.Zero) {
                Log.Info($"Loging out from Site '{Name}'");
            }
            ResetCachedTokens();
        }

        /// <summary>
        /// Reports the site as down unless told not to, then closes the native tunnel if one is
        /// open; calling it again is harmless.
        /// </summary>
        public void CloseTunnel(bool sendStatus = true)
        {
            if (sendStatus) {
                _vpn.SetSiteStatus(Name, null, null, null, VpnSiteStatus.Down, SslErrorCode.NO_ERROR, 0);
            }

            _tunnelRulesReady = false;

            if (_tunnelCtx == IntPtr.Zero) {
                return;
            }
            Log.Info($"Closing VpnTunnel from Site '{Name}'");
            IntPtr tunnelCtx = _tunnelCtx;
            // The field is zeroed before disconnecting, so code reading it from then on sees no
            // tunnel rather than a handle being closed.
            _tunnelCtx = IntPtr.Zero;
            OpenSslWrapper.shim_disconnect(tunnelCtx);
        }

        private static bool IsIP4Routeable(byte[] addr)
        {
            // local addresses
            if (addr[0] == 0 || addr[0] == 127) return false;

            // all ones address
            if (addr[0] == 255 && addr[1] == 255 &&
                addr[2] == 255 && addr[3] == 255) return false;

            // multicast
            if ((addr[0] & 0xF0) == 0xE0) return false;

            // link-local
            if (addr[0] == 169 && addr[1] == 254) return false;

            return true;
        }

        /// <summary>
        /// Rejects addresses whose first byte is 255, fe80::/10 (second byte masked with 0xC0 equal
        /// to 0x80 covers fe80 to febf), the all-zero address and ::1.
        /// </summary>
        private static bool IsIP6Routeable(byte[] addr)
        {
            // all ones address
            if (addr[0] == 255)
                return false;

            // link-local
            if (addr[0] == 0xfe && (addr[1] & 0xC0) == 0x80)
                return false;

            // unspecified, local address
            int i = 0;
            // i ends as the count of leading zero bytes; 16 means ::, and 15 with a last byte of 1
            // means ::1.
            for (i = 0; i < 16; ++i) {
                if (addr[i] != 0)
                    break;
            }
            if (i == 16 || (i == 15 && addr[15] == 1)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// packet[0] is not checked here; dispatch uses the subtype in byte 1, and len counts the
        /// bytes of the packet that are valid.
        /// </summary>
        public void HandleControlPacket(byte[] packet, int len, bool checkHeader = false)
        {
            if (len < CTRL_MSG_HDR_SIZE) {
                // Too short control packet
                return;
            }

            int dataLen;
            if (checkHeader) {
                // With checkHeader the big-endian length field must match exactly, e.g. len 20
                // needs bytes 2 and 3 to be 0 and 16.
                dataLen = packet[2] * 256 + packet[3];
                if (CTRL_MSG_HDR_SIZE + dataLen != len) {
                    Log.Info("Invalid control packet.");
                    return;
                }
            } else {
                dataLen = len - CTRL_MSG_HDR_SIZE;
            }

            switch (packet[1]) {
                case VpnSubTypeReady:
                    Log.Debug("READY");
                    _vpn.SetSiteStatus(Name, _currentVpnGateway.Id, _currentHost, _currentIP, VpnSiteStatus.Up, SslErrorCode.NO_ERROR, _protocolVersion);
                    break;
                case VpnSubTypePing:
                    Log.Debug("PING");
                    // Echoes the same bytes back with only the subtype changed to PONG.
                    packet[1] = VpnSubTypePong;
                    OpenSslWrapper.shim_write(_tunnelCtx, packet, len);
                    Log.Debug("sent PONG back");
                    break;

                case VpnSubTypePong:
                    Log.Debug("PONG");
                    break;

                case VpnSubTypeRulesInPlace:
                    Log.Debug("RULES");
                    if (!_tunnelRulesReady) {
                        _tunnelRulesReady = true;
                    }
                    break;

                case VpnSubTypeJsonRpc:
                {
                    Log.Debug($"JSONRPC");
                    // At least the compression byte and one byte of text are needed.
                    if (dataLen < 2) {
                        Log.Debug("Empty JSONRPC Packet.");
                        break;
                    }
                    byte type = packet[CTRL_MSG_HDR_SIZE];
                    Log.Debug("Compression: " + type);
                    byte[] jsonbuf = packet;
                    int jsonpos = CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE;
                    int jsonlen = dataLen - CTRL_COMPRESSION_HDR_SIZE;
                    switch (type) {
                        case Uncompressed:
                            // No need to do anything -- the in-place string is ASCII
                            break;
                        case ZlibCompression:
                            Log.Debug("got compressed sendto");
                            // Output space is 64 times the compressed size, e.g. 6400 bytes for
                            // 100 compressed bytes; a negative result from shim_unpack drops the
                            // message.
                            byte[] buffer = new byte[jsonlen * 64];
                            jsonlen = OpenSslWrapper.shim_unpack(type, jsonbuf, jsonpos, jsonlen, buffer, buffer.Length);
                            if (jsonlen < 0) {
                                Log.Debug("Failed to unpack sendto");
                                return;
                            }
                            jsonbuf = buffer;
                            jsonpos = 0;
                            break;
                        default:
                            Log.Debug("Unsupported compression type");
                            return;
                    }
                    // The text is decoded as ASCII and forwarded to the device under this site's
                    // name.
                    _vpn.SendTo(Name, Encoding.ASCII.GetString(jsonbuf, jsonpos, jsonlen));
                    break;
                }

                case VpnSubTypeRoutes: 
                {
                    Log.Debug($"ROUTES");

                    // Dynamic (per-user) routes not supported unless
                    // this site is defined to support entitlement-based routing
                    if (!EntitlementBasedRouting) {
                        break;
                    }

                    // An empty payload is read as an empty uncompressed route list, which removes
                    // every current dynamic route.
                    byte type = (dataLen > 0) ? packet[CTRL_MSG_HDR_SIZE] : Uncompressed;
                    Log.Debug("Compression: " + type);
                    byte[] rbuf = packet;
                    int rpos = CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE;
                    int rlen = (dataLen > 0) ? dataLen - CTRL_COMPRESSION_HDR_SIZE : 0;
                    switch (type) {
                        case Uncompressed:
                            break;
                        case ZlibCompression:
                            Log.Debug("got compressed routes");
                            byte[] buffer = new byte[rlen * 64];
                            rlen = OpenSslWrapper.shim_unpack(type, rbuf, rpos, rlen, buffer, buffer.Length);
                            if (rlen < 0) {
                                Log.Debug("Failed to unpack routes");
                                return;
                            }
                            rbuf = buffer;
                            rpos = 0;
                            break;
                        default:
                            Log.Debug("Unsupported compression type");
                            return;
                    }

                    List<String> routeList = new List<string>();

                    int nroutes_tot = rlen + rpos;
                    while (rpos < nroutes_tot) {
                        if (rpos + 2 > nroutes_tot) {
                            Log.Debug($"Short route data in ROUTES message, {rpos}/{nroutes_tot}");
                            break;
                        }
                        byte af = rbuf[rpos];
                        int af_netmask = rbuf[rpos + 1];
                        rpos += 2;

                        string newroute = null;

                        // Entries with prefix length 0, a non-routable address, or a family the
                        // site has no address for are consumed but not added.
                        if (af == IpRouteInet4 && af_netmask < 33) {
                            if (rpos + 4 > nroutes_tot) {
                                Log.Debug($"Short IPv4 route data in ROUTES message, {rpos}/{nroutes_tot}");
                                break;
                            }
                            byte[] addr_buf = new byte[4];
                            Array.Copy(rbuf, rpos, addr_buf, 0, 4);

                            if (Ip4 != null && af_netmask > 0 && IsIP4Routeable(addr_buf)) {
                                IPAddress ip4 = new IPAddress(addr_buf);
                                newroute = ip4 + "/" + af_netmask;
                            }

                            rpos += 4;
                        }
                        else if (af == IpRouteInet6 && af_netmask < 129) {
                            if (rpos + 16 > nroutes_tot) {
                                Log.Debug($"Short IPv6 route data in ROUTES message, {rpos}/{nroutes_tot}");
                                break;
                            }
                            byte[] addr_buf = new byte[16];
                            Array.Copy(rbuf, rpos, addr_buf, 0, 16);

                            if (Ip6 != null && af_netmask > 0 && IsIP6Routeable(addr_buf)) {
                                IPAddress ip6 = new IPAddress(addr_buf);
                                newroute = ip6 + "/" + af_netmask;
                            }

                            rpos += 16;
                        }
                        else {
                            // An unknown family or an oversized prefix ends parsing; routes
                            // already parsed are still applied below.
                            Log.Debug($"Got illegal address family");
                            break;
                        }

                        if (newroute != null && !routeList.Exists(x => x.Equals(newroute))) {
                            routeList.Add(newroute);
                            Log.Debug($"Got dynamic route: {newroute}");
                        }
                    }

                    // Runs even after a short or malformed entry, so the partial list replaces the
                    // previous dynamic routes.
                    UpdateDynamicRoutes(routeList);

                    break;
                }
                case VpnSubTypeFragment: {
                    // A fragment with no data after its six-byte header resets any reassembly in
                    // progress.
                    if (dataLen <= CTRL_FRAGMENT_HDR_SIZE) {
                        Log.Debug("Too short fragment");
                        fragmentPacketPos = 0;
                        fragmentPacket = null;
                        return;
                    }
                    uint remain = GetUInt32(packet, CTRL_MSG_HDR_SIZE + 2);
                    uint fragmentDataLen = (uint)(dataLen - CTRL_FRAGMENT_HDR_SIZE);
                    // A zero position means this is the first fragment, so remain plus this length
                    // is the whole payload, e.g. remain 70000 and fragmentDataLen 65529 give 135529.
                    if (fragmentPacketPos == 0) {
                        ulong totalLength = (ulong)remain + fragmentDataLen;
                        // The rebuilt packet adds 5 header bytes and its length is passed on as an
                        // int, so the total must leave room for them.
                        if (totalLength > (ulong)(int.MaxValue - CTRL_MSG_HDR_SIZE - CTRL_COMPRESSION_HDR_SIZE)) {
                            Log.Debug("Invalid fragment total length");
                            fragmentPacketPos = 0;
                            fragmentPacket = null;
                            return;
                        }
                        fragmentSubtype = packet[CTRL_MSG_HDR_SIZE + 0];
                        fragmentCompression = packet[CTRL_MSG_HDR_SIZE + 1];
                        fragmentTotalLength = (uint)totalLength;
                        // The buffer grows as fragments arrive, up to the announced total length
                        fragmentPacket = new byte[CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + fragmentDataLen];
                    } else {
                        // For a later fragment, the bytes still expected must equal its remain
                        // plus its length; with total 135529 and 65529 stored, the next fragment
                        // must carry 65529 bytes with remain 4471, since 70000 = 4471 + 65529.
                        if (fragmentPacket == null ||
                            packet[CTRL_MSG_HDR_SIZE + 0] != fragmentSubtype ||
                            packet[CTRL_MSG_HDR_SIZE + 1] != fragmentCompression ||
                            (ulong)(fragmentTotalLength - fragmentPacketPos) != (ulong)remain + fragmentDataLen)
                        {
                            Log.Debug("Out of order fragment");
                            fragmentPacketPos = 0;
                            fragmentPacket = null;
                            return;
                        }
                    }
                    long neededSize = CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + (long)fragmentPacketPos + fragmentDataLen;
                    if (fragmentPacket.Length < neededSize) {
                        long maxSize = CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + (long)fragmentTotalLength;
                        // Grows by doubling, capped at the final size; continuing the example, the
                        // second fragment grows the buffer to 131068 and the third to the 135534
                        // limit.
                        long newSize = Math.Min(Math.Max(neededSize, (long)fragmentPacket.Length * 2), maxSize);
                        Array.Resize(ref fragmentPacket, (int)newSize);
                    }
                    Array.Copy(packet, CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE, fragmentPacket, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + fragmentPacketPos, fragmentDataLen);
                    fragmentPacketPos += fragmentDataLen;
                    // Once every byte has arrived, the buffer is given a control header and
                    // compression byte in front of the payload and handled again as an ordinary
                    // packet.
                    if (fragmentPacketPos == fragmentTotalLength) {
                        // Reconstruct original packet
                        fragmentPacket[0] = VpnTypeCtrl;
                        fragmentPacket[1] = fragmentSubtype;
                        fragmentPacket[2] = fragmentPacket[3] = 0; /* Not really needed */
                        fragmentPacket[4] = fragmentCompression;
                        // checkHeader stays false because the length field was zeroed, so dataLen
                        // is taken from len.
                        HandleControlPacket(fragmentPacket, (int)(CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + fragmentTotalLength));
                        fragmentPacketPos = 0;
                        fragmentPacket = null;
                    }
                    break;
                }
                case VpnSubTypeAppHealth:
                    // App health matters only when there is another gateway to switch to.
                    if (Gateways.Count > 1) {
                        // Nine payload bytes: the byte at offset 4 is skipped, then two big-endian
                        // counts, total apps and unhealthy apps.
                        if (dataLen == 9) {
                            _currentVpnGateway.AppsTotal = GetUInt32(packet, 5);
                            _currentVpnGateway.AppsUnhealthy = GetUInt32(packet, 9);
                            _currentVpnGateway.AppsHealthTime = DateTime.Now;
                            Log.Info($"[{_currentVpnGateway.Id}] Got AppHealth {_currentVpnGateway.AppsUnhealthy}/{_currentVpnGateway.AppsTotal}");

                            // Upon reception of more unhealthy state, re-connect...
                            if (!CheckAppHealth()) {
                                // A better gateway exists, so the site is reconnected, which lets
                                // PickGateway choose again.
                                _vpn.ReconnectSite(this);
                            }
                        } else {
                            Log.Warn("Bad apphealth message");
                        }
                    }
                    break;
                // Statistics, IP states and unknown subtypes are ignored.
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns false when some gateway not marked dead within the last 120 seconds reports
        /// fewer unhealthy apps than the current one, which makes the caller reconnect.
        /// </summary>
        public bool CheckAppHealth()
        {
            var currentTime = DateTime.Now;
            foreach (var gw in Gateways) {
                // Reset very old app-state info
                if (gw.AppsHealthTime > DateTime.MinValue) {
                    // Health reports older than 600 seconds are cleared, so stale counts stop
                    // steering gateway choice.
                    if (currentTime.Subtract(gw.AppsHealthTime).TotalSeconds > 600) {
                        Log.Info($"[{gw.Id}] Reset AppHealth");

                        gw.AppsTotal = 0;
                        gw.AppsUnhealthy = 0;
                        gw.AppsHealthTime = DateTime.MinValue;
                    }
                }
            }

            foreach (var gw in Gateways) {
                // If any other gw shows the timeframe for using this gw has passed, and is
                // -- better in terms of less unhealthy apps
                // -- the better choice was turned dead prior to us
                // -- re-check isn't too frequently
                // try using this better gw.
                if (currentTime.Subtract(gw.DeadAt).TotalSeconds > 120
                        && gw.AppsUnhealthy < _currentVpnGateway.AppsUnhealthy) {
                    Log.Warn("Unhealthy gateway detected");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Big-endian read; bytes 00 00 01 02 give 258.
        /// </summary>
        private uint GetUInt32(byte[] x, int pos)
        {
            return ((uint)x[pos + 0] << 24) | ((uint)x[pos + 1] << 16) | ((uint)x[pos + 2] << 8) | x[pos + 3];
        }

	    /// <summary>
	    /// Removes routes dropped since the last update, adds routes that are new and not among the
	    /// static Routes, then stores the given list as the current one.
	    /// </summary>
	    private void UpdateDynamicRoutes(List<string> routes)
	    {
            // Update to always reflect latest offered state
            // Make SDP proxy remove deprecated routes first
            foreach (var route in _dynamicRoutes) {
                if (!routes.Exists(x => x.Equals(route))) {
                    Log.Debug($"Route {route} was removed, removing from SdpProxy");
                    _vpn.RemoveSiteRoute(ProxySiteId, route);
                }
            }

            // Apply new complete list of dynamic routes to SDP proxy
            foreach (var route in routes) {
                if (!_dynamicRoutes.Exists(x => x.Equals(route)) && !Routes.Exists(x => x.Equals(route))) {
                    Log.Debug($"Route {route} was added, updating in SdpProxy");
                    _vpn.AddSiteRoute(ProxySiteId, route);
                }
            }
            _dynamicRoutes = routes;
	    }

        /// <summary>
        /// Returns true only when every byte reached the tunnel; by default the message also
        /// updates the token cache.
        /// </summary>
        public bool SendTo(string msg, bool cache = true)
        {
            if (cache) {
                UpdateCachedTokens(msg);
            }

            byte[] buf = Encoding.ASCII.GetBytes(msg);
            int len = buf.Length;

            // Layout is the 4-byte control header, one compression byte and the ASCII text, and
            // the text is written in uncompressed first.
            byte[] record = new byte[CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + len];
            record[0] = VpnTypeCtrl;
            record[1] = VpnSubTypeJsonRpc;
            record[4] = Uncompressed;
            Buffer.BlockCopy(buf, 0, record, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE, len);

            // Messages over 100 bytes are compressed over the copied text, allowed at most the
            // original length; if shim_pack returns zero or less, the uncompressed copy stays and
            // byte 4 keeps Uncompressed.
            if (len > 100) {
                int clen = OpenSslWrapper.shim_pack(
                            ZlibCompression,
                            buf,
                            len,
                            record,
                            CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE,
                            len);
                if (clen > 0) {
                    len = clen;
                    record[4] = ZlibCompression;
                }
            }
            // From here len counts the whole payload including the compression byte, matching the
            // length field.
            len += CTRL_COMPRESSION_HDR_SIZE;

            bool ret = false;

            // An over-limit DTLS message is refused instead of being sent.
            if (len + CTRL_MSG_HDR_SIZE > TLS_RECORD_SIZE && _currentVpnGateway.Protocol.Equals("dtls")) {
                Log.Debug($"Packet size too large for DTLS: {len + CTRL_MSG_HDR_SIZE}");
                return false;
            }

            // The 16-bit length field cannot hold more, so the payload, without its compression
            // byte, is sent as a series of FRAGMENT packets.
            if (len > UInt16.MaxValue) {
                ret = true;
                int pos = 0;
                len -= CTRL_COMPRESSION_HDR_SIZE;
                byte[] fragmentRecord = new byte[MAX_PACKET_SIZE];
                while (pos < len) {
                    fragmentRecord[0] = VpnTypeCtrl;
                    fragmentRecord[1] = VpnSubTypeFragment;
                    int lenleft = len - pos;
                    // 65529 data bytes plus the 6-byte fragment header is 65535, the most the two
                    // length bytes can hold; plus the 4-byte control header makes 65539, the size
                    // of fragmentRecord.
                    if (lenleft > MAX_FRAGMENT_DATA_LEN) {
                        lenleft = MAX_FRAGMENT_DATA_LEN;
                    }
                    fragmentRecord[2] = (byte)((lenleft + CTRL_FRAGMENT_HDR_SIZE) / 256);
                    fragmentRecord[3] = (byte)((lenleft + CTRL_FRAGMENT_HDR_SIZE) % 256);
                    fragmentRecord[4] = VpnSubTypeJsonRpc;
                    fragmentRecord[5] = ZlibCompression;
                    // Bytes still to follow this fragment, e.g. 135529 bytes go as 65529 (remain
                    // 70000), 65529 (remain 4471) and 4471 (remain 0).
                    int remain = len - pos - lenleft;
                    fragmentRecord[6] = (byte)(remain >> 24 & 0xFF);
                    fragmentRecord[7] = (byte)(remain >> 16 & 0xFF);
                    fragmentRecord[8] = (byte)(remain >> 8 & 0xFF);
                    fragmentRecord[9] = (byte)(remain & 0xFF);
                    Array.Copy(record, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + pos, fragmentRecord, 10, lenleft);

                    int rv = (_tunnelCtx != IntPtr.Zero) ? OpenSslWrapper.shim_write(
                                _tunnelCtx,
                                fragmentRecord,
				                CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE + lenleft
                                ) : -1;
                    // 10 is the control header plus the fragment header; a short write or a closed
                    // tunnel stops sending and returns false.
                    if (rv != 10 + lenleft) {
                        ret = false;
                        break;
                    }
                    pos += lenleft;
                }
            }
            else {
                // Big-endian length, e.g. 300 becomes bytes 1 and 44.
                record[2] = (byte)(len / 256);
                record[3] = (byte)(len % 256);
                ret = (_tunnelCtx != IntPtr.Zero) ? OpenSslWrapper.shim_write(
                            _tunnelCtx,
                            record,
                            CTRL_MSG_HDR_SIZE + len
                            ) == CTRL_MSG_HDR_SIZE + len : false;
            }

            return ret;
        }
    }
}
