/*
 * Keeps one VpnCommunication per site name and routes the device's control-channel events to it. A
 * message becomes single-line JSON text and is delivered, and an error closes the channel. Events
 * for a site with no channel are ignored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream.Interfaces;
using Shared.Proxy;

namespace Shared.Client.Logic.Components.VpnDriver
{
    /// <summary>
    /// Opens control channels over the VPN device: what a site's gateway sends goes to the
    /// site's channel, and a tunnel error closes it.
    /// </summary>
    public class VpnCommunicationFactory : ITextMessageCommunicationFactory
    {
        private readonly ProxyVpnDevice _device;
        private readonly Dictionary<string, VpnCommunication> _communications = new Dictionary<string, VpnCommunication>();

        public VpnCommunicationFactory(ProxyVpnDevice device)
        {
            _device = device;
            // The device's message object is cast to a JToken and written without indentation.
            _device.OnControlChannelMessageReceived += (site, message) => Find(site)?.Deliver(((JToken) message).ToString(Formatting.None));
            _device.OnControlChannelErrorReceived += site => Find(site)?.Dispose();
        }

        public ITextMessageCommunication CreateCommunication(string siteName)
        {
            var communication = new VpnCommunication(_device, siteName);
            lock (_communications)
            {
                // A second channel for the same site replaces the first in the map, and the first
                // then gets no more messages or errors. Entries are not removed, so a closed
                // channel stays and drops what reaches it.
                _communications[siteName] = communication;
            }
            return communication;
        }

        private VpnCommunication Find(string siteName)
        {
            lock (_communications)
            {
                return _communications.TryGetValue(siteName, out var communication) ? communication : null;
            }
        }
    }
}
